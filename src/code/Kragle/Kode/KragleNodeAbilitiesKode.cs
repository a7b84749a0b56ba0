/*
 * Exposes the battle simulation to Kragle scripts run by an ability. TryCallGlobalFunction answers
 * calls by name: it queries boards and tiles, deals damage, heals, summons units, starts visuals
 * and reads ability metadata. TryCallUnitFunction answers calls made on a unit id. Both return
 * true when the call was handled, leaving returnValue as KragleExecutableBase.VoidReturnValue
 * unless the function yields something; they log and return false when arguments are wrong. Units
 * cross into scripts as uint ids with 0 meaning no unit, boards as int indices, and tiles as
 * TilePosition. BeginVisuals and SetVisualsParam share one stored visual task, which Reconstruct
 * and Cleanup reset.
 */
using UnityEngine;
using System.Collections.Generic;

public class KragleNodeAbilitiesKode : KragleNodeKode
{
    /// <summary>
    /// Host ability, and the source of the caster unit, the simulation, the AceScripter helpers and
    /// the metadata for almost every call below. It is null until OwnerAbility is set.
    /// </summary>
    private AbilityBase m_ability;
    /// <summary>
    /// Visual task opened by the latest BeginVisuals. SetVisualsParam writes into it, and does
    /// nothing while it is null.
    /// </summary>
    private VisualTaskKragleScript m_currentKragleTask;

	public KragleNodeAbilitiesKode()
	{
	}

    /// <summary>
    /// Must be assigned before any script function runs, because nearly every branch below
    /// dereferences m_ability.
    /// </summary>
    public AbilityBase OwnerAbility
    {
        get { return m_ability; }
        set { m_ability = value; }
    }

    public override void Reconstruct(KragleEnvironment environment, KragleNodeDefinition definition)
    {
        base.Reconstruct(environment, definition);
        // Dropped on reconstruction so that parameters from a new run never land in a task started
        // by an earlier one.
        m_currentKragleTask = null;
    }

    public override void Cleanup()
    {
        // Cleared before the base cleanup so the node holds no visual task once it is torn down.
        m_currentKragleTask = null;
        base.Cleanup();
    }

    /// <summary>
    /// Maps units to their ids position by position, writing 0 for a null entry so the list keeps
    /// its length. For example, [unit 5, null, unit 9] becomes [5, 0, 9].
    /// </summary>
    protected List<uint> ExtractUnitIds(List<UnitInstance> units)
    {
        var ret = new List<uint>();
        for (int i = 0; i < units.Count; ++i)
        {
            if (units[i] != null)
            {
                ret.Add(units[i].Id);
            }
            else
            {
                ret.Add(0);
            }
        }
        return ret;
    }
    /// <summary>
    /// Adds nothing of its own and forwards the call unchanged to the base class.
    /// </summary>
    public override bool TryCallFunction(object target, string functionName, List<object> parameters, out object returnValue)
    {
        return base.TryCallFunction(target, functionName, parameters, out returnValue);
    }

