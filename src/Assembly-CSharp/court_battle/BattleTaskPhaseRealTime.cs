/*
 * Drives the real-time phase as a loop that checks in a fixed order each step. A player with no
 * units loses. An enemy board that is empty, or whose boss died, gives way to the next board or to
 * victory. Then one pending ability cast is completed, or else the AI may act; otherwise the step
 * reports NoProgress. Moves and attacks come from outside: DoUnitMoveAlongPath moves a unit at
 * once and charges action points, DoUnitAttack pushes an attack task, and OnBossDeath sets a flag
 * the loop reads.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The real-time phase of a battle: runs while both sides have units on the active boards, completes
/// ability casts, lets the AI act, moves on to the next enemy board and ends the battle.
/// </summary>
public class BattleTaskPhaseRealTime : AbstractBattleTask
{
    /// <summary>
    /// Set by OnBossDeath and cleared when the loop moves past the enemy board, so a boss's death
    /// ends that board even while other enemies remain.
    /// </summary>
    private bool m_bossDied;

    public BattleTaskPhaseRealTime()
    {
        m_bossDied = false;
    }

    public void DoUnitMoveAlongPath(uint unitId, List<Vector2i> path)
    {
        UnitInstance unit = m_battleSimulation.GetUnit(unitId);
        if (unit == null || path == null || path.Count < 2)
        {
            return;
        }

        BattleBoard board = unit.Board;
        bool valid;
        // The cost is for the whole path and is charged in full once any step succeeds, even if a
        // later step is refused.
        Fx moveCost = Fx.FromFloat(SlickMove.CalculateMoveCost(board, path, unit.StatsCard.IsFlying, out valid));

        // path[0] is the unit's own tile, so stepping starts at 1. A flying unit whose destination
        // is empty goes straight to the last tile in one move.
        int firstStep = 1;
        if (unit.StatsCard.IsFlying && board.GetUnitIdOnTile(path[path.Count - 1]) == 0)
        {
            firstStep = path.Count - 1;
        }

        List<UnitMoveEvent> moveEvents = new List<UnitMoveEvent>();
        for (int i = firstStep; i < path.Count; i++)
        {
            Vector2i startTile = unit.Position;
            // The occupant is read before the move and recorded as the swapped unit; 0 means the
            // tile held no unit.
            uint swappedUnitId = board.GetUnitIdOnTile(path[i]);
            if (!board.MoveUnitTo(unit, path[i]))
            {
                // A refused step ends the move, and the steps already made stand.
                break;
            }

            UnitMoveEvent moveEvent = new UnitMoveEvent();
            moveEvent.StartTile = startTile;
            moveEvent.EndTile = path[i];
            moveEvent.MainUnitId = unitId;
            moveEvent.SwappedUnitId = swappedUnitId;
            moveEvents.Add(moveEvent);
        }

        if (moveEvents.Count > 0)
        {
            // Points never drop below zero: 3 points and a move costing 5 leave 0.
            unit.Owner.ActionPoints = MathUtil.Max(Fx.Zero, unit.Owner.ActionPoints - moveCost);
            m_battleSimulation.FireUnitMovedAlongPath(unitId, moveEvents);
        }
    }

    public void DoUnitAttack(uint attackerId, uint defenderId)
    {
        m_battleSimulation.PushTask(new BattleTaskAttackUnit(attackerId, defenderId));
    }

    public void OnBossDeath()
    {
        m_bossDied = true;
    }

    public override SyncHash GetSyncHash()
    {
        SyncHash hash = base.GetSyncHash();
        hash += m_bossDied;
        return hash;
    }

    public override IEnumerator<BattleTaskProgress> RunTask()
    {
        // The player board's opponent is the active board, and the enemy board is given 0 as its
        // opponent.
        NotifyArrival(m_battleSimulation.PlayerBoard, m_battleSimulation.ActiveBoardIndex);
        NotifyArrival(m_battleSimulation.EnemyBoard, 0);
        yield return BattleTaskProgress.Progress;

        while (true)
        {
            BattleBoard playerBoard = m_battleSimulation.PlayerBoard;
            BattleBoard enemyBoard = m_battleSimulation.EnemyBoard;

            if (playerBoard.UnitCount == 0)
            {
                m_battleSimulation.PushTask(new BattleTaskGameEnd(false));
                yield break;
            }

            // With no enemy board, this check, the enemy cast and the AI turn are all skipped.
            if (enemyBoard != null && (enemyBoard.UnitCount == 0 || m_bossDied))
            {
                m_bossDied = false;
                // Example: with 3 boards, clearing board 1 activates board 2, and clearing board 2
                // gives 3, which ends the battle in victory.
                uint nextBoardIndex = enemyBoard.BoardIndex + 1;
                if (nextBoardIndex >= m_battleSimulation.NumBoards)
                {
                    m_battleSimulation.PushTask(new BattleTaskGameEnd(true));
                    yield break;
                }

                m_battleSimulation.SetActiveBoard(nextBoardIndex);
                NotifyArrival(m_battleSimulation.EnemyBoard, 0);
                playerBoard.NotifyUnitsOfNewOpposingBoard(nextBoardIndex);
                yield return BattleTaskProgress.Progress;
                continue;
            }

            // Player casts are tried before enemy casts, and at most one cast completes per step.
            if (CompleteAbilityCast(playerBoard) || CompleteAbilityCast(enemyBoard))
            {
                yield return BattleTaskProgress.Progress;
                continue;
            }

            // The AI gets a turn only when no cast is pending, and a true from CheckAI counts as
            // progress.
            if (m_battleSimulation.AllowAITasks && enemyBoard != null && !enemyBoard.Player.IsRealPlayer && enemyBoard.Player.CheckAI(enemyBoard.BoardIndex))
            {
                yield return BattleTaskProgress.Progress;
                continue;
            }

            yield return BattleTaskProgress.NoProgress;
        }
    }

    private void NotifyArrival(BattleBoard board, uint opposingBoardIndex)
    {
        if (board != null)
        {
            board.NotifyUnitsOfArrival();
            board.NotifyUnitsOfNewOpposingBoard(opposingBoardIndex);
        }
    }

    private bool CompleteAbilityCast(BattleBoard board)
    {
        if (board == null)
        {
            return false;
        }

        // Units are scanned in board order, so the first ready caster in the list is the one
        // completed.
        List<uint> units = board.Units;
        for (int i = 0; i < units.Count; i++)
        {
            UnitInstance unit = m_battleSimulation.GetUnit(units[i]);
            if (unit != null && unit.CastReady)
            {
                unit.CompleteAbilityCast();
                return true;
            }
        }
        return false;
    }
}
