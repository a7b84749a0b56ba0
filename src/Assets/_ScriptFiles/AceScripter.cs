/*
 * Gives ability scripts helpers over one BattleSimulation: reading units and tiles from a board,
 * filtering, merging and sorting unit lists, making random choices, moving units and parsing
 * comma-separated unit id lists. Every random choice is drawn from the simulation's BattleRNG, so
 * adding, removing or reordering calls shifts every later draw. Board scans go row 0 upward and,
 * within a row, column 0 rightward. Several of them stop after three rows even on a taller board,
 * while the cone, the empty-tile count and the lane check use the full height. Units are resolved
 * from the ids stored on tiles, and an id of 0 is treated as an empty tile.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds only the simulation reference; every board, unit and random state it reads or changes
/// belongs to that simulation.
/// </summary>
public class AceScripter
{
    BattleSimulation m_battleSimulation;
    public BattleSimulation BattleSimulation { get { return m_battleSimulation; } }
    public BattleBoard PlayerBoard { get { return m_battleSimulation.PlayerBoard; } }
    public BattleBoard NPCBoard { get { return m_battleSimulation.EnemyBoard; } }
    /// <summary>
    /// The opposing board is found from the unit's own board index, so the unit must already be
    /// placed on a board.
    /// </summary>
    public BattleBoard GetOpposingBoard(UnitInstance unit) { return m_battleSimulation.GetOpposingBoard(unit.Board.BoardIndex); }

    public AceScripter(BattleSimulation battleSim)
    {
        m_battleSimulation = battleSim;
    }

    // HELPER METHODS

    // Return the defending unit that attackingUnit would be attacking.
    public UnitInstance GetDefendingUnit(UnitInstance attackingUnit)
    {
        return attackingUnit.FindFirstAttackTargetStraightAhead(GetOpposingBoard(attackingUnit));
    }

    /// <summary>
    /// Draws from the simulation's BattleRNG, as do the three wrappers below, so each call advances
    /// the same number stream.
    /// </summary>
    public int RandomInt(int maxExclusive) { return m_battleSimulation.BattleRNG.NextInt(maxExclusive); }
    public int RandomIntInRange(int minInclusive, int maxExclusive) { return m_battleSimulation.BattleRNG.NextInt(minInclusive, maxExclusive); }
    public Fx RandomFloat() { return m_battleSimulation.BattleRNG.NextFx(); }
    public Fx RandomFloatInRange(Fx minInclusive, Fx maxExclusive) { return m_battleSimulation.BattleRNG.NextFx(minInclusive, maxExclusive); }

    // LIST OF UNIT INSTANCES
    public UnitInstance GetUnitWithId(uint unitId) { return m_battleSimulation.GetUnit(unitId); }
    /// <summary>
    /// Reads the id stored on the tile and resolves it; callers in this class treat a null from
    /// GetUnit as no unit.
    /// </summary>
    public UnitInstance GetUnitOnTile(BattleBoard board, Vector2i tilePosition) { return m_battleSimulation.GetUnit(board.GetUnitIdOnTile(tilePosition)); }

    public List<UnitInstance> GetUnitsOnBoard(BattleBoard board )
    {
        List<UnitInstance> listOfUnitsOnBoard = new List<UnitInstance>();
        // A null board is logged and gives an empty list, not an exception.
        if (board == null)
        {
            Debug.LogError("Null board! SUPER FAIL");
        }
        else
        {
            // Only rows 0 to 2 are read, even on a taller board, so a unit in row 3 or beyond is
            // not returned; units come back row by row, front row first.
            for (uint curRow = 0; curRow < board.Height && curRow < 3; curRow++)
            {
                for (uint curCol = 0; curCol < board.Width; curCol++)
                {
                    uint unitId = board.GetUnitIdOnTile(new Vector2i((int)curCol, (int)curRow));
                    UnitInstance unitInstance = m_battleSimulation.GetUnit(unitId);
                    if (unitInstance != null)
                    {
                        listOfUnitsOnBoard.Add(unitInstance);
                    }
                }
            }
        }

        return listOfUnitsOnBoard;
    }

    public bool MoveUnit(BattleBoard board, UnitInstance unitToMove, Vector2i newPosition)
    {
        // Moves with no attribution: null string and 0.
        return MoveUnit(board, unitToMove, newPosition, null, 0);
    }

    public bool MoveUnit(BattleBoard board, UnitInstance unitToMove, Vector2i newPosition, string stringAttribution, int intAttribution)
    {
        // Taken before the move, because MoveUnitTo can change unitToMove.Position.
        Vector2i startPosition = unitToMove.Position;

        // When the board refuses the move, no event is fired and false is returned.
        bool successfulMove = board.MoveUnitTo(unitToMove, newPosition);
        if (successfulMove)
        {
            List<UnitMoveEvent> unitMoveEvents = new List<UnitMoveEvent>();
            UnitMoveEvent unitMoveEvent = new UnitMoveEvent();
            unitMoveEvent.StartTile = startPosition;
            unitMoveEvent.EndTile = newPosition;
            unitMoveEvent.MainUnitId = unitToMove.Id;
            // Read after the move, so this is whatever unit now stands on the old tile, or 0 if
            // the tile was left empty.
            unitMoveEvent.SwappedUnitId = board.GetUnitIdOnTile(startPosition);
            unitMoveEvents.Add(unitMoveEvent);

            // A single-step path is sent as a one-element list holding the start and end tiles.
            BattleEvent battleEvent = m_battleSimulation.CreateBattleEvent().InitUnitMovedAlongPath(unitToMove.Id, unitMoveEvents);
            battleEvent.AttributionString0 = stringAttribution;
            battleEvent.AttributionInt0 = intAttribution;
            m_battleSimulation.FireBattleEvent(battleEvent);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Predicate used by FilterUnitsWithCustomCondition; returning true keeps the unit.
    /// </summary>
    public delegate bool UnitFilterCondition(UnitInstance test);

    // Filter out units that are not in the given row.
    public List<UnitInstance> FilterUnitsInSameRow(List<UnitInstance> units, int row)
    {
        List<UnitInstance> validUnits = new List<UnitInstance>();
        for (int i = 0; i < units.Count; i++)
        {
            UnitInstance unit = units[i];
            // Rows are compared by Position.y only; units from different boards with the same y
            // all pass.
            if (unit.Position.y == row)
            {
                validUnits.Add(unit);
            }
        }

        return validUnits;
    }

    // Filter out units that are not in the given col.
    public List<UnitInstance> FilterUnitsInSameCol(List<UnitInstance> units, int col)
    {
        List<UnitInstance> validUnits = new List<UnitInstance>();
        for (int i = 0; i < units.Count; i++)
        {
            UnitInstance unit = units[i];
            if (unit.Position.x == col)
            {
                validUnits.Add(unit);
            }
        }

        return validUnits;
    }

    // Filter out units that are not adjacent to target.
    public List<UnitInstance> FilterUnitsAdjacentToTarget(List<UnitInstance> units, UnitInstance target)
    {
        List<UnitInstance> validUnits = new List<UnitInstance>();
        for (int i = 0; i < units.Count; i++)
        {
            UnitInstance unit = units[i];
            // Manhattan distance must be exactly 1, so the target itself (distance 0) and diagonal
            // neighbours (distance 2) are left out; for example a target at (1,1) keeps units at
            // (1,0) and (2,1) but not (2,2).
            uint mannDistance = (uint)(Mathf.Abs(unit.Position.x - target.Position.x) + Mathf.Abs(unit.Position.y - target.Position.y));
            if (mannDistance == 1)
            {
                validUnits.Add(unit);
            }
        }

        return validUnits;
    }

    public List<UnitInstance> FilterDirectlyTargetableUnits(List<UnitInstance> units)
    {
        List<UnitInstance> validUnits = new List<UnitInstance>();
        for (int i = 0; i < units.Count; i++)
        {
            UnitInstance unit = units[i];
            validUnits.Add(unit);
        }

        return validUnits;
    }

    public List<UnitInstance> FilterIndirectlyTargetableUnits(List<UnitInstance> units)
    {
        List<UnitInstance> validUnits = new List<UnitInstance>();
        for (int i = 0; i < units.Count; i++)
        {
            UnitInstance unit = units[i];
            validUnits.Add(unit);
        }

        return validUnits;
    }

    public List<UnitInstance> FilterDirectlyOrIndirectlyTargetableUnits(List<UnitInstance> units)
    {
        List<UnitInstance> validUnits = new List<UnitInstance>();
        for (int i = 0; i < units.Count; i++)
        {
            UnitInstance unit = units[i];
            validUnits.Add(unit);
        }

        return validUnits;
    }

    // Filter out units that do not have more than 0 current health.
    public List<UnitInstance> FilterUnitsThatAreAlive(List<UnitInstance> units)
    {
        List<UnitInstance> result = new List<UnitInstance>();
        for (int i = 0; i < units.Count; i++)
        {
            UnitInstance unit = units[i];
            // A unit at exactly 0 health counts as dead and is dropped.
            if (unit.CurrentHealth > 0)
            {
                result.Add(unit);
            }
        }

        return result;
    }

    /// <summary>
    /// The condition runs once per unit, in list order, and each unit it accepts is kept in its
    /// original position.
    /// </summary>
    public List<UnitInstance> FilterUnitsWithCustomCondition(List<UnitInstance> units, UnitFilterCondition customCondition)
    {
        List<UnitInstance> result = new List<UnitInstance>();
        for (int i = 0; i < units.Count; i++)
        {
            if (customCondition(units[i]))
            {
                result.Add(units[i]);
            }
        }

        return result;
    }

    // Removed all units in unitsToRemove from mainList.
    public void RemoveUnitsFromList(List<UnitInstance> mainList, List<UnitInstance> unitsToRemove)
    {
        // Changes mainList in place.
        for (int i = 0; i < unitsToRemove.Count; i++)
        {
            // List.Remove drops only the first matching entry, so a unit listed twice in mainList
            // keeps one copy for each removal request.
            mainList.Remove(unitsToRemove[i]);
        }
    }

    // Return the units that exist in both lists.
    public List<UnitInstance> GetUnitsInBothLists(List<UnitInstance> listA, List<UnitInstance> listB)
    {
        List<UnitInstance> result = new List<UnitInstance>();
        for (int i = 0; i < listA.Count; i++)
        {
            // Order follows listA; a unit appearing twice in listA and once in listB is kept
            // twice.
            if (listB.Contains(listA[i]))
            {
                result.Add(listA[i]);
            }
        }

        return result;
    }

    // Merge the units in the two lists, removing any duplicates.
    public List<UnitInstance> MergeUnitsLists(List<UnitInstance> listA, List<UnitInstance> listB)
    {
        // Duplicates are dropped within each list as well as across them, and first appearances
        // keep their order, listA's units before listB's.
        List<UnitInstance> result = new List<UnitInstance>();
        for (int i = 0; i < listA.Count; i++)
        {
            if (result.Contains(listA[i]) == false)
            {
                result.Add(listA[i]);
            }
        }
        for (int i = 0; i < listB.Count; i++)
        {
            if (result.Contains(listB[i]) == false)
            {
                result.Add(listB[i]);
            }
        }

        return result;
    }

    // Other helper functions.

    public void SortUnitsByRow(List<UnitInstance> units, bool frontToBack)
    {
        // In-place insertion sort that moves each unit toward the front by swapping it with its
        // neighbours.
        for (int i = 1; i < units.Count; ++i)
        {
            UnitInstance checkingUnit = units[i];

            for (int j = i - 1; j >= 0; --j)
            {
                UnitInstance belowUnit = units[j];

                int rowDiff = checkingUnit.Position.y - belowUnit.Position.y;
                // With frontToBack false, a higher row moves forward, so rows [0,2,1] become
                // [2,1,0]; with true, the lowest row comes first. Equal rows also swap, so units
                // sharing a row end up in reverse of their input order.
                bool shouldSwap = rowDiff == 0 || (rowDiff > 0 && !frontToBack) || (rowDiff < 0 && frontToBack);
                if (shouldSwap)
                {
                    units[j] = checkingUnit;
                    units[j + 1] = belowUnit;
                }
                else
                {
                    break;
                }
            }
        }
    }

    public void SortUnitsByCol(List<UnitInstance> units, bool leftToRight)
    {
        for (int i = 1; i < units.Count; ++i)
        {
            UnitInstance checkingUnit = units[i];

            for (int j = i - 1; j >= 0; --j)
            {
                UnitInstance belowUnit = units[j];

                int colDiff = checkingUnit.Position.x - belowUnit.Position.x;
                // Same rule as SortUnitsByRow on Position.x: leftToRight true puts column 0 first,
                // and units in the same column come out in reversed order.
                bool shouldSwap = colDiff == 0 || (colDiff > 0 && !leftToRight) || (colDiff < 0 && leftToRight);
                if (shouldSwap)
                {
                    units[j] = checkingUnit;
                    units[j + 1] = belowUnit;
                }
                else
                {
                    break;
                }
            }
        }
    }

    public UnitInstance ChooseRandomUnit(List<UnitInstance> units)
    {
        // An empty list gives null without drawing a random number.
        if (units.Count > 0)
        {
            return units[RandomInt(units.Count)];
        }
        return null;
    }

    // LIST OF POSITIONS

    public List<Vector2i> GetPositionsForUnits(List<UnitInstance> units)
    {
        List<Vector2i> result = new List<Vector2i>();
        for (int i = 0; i < units.Count; i++)
        {
            result.Add(units[i].Position);
        }

        return result;
    }

    public List<Vector2i> GetPositionsThatAreEmpty(BattleBoard board)
    {
        List<Vector2i> emptyTiles = new List<Vector2i>();
        // Only the first three rows are scanned; a tile counts as empty when its stored unit id is
        // 0.
        for (uint row = 0; row < board.Height && row < 3; row++)
        {
            for (uint col = 0; col < board.Width; col++)
            {
                Vector2i tile = new Vector2i((int)col, (int)row);
                uint occupyingUnitId = board.GetUnitIdOnTile(tile);
                if (occupyingUnitId == 0)
                {
                    // Tile is not currently occupied.
                    emptyTiles.Add(tile);
                }
            }
        }

        return emptyTiles;
    }

    public int GetNumEmptyPositions(BattleBoard board)
    {
        int emptyPositions = 0;
        // Counts over every row up to board.Height, with no three-row limit, so on a board taller
        // than three rows this can be larger than GetPositionsThatAreEmpty(board).Count.
        for (uint row = 0; row < board.Height; row++)
        {
            for (uint col = 0; col < board.Width; col++)
            {
                Vector2i tile = new Vector2i((int)col, (int)row);
                uint occupyingUnitId = board.GetUnitIdOnTile(tile);
                if (occupyingUnitId == 0)
                {
                    // Tile is not currently occupied.
                    emptyPositions++;
                }
            }
        }

        return emptyPositions;
    }

    /// <summary>
    /// Mirror of GetPositionsThatAreEmpty: tiles whose id is not 0, again limited to the first
    /// three rows.
    /// </summary>
    public List<Vector2i> GetPositionsThatAreOccupied(BattleBoard board)
    {
        List<Vector2i> occupiedTiles = new List<Vector2i>();
        for (uint row = 0; row < board.Height && row < 3; row++)
        {
            for (uint col = 0; col < board.Width; col++)
            {
                Vector2i tile = new Vector2i((int)col, (int)row);
                uint occupyingUnitId = board.GetUnitIdOnTile(tile);
                if (occupyingUnitId != 0)
                {
                    // Tile is currently occupied.
                    occupiedTiles.Add(tile);
                }
            }
        }

        return occupiedTiles;
    }

    public List<Vector2i> GetAllPositionsOnBoard(BattleBoard board )
    {
        List<Vector2i> allTiles = new List<Vector2i>();

        // Row-major list of every tile in rows 0 to 2 of the board.
        for (uint row = 0; row < board.Height && row < 3; row++)
        {
            for (uint col = 0; col < board.Width; col++)
            {
                Vector2i tile = new Vector2i((int)col, (int)row);
                allTiles.Add(tile);
            }
        }

        return allTiles;
    }

    public List<Vector2i> GetAllPositionsOnBoardInRow(BattleBoard board, int row)
    {
        List<Vector2i> allTiles = new List<Vector2i>();

        // A row that is negative, beyond the board or 3 or above gives an empty list.
        if (row >= 0 && row < board.Height && row < 3)
        {
            for (uint col = 0; col < board.Width; col++)
            {
                Vector2i tile = new Vector2i((int)col, row);
                allTiles.Add(tile);
            }
        }

        return allTiles;
    }

    public List<Vector2i> GetAllPositionsOnBoardInCol(BattleBoard board, int col)
    {
        List<Vector2i> allTiles = new List<Vector2i>();

        // A column outside 0 to Width-1 gives an empty list; valid columns return at most three
        // tiles, rows 0 to 2.
        if (col >= 0 && col < board.Width )
        {
            for (uint row = 0; row < board.Height && row < 3; row++)
            {
                Vector2i tile = new Vector2i(col, (int)row);
                allTiles.Add(tile);
            }
        }

        return allTiles;
    }

    public List<Vector2i> GetAllPositionsOnBoardInCone(BattleBoard board, Vector2i startTile)
    {
        List<Vector2i> allTiles = new List<Vector2i>();

        // The cone widens by one column on each side per row: from (2,0) it covers x=2 in row 0,
        // x=1..3 in row 1 and x=0..4 in row 2, with off-board tiles dropped.
        int curMinX = startTile.x;
        int curMaxX = startTile.x;

        // Find all the tiles.
        for (int curRow = startTile.y; curRow < board.Height; curRow++)
        {
            for (int curCol = curMinX; curCol <= curMaxX; curCol++)
            {
                Vector2i newTile = new Vector2i(curCol, curRow);
                // Rows are walked up to board.Height without a three-row limit, so only the bounds
                // check trims the sides.
                if (board.IsWithinBounds(newTile))
                {
                    allTiles.Add(newTile);
                }
            }

            // Adjast to check more tiles next at the next highest row.
            curMinX--;
            curMaxX++;
        }
        return allTiles;
    }

    // Choose a random position from the list.
    public Vector2i ChooseRandomPosition(List<Vector2i> positions)
    {
        if (positions.Count > 0)
        {
            Vector2i pos = positions[RandomInt(positions.Count)];
            return pos;
        }

        // An empty list gives the NullVector2i sentinel, which callers must check before using it
        // as a tile.
        return BattleConstants.NullVector2i;
    }

    // Ask the board if the position is valid on the particular board.
    public bool IsPositionWithinBounds(BattleBoard board, Vector2i position)
    {
        return board.IsWithinBounds(position);
    }

    public Vector2i PickRandomAdjacentTile(BattleBoard board, Vector2i tile, bool allowFront, bool allowBack, bool allowLeft, bool allowRight)
    {
        // This starting value is overwritten before it is returned and is never itself the result.
        Vector2i newTile = new Vector2i(-1,-1);

        List<Vector2i> adjacentTileOptions = new List<Vector2i>();

        // Check Front Of Unit if allowed to check.
        Vector2i newTileOption = new Vector2i(tile.x , tile.y - 1);
        // Front is y-1 and back is y+1; candidates are gathered in front, back, left, right order,
        // and that order fixes which tile a given random draw selects.
        if (allowFront && board.IsWithinBounds(newTileOption))
        {
            adjacentTileOptions.Add(newTileOption);
        }

        // Check Back Of Unit if allowed to check.
        newTileOption = new Vector2i(tile.x , tile.y + 1);
        if (allowBack && board.IsWithinBounds(newTileOption))
        {
            adjacentTileOptions.Add(newTileOption);
        }

        // Check Left Of Unit if allowed to check.
        newTileOption = new Vector2i(tile.x - 1, tile.y);
        if (allowLeft && board.IsWithinBounds(newTileOption))
        {
            adjacentTileOptions.Add(newTileOption);
        }

        // Check Right Of Unit if allowed to check.
        newTileOption = new Vector2i(tile.x + 1, tile.y);
        if (allowRight && board.IsWithinBounds(newTileOption))
        {
            adjacentTileOptions.Add(newTileOption);
        }

        // Choose Randomly the Tile.
        if (adjacentTileOptions.Count > 0)
        {
            // The random draw only happens when at least one direction is allowed and on the
            // board; otherwise NullVector2i comes back and no draw is made.
            newTile = adjacentTileOptions[RandomInt(adjacentTileOptions.Count)];
            return newTile;
        }

        return BattleConstants.NullVector2i;
    }

    /// <summary>
    /// Returns the in-bounds orthogonal neighbours in front, back, left, right order, so a corner
    /// tile gets two and an interior tile four.
    /// </summary>
    public List<Vector2i> CalculateListOfSurroundingTiles(BattleBoard board, Vector2i mainTile)
    {
        List<Vector2i> adjacentTileOptions = new List<Vector2i>();

        // Check Front Of Unit.
        Vector2i newTile = new Vector2i(mainTile.x, mainTile.y - 1);
        if (board.IsWithinBounds(newTile))
        {
            adjacentTileOptions.Add(newTile);
        }

        // Check Back Of Unit.
        newTile = new Vector2i(mainTile.x, mainTile.y + 1);
        if (board.IsWithinBounds(newTile))
        {
            adjacentTileOptions.Add(newTile);
        }

        // Check Left Of Unit.
        newTile = new Vector2i(mainTile.x - 1, mainTile.y);
        if (board.IsWithinBounds(newTile))
        {
            adjacentTileOptions.Add(newTile);
        }

        // Check Right Of Unit.
        newTile = new Vector2i(mainTile.x + 1, mainTile.y);
        if (board.IsWithinBounds(newTile))
        {
            adjacentTileOptions.Add(newTile);
        }

        return adjacentTileOptions;
    }

    public Vector2i PickTileClosestToTarget(List<Vector2i> listOfTiles, Vector2i targetTile, bool excludeTargetTileFromList)
    {
        if( excludeTargetTileFromList)
        {
            // This removes the target from the caller's own list, not from a copy, and only its
            // first occurrence.
            listOfTiles.Remove(targetTile);
        }

        // Checked after the removal, so a list holding only the target tile also gives
        // NullVector2i.
        if (listOfTiles.Count == 0 || targetTile == BattleConstants.NullVector2i)
        {
            return BattleConstants.NullVector2i;
        }

        // Choose the tile that is closest to the target.
        List<Vector2i> bestTileOptions = new List<Vector2i>();
        // The first tile closer than 99 becomes the current best; later tiles either replace the
        // set when strictly closer or join it on a tie.
        uint distanceOfBestTileOptions = 99;
        foreach (Vector2i curTile in listOfTiles)
        {
            // For target (1,1) and tiles (1,0), (0,1), (2,2), distances are 1, 1 and 2, so one of
            // the first two is picked at random.
            uint curDistance = CalculateManhattanDistance(curTile, targetTile);
            if (curDistance < distanceOfBestTileOptions)
            {
                // Found a better distance! Clear out previous tiles and save this one.
                bestTileOptions.Clear();
                bestTileOptions.Add(curTile);

                distanceOfBestTileOptions = curDistance;
            }
            else if (curDistance == distanceOfBestTileOptions)
            {
                // Only another equal option.
                bestTileOptions.Add(curTile);
            }
        }

        // Pick one of best options.
        return bestTileOptions[RandomInt(bestTileOptions.Count)];
    }

    public uint CalculateManhattanDistance(Vector2i curTile, Vector2i targetTile)
    {
        int distX = Mathf.Abs(curTile.x - targetTile.x);
        int distY = Mathf.Abs(curTile.y - targetTile.y);
        // For (0,0) and (2,1): |0-2| + |0-1| = 3.
        return (uint)(distX + distY);
    }

    // ABILITIES
    public AbilityBase CreateAbility(string abilityId)
    {
        return m_battleSimulation.AbilityFactory.CreateBattleAbility(abilityId);
    }

    public T CreateAbility<T>(string abilityId) where T : AbilityBase
    {
        AbilityBase newAbility = m_battleSimulation.AbilityFactory.CreateBattleAbility(abilityId);
        // Gives null when the created ability is not a T.
        return newAbility as T;
    }

    public int DistanceToTargetInSameLane(UnitInstance myUnit, UnitInstance targetUnit)
    {
        // Adds the two units' row values plus one, so rows 0 and 2 give 3.
        return (myUnit.Position.y + targetUnit.Position.y + 1);
    }

    // POWER RELATED
    public uint CalculatePowerLevelBase( UnitInstance myUnit)
    {
        // Both power helpers read the unit's StatsCard and leave the calculation to
        // BattleConstants.
        return BattleConstants.CalculatePowerLevelBase(myUnit.StatsCard);
    }

    public uint CalculatePowerLevelFinal( UnitInstance myUnit)
    {
        return BattleConstants.CalculatePowerLevelFinal(myUnit.StatsCard);
    }

    public List<string> BreakdownStringIntoListOfStrings(string theString)
    {
        // "a, b,,c" gives ["a","b","c"]; spaces around each part are trimmed.
        string[] chunks = theString.Split(',');
        List<string> chunksList = new List<string>();
        foreach (string chunk in chunks)
        {
            string newChunk = chunk.Trim();
            // Blank parts, such as those from doubled or trailing commas or an empty input string,
            // are left out and logged as errors rather than thrown.
            if (!string.IsNullOrEmpty(newChunk))
            {
                chunksList.Add(newChunk);
            }
            else
            {
                Debug.LogError("String was null or empty '" + newChunk + "'");
            }
        }

        return chunksList;
    }

    public List<UnitMetaData> ConvertStringListToUnitMetaDataList(List<string> theStringList)
    {
        List<UnitMetaData> unitMetaDataList = new List<UnitMetaData>();
        foreach (string strId in theStringList)
        {
            // Ids with no entry in DataLibrary are logged and skipped, so the result can be
            // shorter than the input.
            UnitMetaData umd = DataLibrary.Instance.GetUnitMeta(strId);
            if (umd != null)
            {
                unitMetaDataList.Add(umd);
            }
            else
            {
                Debug.LogError("Could not find unit meta id '" + strId + "'");
            }
        }

        return unitMetaDataList;
    }

    // BreakdownStringIntoListOfUnitMetaData
    // Breaking down a comma delimited string into a list of unitMetaData something like that.
    // So I can breakdown a group string into a list of UnitMetaData classes.
    public List<UnitMetaData> BreakdownStringIntoListOfUnitMetaData(string theString)
    {
        // Splits and trims the string, then looks each id up; blank parts and unknown ids are
        // logged and left out.
        List<string> unitMetaStringList = new List<string>();
        unitMetaStringList = BreakdownStringIntoListOfStrings(theString);
        List<UnitMetaData> unitMetaDataList = new List<UnitMetaData>();
        unitMetaDataList = ConvertStringListToUnitMetaDataList(unitMetaStringList);
        return unitMetaDataList;
    }

    public UnitMetaData ChooseRandomUnitMetaData(List<UnitMetaData> umds)
    {
        // The list must not be empty: indexing an empty List throws, unlike ChooseRandomUnit,
        // which returns null.
        UnitMetaData umd = umds[RandomInt(umds.Count)];
        return umd;
    }

    public UnitStrengthTier ConvertStringToStrengthTier(string s)
    {
        // Lower-casing makes the match case-insensitive, so "Boss" and "BOSS" both map to Boss; a
        // null string throws here.
        s = s.ToLower();
        switch (s)
        {
            case "boss":
                return UnitStrengthTier.Boss;
            case "elite":
                return UnitStrengthTier.Elite;
            case "normal":
                return UnitStrengthTier.Normal;
            case "minion":
                return UnitStrengthTier.Minion;
        }

        // Any other text falls back to Normal without an error.
        return UnitStrengthTier.Normal;
    }

    public bool ExistsEnemyInSameLane( UnitInstance attackingUnit)
    {
        Vector2i pos = attackingUnit.Position;

        BattleBoard oppBoard = GetOpposingBoard(attackingUnit);

        // Checks the attacker's column on the opposing board over its full height, with no
        // three-row limit.
        for (int row = 0; row < oppBoard.Size.y; row++)
        {
            uint unitId = oppBoard.GetUnitIdOnTile(new Vector2i(pos.x, row));
            if (m_battleSimulation.GetUnit(unitId) != null)
            {
                return true;
            }
        }

        return false;
    }

    // Return the rear most unit if found on tile. Otherwise return null.
    public UnitInstance GetRearmostEnemyInSameLane(UnitInstance attackingUnit, bool directlyTargetable, bool indirectlyTargetable)
    {
        // Get all valid enemy units in this lane.
        List<UnitInstance> eligibleTargetingUnits = new List<UnitInstance>();
        // Gathers opposing units from rows 0 to 2 that share the attacker's column.
        eligibleTargetingUnits = FilterUnitsInSameCol(GetUnitsOnBoard(GetOpposingBoard(attackingUnit)), attackingUnit.Position.x);

        // Sort enemy units in an order which represents the order their row
        SortUnitsByRow(eligibleTargetingUnits, false);

        if (directlyTargetable && indirectlyTargetable)
        {
            eligibleTargetingUnits = FilterDirectlyOrIndirectlyTargetableUnits(eligibleTargetingUnits);
        }
        else if (directlyTargetable)
        {
            eligibleTargetingUnits = FilterDirectlyTargetableUnits(eligibleTargetingUnits);
        }
        else if (indirectlyTargetable)
        {
            eligibleTargetingUnits = FilterIndirectlyTargetableUnits(eligibleTargetingUnits);
        }

        if (eligibleTargetingUnits.Count != 0)
        {
            // After the descending sort, index 0 holds the unit with the highest row number in the
            // lane.
            return eligibleTargetingUnits[0];
        }
        else
        {
            return null;
        }
    }

    public bool DidAttackMissCompletely(TimingScore[] scores)
    {
        int totalMisses = 0;
        for (int curScore = 0; curScore < scores.Length; curScore++)
        {
            if (scores[curScore] == TimingScore.Miss)
            {
                totalMisses++;
            }
        }

        // True only when every score is Miss; an empty array gives false because totalMisses must
        // be above 0.
        return (totalMisses == scores.Length && totalMisses > 0);
    }
}