    protected override bool TryCallGlobalFunction(string functionName, List<object> parameters, out object returnValue)
    {
        // Default result for functions that yield nothing; each branch that produces a value
        // overwrites it. Names not matched in this chain fall through to the base implementation
        // at the end.
        returnValue = KragleExecutableBase.VoidReturnValue;
        if (functionName == "GetMyUnit")
        {
            // GetMyUnit(): Unit
            if (parameters.Count == 0)
            {
                // Id of the unit that owns this ability.
                returnValue = m_ability.UnitInstance.Id;
            }
            else
            {
                Debug.LogError("GetMyUnit requires 0 params");
                return false;
            }
        }
        else if (functionName == "GetTarget")
        {
            // GetTarget(): Unit
            if (parameters.Count == 0)
            {
                // Find a target
                UnitInstance target = m_ability.UnitInstance.FindAttackTarget(m_ability.AceScripter.GetOpposingBoard(m_ability.UnitInstance));
                // The caster's own FindAttackTarget picks from the opposing board. When it finds
                // nothing, the script gets 0, the no-unit id, rather than a failed call.
                if (target != null)
                {
                    returnValue = target.Id;
                }
                else
                {
                    returnValue = 0u;
                }
            }
            else
            {
                Debug.LogError("GetTarget requires 0 params");
                return false;
            }
        }
        else if (functionName == "GetMyBoard")
        {
            // GetMyBoard(): Board
            if (parameters.Count == 0)
            {
                // Boards reach scripts as an int index; the board-taking functions below cast it
                // back to uint.
                returnValue = (int)m_ability.UnitInstance.Board.BoardIndex;
            }
            else
            {
                Debug.LogError("GetMyBoard requires 0 params");
                return false;
            }
        }
        else if (functionName == "GetOpposingBoard")
        {
            // GetOpposingBoard(): Board
            if (parameters.Count == 0)
            {
                // The same opposing board that GetTarget searches, given as its int index.
                returnValue = (int)m_ability.AceScripter.GetOpposingBoard(m_ability.UnitInstance).BoardIndex;
            }
            else
            {
                Debug.LogError("GetOpposingBoard requires 0 params");
                return false;
            }
        }
        else if (functionName == "IsTileValid")
        {
            // IsTileValid(Tile): Bool
            if (parameters.Count == 1 && parameters[0] is TilePosition)
            {
                TilePosition tile = (TilePosition)parameters[0];
                // A tile carries its own board index, so this check covers a missing board as well
                // as an out-of-range position.
                BattleBoard board = m_ability.UnitInstance.BattleSimulation.GetBoard(tile.boardIndex);
                // A missing board gives false as the result, not a failed call.
                returnValue = (board != null && board.IsWithinBounds(tile.Position));
            }
            else
            {
                Debug.LogError("IsTileValid requires 1 Tile param");
                return false;
            }
        }
        else if (functionName == "UnitExists")
        {
            // UnitExists(UnitId): Bool
            if (parameters.Count == 1 && parameters[0] is uint)
            {
                // True only when the id resolves to a unit in the simulation.
                returnValue = (m_ability.UnitInstance.BattleSimulation.GetUnit((uint)parameters[0]) != null);
            }
            else
            {
                Debug.LogError("UnitExists requires 1 UnitId param");
                return false;
            }   
        }
        else if (functionName == "GetUnitOnTile")
        {
            // GetUnitOnTile(Tile): Unit
            if (parameters.Count == 1 && parameters[0] is TilePosition)
            {
                TilePosition tile = (TilePosition)parameters[0];
                BattleBoard board = m_ability.UnitInstance.BattleSimulation.GetBoard(tile.boardIndex);
                // A missing board yields 0u, the no-unit id, instead of failing. An existing board
                // returns whatever id GetUnitIdOnTile reports for the position.
                if (board != null)
                {
                    returnValue = board.GetUnitIdOnTile(tile.Position);
                }
                else
                {
                    returnValue = 0u;
                }
            }
            else
            {
                Debug.LogError("IsTileValid requires 1 Tile param");
                return false;
            }
        }
        else if (functionName == "GetUnitsOnBoard")
        {
            // GetUnitsOnBoard(int): [Unit]
            if (parameters.Count == 1 && parameters[0] is int)
            {
                // Unchecked cast from int to uint: a negative index such as -1 wraps to 4294967295
                // and is looked up as that board id. Unlike GetUnitOnTile, a missing board here
                // makes the call fail.
                uint boardId = (uint)(int)parameters[0];
                BattleBoard board = m_ability.UnitInstance.BattleSimulation.GetBoard(boardId);
                if (board != null)
                {
                    returnValue = ExtractUnitIds(m_ability.AceScripter.GetUnitsOnBoard(board));
                }
                else
                {
                    Debug.LogError("GetUnitsOnBoard: Invalid board index " + boardId);
                    return false;
                }
            }
            else
            {
                Debug.LogError("GetTilesOnBoard requires 1 int param");
                return false;
            }
        }
        else if (functionName == "GetUnitsOnBoardInCol")
        {
            // GetUnitsOnBoardInCol(int,int): [Unit]
            if (parameters.Count == 2 && parameters[0] is int && parameters[1] is int)
            {
                uint boardId = (uint)(int)parameters[0];
                int col = (int)parameters[1];
                BattleBoard board = m_ability.UnitInstance.BattleSimulation.GetBoard(boardId);
                if (board != null)
                {
                    // All units on the board are fetched first and then narrowed to the given
                    // column. ExtractUnitIds turns them into ids, with 0 for any null entry.
                    returnValue = ExtractUnitIds(m_ability.AceScripter.FilterUnitsInSameCol(m_ability.AceScripter.GetUnitsOnBoard(board), col));
                }
                else
                {
                    Debug.LogError("GetUnitsOnBoardInCol: Invalid board index " + boardId);
                    return false;
                }
            }
            else
            {
                Debug.LogError("GetUnitsOnBoardInCol requires 2 int param");
                return false;
            }
        }
        else if (functionName == "GetUnitsOnBoardInRow")
        {
            // GetUnitsOnBoardInRow(int,int): [Unit]
            if (parameters.Count == 2 && parameters[0] is int && parameters[1] is int)
            {
                uint boardId = (uint)(int)parameters[0];
                int row = (int)parameters[1];
                BattleBoard board = m_ability.UnitInstance.BattleSimulation.GetBoard(boardId);
                if (board != null)
                {
                    // Same as the column case, but narrowed to the given row.
                    returnValue = ExtractUnitIds(m_ability.AceScripter.FilterUnitsInSameRow(m_ability.AceScripter.GetUnitsOnBoard(board), row));
                }
                else
                {
                    Debug.LogError("GetUnitsOnBoardInRow: Invalid board index " + boardId);
                    return false;
                }
            }
            else
            {
                Debug.LogError("GetUnitsOnBoardInRow requires 2 int param");
                return false;
            }
        }
        else if (functionName == "GetAdjacentTiles")
        {
            // GetAdjacentTiles(Tile): [Tile]
            if (parameters.Count == 1 && parameters[0] is TilePosition)
            {
                TilePosition tile = (TilePosition)parameters[0];
                BattleBoard board = m_ability.UnitInstance.BattleSimulation.GetBoard(tile.boardIndex);
                if (board != null)
                {
                    // FindValidNeighbors decides which positions count as neighbours. Each one is
                    // tagged with the input tile's board index, so the results never span boards.
                    List<Vector2i> neighbors = board.FindValidNeighbors(tile.Position);
                    List<TilePosition> tileNeighbors = new List<TilePosition>();
                    for (int i = 0; i < neighbors.Count; ++i)
                    {
                        tileNeighbors.Add(new TilePosition(neighbors[i], tile.boardIndex));
                    }
                    // An empty list is still a successful result.
                    returnValue = tileNeighbors;
                }
                else
                {
                    Debug.LogError("Invalid board " + tile.boardIndex);
                    return false;
                }
            }
            else
            {
                Debug.LogError("GetAdjacentTiles requires 1 Tile param");
                return false;
            }
        }
        else if (functionName == "GetNearbyTiles")
        {
            // GetNearbyTiles(Tile): [Tile]
            if (parameters.Count == 1 && parameters[0] is TilePosition)
            {
                TilePosition tilepos = (TilePosition)parameters[0];
                BattleBoard board = m_ability.UnitInstance.BattleSimulation.GetBoard(tilepos.boardIndex);
                if (board != null)
                {
                    List<TilePosition> ret = new List<TilePosition>();
                    // Walks the 3x3 block around the tile in row-major order and keeps in-bounds
                    // cells. For (2,3) it tries x 1..3 and y 2..4, nine cells, and returns at most
                    // eight.
                    for (int y = tilepos.Position.y - 1; y <= tilepos.Position.y + 1; ++y)
                    {
                        for (int x = tilepos.Position.x - 1; x <= tilepos.Position.x + 1; ++x)
                        {
                            Vector2i v = new Vector2i(x, y);
                            // The centre is skipped by comparing positions, so the result never
                            // contains the input tile.
                            if (board.IsWithinBounds(v) && v != tilepos.Position)
                            {
                                ret.Add(new TilePosition(v, tilepos.boardIndex));
                            }
                        }
                    }
                    returnValue = ret;
                }
                else
                {
                    Debug.LogError("Invalid board " + tilepos.boardIndex);
                    return false;
                }
            }
            else
            {
                Debug.LogError("GetNearbyTiles requires 1 Tile param");
                return false;
            }
        }
        else if (functionName == "GetTilesInCone")
        {
            // GetTilesInCone(Tile): [Tile]
            if (parameters.Count == 1 && parameters[0] is TilePosition)
            {
                TilePosition tilepos = (TilePosition)parameters[0];
                BattleBoard board = m_ability.UnitInstance.BattleSimulation.GetBoard(tilepos.boardIndex);
                if (board != null)
                {
                    // The cone's shape comes from AceScripter.GetAllPositionsOnBoardInCone for the
                    // given origin. The positions are then wrapped with the origin's board index.
                    List<Vector2i> neighbors = m_ability.AceScripter.GetAllPositionsOnBoardInCone(board, tilepos.Position);
                    List<TilePosition> tileNeighbors = new List<TilePosition>();
                    for (int i = 0; i < neighbors.Count; ++i)
                    {
                        tileNeighbors.Add(new TilePosition(neighbors[i], tilepos.boardIndex));
                    }
                    returnValue = tileNeighbors;
                }
                else
                {
                    Debug.LogError("Invalid board " + tilepos.boardIndex);
                    return false;
                }
            }
            else
            {
                Debug.LogError("GetTilesInCone requires 1 Tile param");
                return false;
            }
        }
        else if (functionName == "GetAdjacentUnits")
        {
            // GetAdjacentUnits(Tile): [Unit]
            if (parameters.Count == 1 && parameters[0] is TilePosition)
            {
                TilePosition tile = (TilePosition)parameters[0];
                BattleBoard board = m_ability.UnitInstance.BattleSimulation.GetBoard(tile.boardIndex);
                if (board != null)
                {
                    List<Vector2i> neighbors = board.FindValidNeighbors(tile.Position);
                    List<uint> unitNeighbors = new List<uint>();
                    for (int i = 0; i < neighbors.Count; ++i)
                    {
                        uint unitId = board.GetUnitIdOnTile(neighbors[i]);
                        // Id 0 marks an empty tile, so only occupied neighbours are returned, and
                        // the list can be empty.
                        if (unitId != 0u)
                        {
                            unitNeighbors.Add(unitId);
                        }
                    }
                    returnValue = unitNeighbors;
                }
                else
                {
                    Debug.LogError("Invalid board " + tile.boardIndex);
                    return false;
                }
            }
            else
            {
                Debug.LogError("GetAdjacentUnits requires 1 Tile param");
                return false;
            }
        }
        else if (functionName == "GetUnitsOnOrAdjacentToTile")
        {
            // GetUnitsOnOrAdjacentToTile(Tile): [Unit]
            if (parameters.Count == 1 && parameters[0] is TilePosition)
            {
                TilePosition tilepos = (TilePosition)parameters[0];
                BattleBoard board = m_ability.UnitInstance.BattleSimulation.GetBoard(tilepos.boardIndex);
                if (board != null)
                {
                    List<Vector2i> neighbors = board.FindValidNeighbors(tilepos.Position);
                    List<uint> unitNeighbors = new List<uint>();
                    for (int i = 0; i < neighbors.Count; ++i)
                    {
                        uint unitId = board.GetUnitIdOnTile(neighbors[i]);
                        if (unitId != 0u)
                        {
                            unitNeighbors.Add(unitId);
                        }
                    }
                    // The unit on the tile itself is appended after the neighbours, so it comes
                    // last when present.
                    uint ownId = board.GetUnitIdOnTile(tilepos.Position);
                    if (ownId != 0u)
                    {
                        unitNeighbors.Add(ownId);
                    }
                    returnValue = unitNeighbors;
                }
                else
                {
                    Debug.LogError("Invalid board " + tilepos.boardIndex);
                    return false;
                }
            }
            else
            {
                Debug.LogError("GetUnitsOnOrAdjacentToTile requires 1 Tile param");
                return false;
            }
        }
        else if (functionName == "FilterEmptyTiles")
        {
            // FilterEmptyTiles([Tile]) : [Tile]
            if (parameters.Count == 1 && parameters[0] is List<TilePosition>)
            {
                // The tiles may come from different boards; each one is checked on its own board.
                List<TilePosition> tiles = (List<TilePosition>)parameters[0];
                List<TilePosition> ret = new List<TilePosition>();
                for (int i = 0; i < tiles.Count; ++i)
                {
                    BattleBoard board = m_ability.UnitInstance.BattleSimulation.GetBoard(tiles[i].boardIndex);
                    // Tiles on a board that does not exist are dropped silently rather than
                    // failing the call. The survivors keep their input order.
                    if (board != null)
                    {
                        if (board.GetUnitIdOnTile(tiles[i].Position) == 0u)
                        {
                            ret.Add(tiles[i]);
                        }
                    }
                }
                returnValue = ret;
            }
            else
            {
                Debug.LogError("FilterEmptyTiles requires List<Tile>");
                return false;
            }
        }
        else if (functionName == "RandomFx")
        {
            if (parameters.Count == 0)
            {
                // Random values come from AceScripter, here and in RandomInt, rather than from a
                // separate generator in this class.
                returnValue = m_ability.AceScripter.RandomFloat();
            }
            else
            {
                Debug.LogError("RandomFx requires no parameters");
                return false;
            }
        }
        else if (functionName == "RandomInt")
        {
            if (parameters.Count == 1 && parameters[0] is int)
            {
                // The int argument is passed straight to AceScripter.RandomInt, which decides the
                // range.
                returnValue = m_ability.AceScripter.RandomInt((int)parameters[0]);
            }
            else
            {
                Debug.LogError("RandomInt requires 1 int parameter");
                return false;
            }
        }
        else if (functionName == "SendDamage")
        {
            // Two arguments are required: a target id, and an amount as Fx or int. An optional vfx
            // name and an int variant may follow.
            if (parameters.Count >= 2 && parameters[0] is uint && IsFxOrInt(parameters[1]))
            {
                uint targetId = (uint)parameters[0];
                Fx amount = AsFx(parameters[1]);
                UnitInstance target = m_ability.UnitInstance.BattleSimulation.GetUnit(targetId);
                string vfx = null;
                int variant = -1;
                // Optional arguments of the wrong type are ignored without an error, keeping the
                // defaults null and -1.
                if (parameters.Count >= 3 && parameters[2] is string)
                {
                    vfx = (string)parameters[2];
                }
                if (parameters.Count >= 4 && parameters[3] is int)
                {
                    variant = (int)parameters[3];
                }
                if (target != null)
                {
                    // The damage type is the caster's own UnitTypeFinal. The int of whatever
                    // SendDamageToEnemy returns is handed back, or 0 when the target id does not
                    // resolve.
                    returnValue = (int)m_ability.SendDamageToEnemy((uint)amount, m_ability.UnitInstance.UnitTypeFinal, DamageSource.Ability, target, true, vfx, variant);
                }
                else
                {
                    returnValue = 0;
                }
            }
            else
            {
                Debug.LogError("SendDamage requires UnitId and Fx/int");
                return false;
            }
        }
        else if (functionName == "SendTypedDamage")
        {
            if (parameters.Count >= 3 && parameters[0] is uint && parameters[1] is string && IsFxOrInt(parameters[2]))
            {
                uint targetId = (uint)parameters[0];
                string type = (string)parameters[1];
                Fx amount = AsFx(parameters[2]);
                // The type name is parsed into DamageType, with DamageType.None passed as the
                // fallback value.
                DamageType damageType = GameUtil.ParseEnum<DamageType>(type, DamageType.None);
                UnitInstance target = m_ability.UnitInstance.BattleSimulation.GetUnit(targetId);
                string vfx = null;
                int variant = -1;
                // The optional arguments sit one place further right than in SendDamage: vfx at
                // index 3 and variant at index 4.
                if (parameters.Count >= 4 && parameters[3] is string)
                {
                    vfx = (string)parameters[3];
                }
                if (parameters.Count >= 5 && parameters[4] is int)
                {
                    variant = (int)parameters[4];
                }
                if (target != null)
                {
                    returnValue = (int)m_ability.SendDamageToEnemy((uint)amount, damageType, DamageSource.Ability, target, true, vfx, variant);
                }
                else
                {
                    returnValue = 0;
                }
            }
            else
            {
                Debug.LogError("SendDamage requires UnitId and Fx/int");
                return false;
            }
        }
        else if (functionName == "SendDamageToUnits")
        {
            // Same argument layout as SendDamage, but with a list of target ids, and the call
            // returns no value.
            if (parameters.Count >= 2 && parameters[0] is List<uint> && IsFxOrInt(parameters[1]))
            {
                List<uint> targetIds = (List<uint>)parameters[0];
                Fx amount = AsFx(parameters[1]);
                string vfx = null;
                int variant = -1;
                if (parameters.Count >= 3 && parameters[2] is string)
                {
                    vfx = (string)parameters[2];
                }
                if (parameters.Count >= 4 && parameters[3] is int)
                {
                    variant = (int)parameters[3];
                }
                // Each id is looked up and damaged in list order with the caster's unit type;
                // there is no per-target result.
                for (int i = 0; i < targetIds.Count; ++i)
                {
                    UnitInstance target = m_ability.UnitInstance.BattleSimulation.GetUnit(targetIds[i]);
                    m_ability.SendDamageToEnemy((uint)amount, m_ability.UnitInstance.UnitTypeFinal, DamageSource.Ability, target, true, vfx, variant);
                }
            }
            else
            {
                Debug.LogError("SendDamageToUnits requires List<UnitId> and Fx/int");
                return false;
            }
        }
        else if (functionName == "HealUnit")
        {
            // Takes exactly two arguments, unlike the damage functions. An id that matches no unit
            // heals nothing, yet the call still counts as handled.
            if (parameters.Count == 2 && parameters[0] is uint && IsFxOrInt(parameters[1]))
            {
                uint targetId = (uint)parameters[0];
                Fx amount = AsFx(parameters[1]);
                UnitInstance target = m_ability.UnitInstance.BattleSimulation.GetUnit(targetId);
                if (target != null)
                {
                    // The amount goes through the explicit Fx-to-uint conversion before being
                    // added to health.
                    target.AddHealth((uint)amount);
                }
            }
            else
            {
                Debug.LogError("HealUnit requires UnitId and Fx/int");
                return false;
            }
        }
        else if (functionName == "AddSoulboundUnit")
        {
            // AddSoulboundUnit(Unit)
            if (parameters.Count == 1 && parameters[0] is uint)
            {
                uint soulUnitId = (uint)parameters[0];
                // Id 0, the no-unit value, is ignored without an error.
                if (soulUnitId != 0)
                {
                    AbilityKragleScript kragleScript = m_ability as AbilityKragleScript;
                    if (kragleScript != null)
                    {
                        kragleScript.SoulboundUnits.Add(soulUnitId);
                    }
                    else
                    {
                        // Only logged; the call still returns true.
                        Debug.LogError("Cannot soulbind unit because host ability is not a kraglescript ability! " + m_ability.GetType());
                    }
                }
            }
            else
            {
                Debug.LogError("AddSoulboundUnit requires 1 UnitId parameter");
                return false;
            }
        }
        else if (functionName == "BeginVisuals")
        {
            // BeginVisuals() or BeginVisuals(string)
            if (parameters.Count == 0)
            {
                // With no argument, the task uses the ability's own VfxModule from metadata. It
                // also carries the simulation's CurrentTaskId at the moment of creation.
                m_currentKragleTask = new VisualTaskKragleScript(m_ability.UnitInstance.BattleSimulation.CurrentTaskId, m_ability.MetaData.VfxModule);
                // The task is sent first and kept in m_currentKragleTask, so later SetVisualsParam
                // calls add parameters to this same object.
                m_ability.SendVisualTask(m_currentKragleTask);
            }
            else if (parameters.Count == 1 && parameters[0] is string)
            {
                m_currentKragleTask = new VisualTaskKragleScript(m_ability.UnitInstance.BattleSimulation.CurrentTaskId, (string)parameters[0]);
                m_ability.SendVisualTask(m_currentKragleTask);
            }
            else
            {
                Debug.LogError("BeginVisuals requires up to 1 string parameter");
                return false;
            }
        }
        else if (functionName == "SetVisualsParam")
        {
            // The second argument may be any object; it is passed through untyped.
            if (parameters.Count == 2 && parameters[0] is string)
            {
                // Without an earlier BeginVisuals, or after Reconstruct or Cleanup, the parameter
                // is discarded and the call still succeeds.
                if (m_currentKragleTask != null)
                {
                    m_currentKragleTask.AddParam((string)parameters[0], parameters[1]);
                }
            }
            else
            {
                Debug.LogError("SetVisualsParam requires 1 string and 1 object");
                return false;
            }
        }
        else if (functionName == "Activate")
        {
            if (parameters.Count == 0)
            {
                // Activates the host ability directly.
                m_ability.Activate();
            }
            else
            {
                Debug.LogError("Activate requires 0 parameters");
                return false;
            }
        }
        else if (functionName == "SummonUnit")
        {
            // SummonUnit(string,Tile,Fx,string): UnitId
            if (parameters.Count == 4 && parameters[0] is string && parameters[1] is TilePosition && IsFxOrInt(parameters[2]) && parameters[3] is string)
            {
                string unitName = (string)parameters[0];
                TilePosition tilepos = (TilePosition)parameters[1];
                // Power level may be given as Fx or int and is converted to uint for the stats
                // card.
                Fx powerLevel = AsFx(parameters[2]);
                string strengthTier = (string)parameters[3];
                UnitInstance unitInstance = null;
                // The unit name must match metadata in the simulation's DataLibrary. An unknown
                // name fails the call, whereas a failed spawn below returns 0u.
                UnitMetaData metaData = m_ability.UnitInstance.BattleSimulation.DataLibrary.GetUnitMeta(unitName);
                if (metaData == null)
                {
                    Debug.LogError("Unit meta " + unitName + " not found");
                    return false;
                }
                UnitStatsCard statsCard = null;
                // Units summoned by a player unit get stats from power level alone and ignore the
                // tier string. For other casters, the string selects a UnitStrengthTier.
                if (m_ability.UnitInstance.IsPlayerUnit)
                {
                    statsCard = metaData.CreateStatsCardByPowerLevel((uint)powerLevel);
                }
                else
                {
                    UnitStrengthTier strength = UnitStrengthTier.Normal;
                    if (strengthTier == "Minion")
                    {
                        strength = UnitStrengthTier.Minion;
                    }
                    else if (strengthTier == "Normal" || string.IsNullOrEmpty(strengthTier))
                    {
                        // A null or empty tier counts as Normal.
                        strength = UnitStrengthTier.Normal;
                    }
                    else if (strengthTier == "Elite")
                    {
                        strength = UnitStrengthTier.Elite;
                    }
                    else if (strengthTier == "Boss")
                    {
                        strength = UnitStrengthTier.Boss;
                    }
                    else
                    {
                        // An unrecognised tier name only warns, and the tier stays Normal.
                        Debug.LogWarning("Invalid strength tier " + strengthTier);
                    }
                    statsCard = metaData.CreateStatsCardByPowerLevel((uint)powerLevel, strength);
                }
                // SpawnUnit places the new unit at the tile's board and position. On failure the
                // script receives 0u, the no-unit id.
                if (m_ability.UnitInstance.BattleSimulation.SpawnUnit(metaData, statsCard, tilepos.boardIndex, tilepos.Position, out unitInstance))
                {
                    returnValue = unitInstance.Id;
                }
                else
                {
                    returnValue = 0u;
                }
            }
            else
            {
                Debug.LogError("SummonUnit requires string, Tile, Fx/int, int");
                return false;
            }
        }
        else if (functionName == "GetMeta")
        {
            if (parameters.Count == 1 && parameters[0] is string)
            {
                string metaParam = (string)parameters[0];
                // Each known key maps to one MetaData field. APCost is cast to int and the others
                // are returned as stored; any other key fails the call.
                if (metaParam == "minStreakReq")
                {
                    returnValue = m_ability.MetaData.MinStreakReq;
                }
                else if (metaParam == "maxUses")
                {
                    returnValue = m_ability.MetaData.MaxUses;
                }
                else if (metaParam == "APCost")
                {
                    returnValue = (int)m_ability.MetaData.ActionPointCost;
                }
                else if (metaParam == "chargeTime")
                {
                    returnValue = m_ability.MetaData.ChargeTime;
                }
                else if (metaParam == "castTime")
                {
                    returnValue = m_ability.MetaData.CastTime;
                }
                else if (metaParam == "duration")
                {
                    returnValue = m_ability.MetaData.Duration;
                }
                else if (metaParam == "healthRatio")
                {
                    returnValue = m_ability.MetaData.HealthRatio;
                }
                else if (metaParam == "attackRatio")
                {
                    returnValue = m_ability.MetaData.AttackRatio;
                }
                else if (metaParam == "dpsRatio")
                {
                    returnValue = m_ability.MetaData.DpsRatio;
                }
                else if (metaParam == "procChance")
                {
                    returnValue = m_ability.MetaData.ProcChance;
                }
                else if (metaParam == "vfx")
                {
                    returnValue = m_ability.MetaData.VfxModule;
                }
                else
                {
                    Debug.LogError("GetMeta not defined for " + metaParam);
                    return false;
                }
            }
            else
            {
                Debug.LogError("GetMeta requires 1 string parameter");
                return false;
            }
        }
        else if (functionName == "GetMetaCustomBool")
        {
            if (parameters.Count == 1 && parameters[0] is string)
            {
                // Custom metadata variables are read by name, and MetaData decides what a missing
                // name yields.
                returnValue = m_ability.MetaData.GetBoolVariable((string)parameters[0]);
            }
            else
            {
                Debug.LogError("GetMetaCustomBool requires 1 string parameter");
                return false;
            }
        }
        else if (functionName == "GetMetaCustomInt")
        {
            if (parameters.Count == 1 && parameters[0] is string)
            {
                returnValue = m_ability.MetaData.GetIntVariable((string)parameters[0]);
            }
            else
            {
                Debug.LogError("GetMetaCustomInt requires 1 string parameter");
                return false;
            }
        }
        else if (functionName == "GetMetaCustomString")
        {
            if (parameters.Count == 1 && parameters[0] is string)
            {
                returnValue = m_ability.MetaData.GetStringVariable((string)parameters[0]);
            }
            else
            {
                Debug.LogError("GetMetaCustomString requires 1 string parameter");
                return false;
            }
        }
        else if (functionName == "GetMetaCustomStringList")
        {
            if (parameters.Count == 1 && parameters[0] is string)
            {
                // The stored string is split on commas and each piece is trimmed, so "a, b ,c"
                // gives [a, b, c]. Empty pieces survive, so "a,,b" gives three entries with an
                // empty middle one.
                string str = m_ability.MetaData.GetStringVariable((string)parameters[0]);
                string[] split = str.Split(',');
                List<string> list = new List<string>();
                for (int i = 0; i < split.Length; ++i)
                {
                    list.Add(split[i].Trim());
                }
                returnValue = list;
            }
            else
            {
                Debug.LogError("GetMetaCustomStringList requires 1 string parameter");
                return false;
            }
        }
        else if (functionName == "GetMetaCustomFx")
        {
            if (parameters.Count == 1 && parameters[0] is string)
            {
                // Fx values are read from metadata through GetFloatVariable.
                returnValue = m_ability.MetaData.GetFloatVariable((string)parameters[0]);
            }
            else
            {
                Debug.LogError("GetMetaCustomFx requires 1 string parameter");
                return false;
            }
        }
        else
        {
            // Any name not handled above is left to the base class, which sets returnValue and the
            // result itself.
            return base.TryCallGlobalFunction(functionName, parameters, out returnValue);
        }
        return true;
    }
    /// <summary>
    /// Handles functions called on a unit id. It returns false for an unknown name, for wrong
    /// arguments, or for an id with no unit.
    /// </summary>
    protected override bool TryCallUnitFunction(uint unitId, string functionName, List<object> parameters, out object returnValue)
    {
        returnValue = KragleExecutableBase.VoidReturnValue;
        // The unit is resolved before dispatch, so an id that matches no unit fails every unit
        // function, even one with an unknown name.
        UnitInstance target = m_ability.UnitInstance.BattleSimulation.GetUnit(unitId);
        if (target == null)
        {
            Debug.LogError("Unit is null: " + unitId + " cannot call function " + functionName);
            return false;
        }
        if (functionName == "GetTile")
        {
            // GetTile(): Tile
            if (parameters.Count == 0)
            {
                // Returns the whole TilePosition, board index included, so it can feed tile
                // functions such as Move or GetAdjacentTiles directly.
                returnValue = target.TilePosition;
            }
            else
            {
                Debug.LogError("GetTile requires no parameters");
                return false;
            }
        }
        else if (functionName == "GetBoard")
        {
            // GetBoard(): Board
            if (parameters.Count == 0)
            {
                // Gives the int board index, matching GetMyBoard and GetOpposingBoard, read from
                // the unit's tile rather than from its Board object.
                returnValue = (int)target.TilePosition.boardIndex;
            }
            else
            {
                Debug.LogError("GetBoard requires no parameters");
                return false;
            }
        }
        else if (functionName == "GetCurrentHealth")
        {
            // GetCurrentHealth(): Int
            if (parameters.Count == 0)
            {
                // Health values are cast to int for scripts.
                returnValue = (int)target.CurrentHealth;
            }
            else
            {
                Debug.LogError("GetCurrentHealth requires no parameters");
                return false;
            }
        }
        else if (functionName == "GetMaxHealth")
        {
            // GetMaxHealth(): Int
            if (parameters.Count == 0)
            {
                returnValue = (int)target.MaxHealthFinal;
            }
            else
            {
                Debug.LogError("GetMaxHealth requires no parameters");
                return false;
            }
        }
        else if (functionName == "SetCurrentHealth")
        {
            // SetCurrentHealth(int)
            if (parameters.Count == 1 && IsFxOrInt(parameters[0]))
            {
                Fx v = AsFx(parameters[0]);
                uint health = (uint)v;
                // A positive request never sets health to 0: if converting a fraction below one
                // yields 0, Max raises it to 1. Values of zero or below are not clamped.
                if (v > Fx.Zero)
                {
                    health = MathUtil.Max(health, 1u);
                }
                target.SetCurrentHealth(health);
                // Reported to the simulation as a heal of the new health value, with 0 as the last
                // argument, whether health went up or down.
                m_ability.UnitInstance.BattleSimulation.FireUnitHealed(target.Id, health, 0);
            }
            else
            {
                Debug.LogError("SetCurrentHealth requires 1 int/Fx parameter");
                return false;
            }
        }
        else if (functionName == "GetDPS")
        {
            // GetDPS()
            if (parameters.Count == 0)
            {
                // Base DPS from the stats card, returned as stored without a cast.
                returnValue = target.StatsCard.DPSBase;
            }
            else
            {
                Debug.LogError("GetDPS requires no parameters");
                return false;
            }
        }
        else if (functionName == "GetMetaId")
        {
            // GetMetaId(): String
            if (parameters.Count == 0)
            {
                returnValue = target.MetaData.MetaId;
            }
            else
            {
                Debug.LogError("GetMetaId requires no parameters");
                return false;
            }
        }
        else if (functionName == "GetPowerLevel")
        {
            // GetPowerLevel(): Int
            if (parameters.Count == 0)
            {
                // Computed from the stats card by BattleConstants, whereas GetUntieredPowerLevel
                // reads a stored value.
                returnValue = (int)BattleConstants.CalculatePowerLevelFinal(target.StatsCard);
            }
            else
            {
                Debug.LogError("GetPowerLevel requires no parameters");
                return false;
            }
        }
        else if (functionName == "GetUntieredPowerLevel")
        {
            // GetUntieredPowerLevel(): Int
            if (parameters.Count == 0)
            {
                returnValue = (int)target.StatsCard.UntieredPowerLevel;
            }
            else
            {
                Debug.LogError("GetUntieredPowerLevel requires no parameters");
                return false;
            }
        }
        else if (functionName == "IsAlive")
        {
            // IsAlive(): Bool
            if (parameters.Count == 0)
            {
                returnValue = target.IsAlive;
            }
            else
            {
                Debug.LogError("IsAlive requires no parameters");
                return false;
            }
        }
        else if (functionName == "IsTemporary")
        {
            // IsTemporary(): Bool
            if (parameters.Count == 0)
            {
                // A unit counts as temporary when it carries any AbilityTemporary.
                returnValue = (target.GetAbility<AbilityTemporary>() != null);
            }
            else
            {
                Debug.LogError("IsTemporary requires no parameters");
                return false;
            }
        }
        else if (functionName == "GetType")
        {
            // GetType(): String
            if (parameters.Count == 0)
            {
                // Name of the UnitTypeFinal enum value, as a string.
                returnValue = target.UnitTypeFinal.ToString();
            }
            else
            {
                Debug.LogError("GetType requires no parameters");
                return false;
            }
        }
        else if (functionName == "HasAbility")
        {
            // HasAbility(string): Bool
            if (parameters.Count == 1 && parameters[0] is string)
            {
                // Looks the ability up by name. HasAbility, GetAbilityIntensity and RemoveAbility
                // all use the same lookup with the same 0u arguments.
                AbilityBase ability = target.GetAbility<AbilityBase>((string)parameters[0], 0u, 0u);
                returnValue = (ability != null);
            }
            else
            {
                Debug.LogError("HasAbility requires 1 string parameter");
                return false;
            }
        }
        else if (functionName == "GetAbilityIntensity")
        {
            // GetAbilityIntensity(string): Fx
            if (parameters.Count == 1 && parameters[0] is string)
            {
                AbilityBase ability = target.GetAbility<AbilityBase>((string)parameters[0], 0u, 0u);
                // Gives Fx.Zero when the unit lacks the ability, so scripts cannot tell absence
                // from zero intensity without calling HasAbility.
                returnValue = (ability != null ? ability.GetIntensity() : Fx.Zero);
            }
            else
            {
                Debug.LogError("GetAbilityIntensity requires 1 string parameter");
                return false;
            }
        }
        else if (functionName == "AddAbility")
        {
            // AddAbility(string, int): void
            if (parameters.Count >= 1 && parameters[0] is string)
            {
                // Level defaults to 1, and a second argument that is not an int is ignored.
                int level = 1;
                if (parameters.Count >= 2 && parameters[1] is int)
                {
                    level = (int)parameters[1];
                }
                // Abilities are created by name through AceScripter.
                AbilityBase ability = m_ability.AceScripter.CreateAbility((string)parameters[0]);
                if (ability != null)
                {
                    // Intensity is set from the caster (this ability's unit), the target and the
                    // level before the ability is attached. If CreateAbility returns null, nothing
                    // is added and the call still succeeds.
                    ability.AutoInitIntensity(m_ability.UnitInstance, target, level);
                    target.AddAbility(ability);
                }
            }
            else
            {
                Debug.LogError("AddAbility requires 1 string parameter");
                return false;
            }
        }
        else if (functionName == "AddAbilityWithIntensity")
        {
            // AddAbilityWithIntensity(string,Fx): void
            if (parameters.Count == 2 && parameters[0] is string && (parameters[1] is Fx || parameters[1] is int))
            {
                AbilityBase ability = m_ability.AceScripter.CreateAbility((string)parameters[0]);
                if (ability != null)
                {
                    if (parameters[1] is int)
                    {
                        // An int intensity is converted explicitly to Fx before being set.
                        ability.SetIntensity((Fx)(int)parameters[1]);
                    }
                    else if (parameters[1] is Fx)
                    {
                        ability.SetIntensity((Fx)parameters[1]);
                    }
                    target.AddAbility(ability);
                }
            }
            else
            {
                Debug.LogError("AddAbility requires 1 string parameter");
                return false;
            }
        }
        else if (functionName == "RemoveAbility")
        {
            // RemoveAbility(string)
            if (parameters.Count == 1 && parameters[0] is string)
            {
                // Removes only the ability that the name lookup returns; a missing ability is not
                // an error.
                AbilityBase ability = target.GetAbility<AbilityBase>((string)parameters[0], 0u, 0u);
                if (ability != null)
                {
                    target.RemoveAbility(ability);
                }
            }
            else
            {
                Debug.LogError("RemoveAbility requires 1 string parameter");
                return false;
            }
        }
        else if (functionName == "Move")
        {
            // Move(Tile): Bool
            if (parameters.Count == 1 && parameters[0] is TilePosition)
            {
                // Don't allow to move to another board
                TilePosition tilepos = (TilePosition)parameters[0];
                // The target tile must be on the unit's current board; a tile on another board
                // fails the call.
                if (tilepos.boardIndex != target.Board.BoardIndex)
                {
                    Debug.LogError("Cannot move unit to another board");
                    return false;
                }
                // Bounds are checked here, so an off-board tile is an error rather than a refused
                // move.
                if (!target.Board.IsWithinBounds(tilepos.Position))
                {
                    Debug.LogError("Tile out of bounds: " + tilepos.Position);
                    return false;
                }
                // A refused move is still a handled call: when MoveUnitTo returns false, the
                // script gets false as its result while this method returns true.
                bool success = target.Board.MoveUnitTo(target, tilepos.Position);
                returnValue = success;
            }
            else
            {
                Debug.LogError("Move requires 1 Tile parameter");
                return false;
            }
        }
        else
        {
            // Unknown unit functions fail without a log and, unlike unknown global functions, are
            // not passed on to the base class.
            return false;
        }
        return true;
    }
}
