using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BattleBoard
{
    private uint m_boardIndex;
    private uint m_width;
    private uint m_height;
    private BoardTile[,] m_tiles;
    private List<uint> m_units;
    private BattleSimulation m_battleSim;
    private BattlePlayer m_player;
    private List<PlayerUnitHorcrux> m_unitHorcruxes;

    /// <summary>
    /// Negative sizes clamp to zero, which gives an empty board where every position is out of
    /// bounds. Tiles are stored as [row, column], that is [y, x], while each tile's Position is (x,
    /// y).
    /// </summary>
    public BattleBoard(uint boardIndex, Vector2i size)
    {
        m_boardIndex = boardIndex;
        m_units = new List<uint>();
        m_battleSim = null;
        m_player = null;
        m_width = (uint)Mathf.Max(0, size.x);
        m_height = (uint)Mathf.Max(0, size.y);

        //build tiles at up to the current size
        m_tiles = new BoardTile[m_height, m_width];

        m_unitHorcruxes = new List<PlayerUnitHorcrux>();

        //set stuff
        for (int i = 0; i < m_height; ++i)
        {
            for (int j = 0; j < m_width; ++j)
            {
                BoardTile bt = new BoardTile();
                bt.BattleBoard = this;
                bt.Position = new Vector2i(j, i);
                m_tiles[i, j] = bt;
            }
        }
    }

    #region Basic Properties
    /// <summary>
    /// The board number
    /// </summary>
    public uint BoardIndex
    {
        get { return m_boardIndex; }
    }

    /// <summary>
    /// Current number of units assigned to be on this board.
    /// </summary>
    public uint UnitCount
    {
        get { return (uint)m_units.Count; }
    }
    
    /// <summary>
    /// The assigned units
    /// </summary>
    public List<uint> Units
    { 
        get { return m_units; }
    }

    /// <summary>
    /// Board width.
    /// </summary>
    public uint Width
    {
        get { return m_width; }
    }

    /// <summary>
    /// Board height.
    /// </summary>
    public uint Height
    {
        get { return m_height; }
    }

    /// <summary>
    /// Parent battle simulation.
    /// </summary>
    public BattleSimulation BattleSimulation
    {
        get { return m_battleSim; }
        set { m_battleSim = value; }
    }

    /// <summary>
    /// Parent battle player.
    /// </summary>
    public BattlePlayer Player
    {
        get { return m_player; }
        set { m_player = value; }
    }
    #endregion //basic

    //----------------------------------------------------------------------------------
    //--BOARD INFO RELATIVE TO INDEX
    //----------------------------------------------------------------------------------
    /// <summary>
    /// Is this the (1p) player's board?
    /// </summary>
    public bool IsPlayerBoard
    {
        // Only board index 0 counts as the player's board.
        get { return (m_boardIndex == 0); }
    }

    /// <summary>
    /// The horcruxes on this board.
    /// </summary>
    public List<PlayerUnitHorcrux> UnitHorcruxes
    {
        get { return m_unitHorcruxes; }
        set { m_unitHorcruxes = value; }
    }

    //----------------------------------------------------------------------------------
    //--TILE DATA ACCESS
    //----------------------------------------------------------------------------------

    /// <summary>
    /// Current size of the board.
    /// </summary>
    public Vector2i Size
    {
        get
        {
            return new Vector2i((int)m_width, (int)m_height);
        }
    }

    /// <summary>
    /// Is the requested position within bounds?
    /// </summary>
    public bool IsWithinBounds(Vector2i position)
    {
        return (position.x >= 0 && position.y >= 0 && position.x < (int)m_width && position.y < (int)m_height);
    }

    /// <summary>
    /// Return the tile at a position.  Returns null if the
    /// position is out of bounds.
    /// </summary>
    public BoardTile GetTile(Vector2i position)
    {
        if (IsWithinBounds(position))
        {
            return m_tiles[position.y, position.x];
        }
        return null;
    }

    /// <summary>
    /// Get the unit id at a position.  Returns invalid 
    /// id 0 if the position is out of bounds.
    /// </summary> 
    public uint GetUnitIdOnTile(Vector2i position)
    {
        if (IsWithinBounds(position))
        {
            // 0 doubles as the invalid unit id, so callers cannot tell an out-of-bounds position
            // from a tile holding id 0.
            return m_tiles[position.y, position.x].UnitId;
        }
        return 0;
    }

    /// <summary>
    /// Get a unit card by id.  Returns null if the id is invalid
    /// or the unit isn't found.
    /// </summary> 
    public PlayerUnitHorcrux GetUnitHorcrux(uint unitId)
    {
        // Linear search that returns the first horcrux with a matching id.
        for (int i = 0; i < m_unitHorcruxes.Count; ++i)
        {
            if (m_unitHorcruxes[i].UnitId == unitId)
            {
                return m_unitHorcruxes[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Add a unit id to the board.
    /// </summary>
    public void AddUnit(uint unitId)
    {
        // There is no duplicate check. Adding the same id twice lists it twice, and Tick then
        // visits it twice.
        m_units.Add(unitId);
    }

    /// <summary>
    /// Remove a unit id from the board.
    /// </summary>
    public void RemoveUnit(uint unitId)
    {
        // Removes only the first occurrence. Removing an id that is not listed does nothing.
        m_units.Remove(unitId);
    }

    /// <summary>
    /// Move the specified unit to the specified location, potentially "swapping" with any
    /// unit that is currently there by placing that unit in the unit's old position.
    /// Returns false if the move failed (can happen due to off-board or trying to
    /// move to same space).
    /// </summary>
    /// <param name="unit">The unit to move (by id)</param>
    /// <param name="newTile">Where to move it (in index space)</param>
    /// <returns>True if the unit was successfully moved</returns>
    public bool MoveUnitTo(UnitInstance unit, Vector2i newTile)
    {
        return MoveUnitTo(unit, newTile, MoveReason.Default);
    }

    /// <summary>
    /// Move the specified unit to the specified location, potentially "swapping" with any
    /// unit that is currently there by placing that unit in the unit's old position.
    /// Returns false if the move failed (can happen due to off-board or trying to
    /// move to same space).
    /// </summary>
    /// <param name="unit">The unit to move (by id)</param>
    /// <param name="newTile">Where to move it (in index space)</param>
    /// <param name="reason">Why the unit wants to swap to this particular location ( MoveReason.Default, MoveReason.Forced, MoveReason.Limited)</param>
    /// <returns>True if the unit was successfully moved</returns>
    public bool MoveUnitTo(UnitInstance unit, Vector2i newTile, MoveReason reason)
    {
        //NOTE THIS FUNCTION MAY TRIGGER CALLBACK FUNCTIONALITY

        Vector2i oldTile = unit.Position;

        //check bounds
        if (!IsWithinBounds(newTile) || !IsWithinBounds(oldTile) || oldTile == newTile)
        {
            // Nothing has changed when any of these checks fail. The unit's current position must
            // also lie on this board.
            return false;
        }

        // Stays true for Forced and Limited moves, which skip the OnIntentToMove vetoes below.
        bool willMove = true;

        //get target tile and move the target if it exists
        uint targetUnitId = GetUnitIdOnTile(newTile);
        // m_battleSim must be set before any move, since it resolves the occupant here and the
        // opposing board further down.
        UnitInstance targetUnit = m_battleSim.GetUnit(targetUnitId);

        //current tile
        BoardTile oldTileObj = GetTile(oldTile);
        //new tile
        BoardTile newTileObj = GetTile(newTile);

        //only do the willMove reaction checks if the move is voluntary
        if (reason == MoveReason.Default)
        {
            //will the unit being moved willingly move?
            unit.OnIntentToMove(newTile, out willMove);
            // A veto from either unit returns before any tile, position or notification changes,
            // so a refused swap leaves the board untouched.
            if (!willMove)
            {
                return false;
            }

            if (targetUnit != null)
            {
                //will the occupant of the target willingly move?
                targetUnit.OnIntentToMove(oldTile, out willMove);
                if (!willMove)
                {
                	return false;
                } 
            }
        }

        //everyone is down with this...

        //update world state
        m_tiles[newTile.y, newTile.x].UnitId = unit.Id;
        // Tile ids are swapped outright, so with no occupant the old tile takes whatever id the
        // target tile held. Tiles and positions are written before any callback, so every listener
        // below sees the finished swap.
        m_tiles[oldTile.y, oldTile.x].UnitId = targetUnitId;

        //update units
        unit.Position = newTile;
        if (targetUnit != null)
        {
            targetUnit.Position = oldTile;
        }

        //notify the senders
        oldTileObj.UnitMovedOut(unit);
        // All move-outs fire before any move-in, so the new tile reports its occupant leaving
        // before the moving unit arrives.
        if (targetUnit != null)
        {
            newTileObj.UnitMovedOut(targetUnit);
        }

        //notify the receivers
        newTileObj.UnitMovedIn(unit);
        if (targetUnit != null)
        {
            oldTileObj.UnitMovedIn(targetUnit);
        }


        //need to notify everyone of this change, see if anyone wants to react to it

        //the move counts as voluntary only for the default reason
        bool forced = (reason == MoveReason.Default);

        // The flag is true only for MoveReason.Default and is passed as the voluntary argument.
        // Both this board and the opposing board are told, and only units on their first
        // VisibleBoardRows rows hear it.
        NotifyUnitsOfUnitMove(unit, newTile, oldTile, forced);
        m_battleSim.GetOpposingBoard(m_boardIndex).NotifyUnitsOfUnitMove(unit, newTile, oldTile, forced);

        if (targetUnit != null)
        {
            // The displaced unit is reported with old and new tiles reversed, after the moving
            // unit's notifications.
            NotifyUnitsOfUnitMove(targetUnit, oldTile, newTile, forced);
            m_battleSim.GetOpposingBoard(m_boardIndex).NotifyUnitsOfUnitMove(targetUnit, oldTile, newTile, forced);
        }

        return true;
    }


    /// <summary>
    /// Time passage
    /// </summary>
    public void Tick(Fx dt)
    {
        // Ids with no unit instance are skipped. The count is reread on every pass, so an id
        // appended during a tick is ticked in this same pass.
        for (int i = 0; i < m_units.Count; ++i)
        {
            UnitInstance unitInstance = m_battleSim.GetUnit(m_units[i]);
            
            if (unitInstance != null)
            {
                unitInstance.Tick(dt);
            }
        }
    }

#region IN_COMMON_BATTLE_SIM_AND_VIEW
    
    /// <summary>
    /// Get a hashable value of the state in this class.  Should ONLY be called 
    /// by the simulation, to track state on remote clients.  Calling it
    /// from view code, will create non-fatal but still undesireable errors 
    /// in the simulation.
    /// </summary>
    public SyncHash GetSyncHash()
    {
        SyncHash hash = new SyncHash(0);

        // Tiles are walked row by row, then horcruxes in list order. Keep this order the same
        // everywhere the hash is compared. Each tile's id is added even when no unit instance
        // resolves from it.
        for (uint i = 0; i < m_height; ++i)
        {
            for (uint j = 0; j < m_width; ++j)
            {
                uint unitId = m_tiles[i, j].UnitId;

                hash += unitId;

                UnitInstance unit = m_battleSim.GetUnit(unitId);
                if (unit != null)
                {
                    hash += unit.GetSyncHash();
                }
            }
        }

        for (int i = 0; i < m_unitHorcruxes.Count; ++i)
        {
            hash += m_unitHorcruxes[i].GetSyncHash();
        }
        return hash;
    }

#endregion //IN_COMMON_BATTLE_SIM_AND_VIEW

    public void NotifyUnitsOfArrival()
    {
        // Only rows 0 to VisibleBoardRows - 1 are walked, so units on any further rows get no
        // OnArrive.
        for (uint i = 0; i < m_height && i < BattleConstants.VisibleBoardRows; ++i)
        {
            for (uint j = 0; j < m_width; ++j)
            {
                UnitInstance inst = (m_battleSim.GetUnit(GetUnitIdOnTile(new Vector2i((int)j, (int)i))));

                if (inst != null)
                {
                    inst.OnArrive();
                }
            }
        }
    }

    public void NotifyUnitsOfNewOpposingBoard(uint newOpposingBoardIndex)
    {
        // Same visible-row limit: units beyond VisibleBoardRows are not told about the new
        // opposing board.
        for (uint i = 0; i < m_height && i < BattleConstants.VisibleBoardRows; ++i)
        {
            for (uint j = 0; j < m_width; ++j)
            {
                UnitInstance inst = (m_battleSim.GetUnit(GetUnitIdOnTile(new Vector2i((int)j, (int)i))));

                if (inst != null)
                {
                    inst.OnNewOpposingBoard(newOpposingBoardIndex);
                }
            }
        }
    }

    // The unmoving units on a board with the specified unit changing positions
    public void NotifyUnitsOfUnitMove(UnitInstance unitThatMoved, Vector2i newTile, Vector2i oldTile, bool voluntary)
    {
        // Every unit on a visible row is told, including the unit that moved if it now sits on
        // one. Units beyond VisibleBoardRows hear nothing.
        for (uint i = 0; i < m_height && i < BattleConstants.VisibleBoardRows; ++i)
        {
            for (uint j = 0; j < m_width; ++j)
            {
                UnitInstance inst = (m_battleSim.GetUnit(GetUnitIdOnTile(new Vector2i((int)j, (int)i))));
                if (inst != null)
                {
                    inst.OnUnitMoved(unitThatMoved, newTile, oldTile, voluntary);
                }
            }
        }
    }

    // Sometimes there is a change to the game state, you need to inform the unit classes n the battle, this does that.
    public delegate void UnitNotifier(UnitInstance unitInstance);
    /// <summary>
    /// Same visible-row limit as the other notifiers. The delegate is called once for each occupied
    /// visible tile.
    /// </summary>
    public void NotifyUnitsOfEvent(UnitNotifier notifierDelegate)
    {
        for (uint i = 0; i < m_height && i < BattleConstants.VisibleBoardRows; ++i)
        {
            for (uint j = 0; j < m_width; ++j)
            {
                UnitInstance inst = (m_battleSim.GetUnit(GetUnitIdOnTile(new Vector2i((int)j, (int)i))));
                if (inst != null)
                {
                    notifierDelegate(inst);
                }
            }
        }
    }

    /// <summary>
    /// Get the neighboring tiles of the input tile. (up, down, left, right)
    /// </summary>
    static Vector2i[] s_adj = {
        new Vector2i(0, -1),
        new Vector2i(-1, 0),
        new Vector2i(1, 0),
        new Vector2i(0, 1),
    };

    /// <summary>
    /// Neighbors come back in the order up (y - 1), left, right, down, keeping only the in-bounds
    /// ones. For example, a corner tile of a 3x3 board gets 2.
    /// </summary>
    public List<Vector2i> FindValidNeighbors(Vector2i tile)
    {
        List<Vector2i> neighbours = new List<Vector2i>();
        foreach (Vector2i adjVec in s_adj)
        {
            Vector2i neighbour = tile + adjVec;
            if (IsWithinBounds(neighbour))
                neighbours.Add(neighbour);
        }
        return neighbours;
    }

}
