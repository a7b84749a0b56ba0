/*
 * Removes dead units from play in passes. Each pass handles every queued id: it runs death hooks
 * and notifies all units, clears the unit's tile and board entry, records the last tile for a
 * horcrux, and recycles the unit. Each pass then fires one death event for its batch and a notice
 * for each boss. Ids appended to UnitIds while the task runs, during a pass or after a step, are
 * handled before it ends.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Takes dead units off their boards. Units that die while this task is on the stack are added to UnitIds.
/// </summary>
public class BattleTaskDestroyUnit : AbstractBattleTask
{
    private List<uint> m_unitIds;
    /// <summary>
    /// Index of the next id to handle. It persists across steps, so no id is handled twice and new
    /// ids are picked up from here.
    /// </summary>
    private int m_numHandled;

    public BattleTaskDestroyUnit(uint unitId)
    {
        m_unitIds = new List<uint>();
        m_unitIds.Add(unitId);
        m_numHandled = 0;
    }

    public List<uint> UnitIds
    {
        get { return m_unitIds; }
    }

    public override SyncHash GetSyncHash()
    {
        SyncHash hash = base.GetSyncHash();
        hash += m_numHandled;
        hash += m_unitIds.Count;
        for (int i = 0; i < m_unitIds.Count; i++)
        {
            hash += m_unitIds[i];
        }
        return hash;
    }

    public override IEnumerator<BattleTaskProgress> RunTask()
    {
        while (m_numHandled < m_unitIds.Count)
        {
            List<uint> deadUnitIds = new List<uint>();
            List<uint> bossUnitIds = new List<uint>();

            for (; m_numHandled < m_unitIds.Count; m_numHandled++)
            {
                UnitInstance unit = m_battleSimulation.GetUnit(m_unitIds[m_numHandled]);
                // An id with no unit behind it is skipped but still counted as handled.
                if (unit == null)
                {
                    continue;
                }

                unit.OnDeath();
                m_battleSimulation.NotifyAllUnitsOfEvent((UnitInstance unitInstance) =>
                {
                    unitInstance.OnUnitDying(unit);
                });

                BattleBoard board = unit.Board;
                BoardTile tile = board.GetTile(unit.Position);
                // The tile is cleared only if it still names this unit, so a different unit
                // standing there keeps it.
                if (tile != null && tile.UnitId == unit.Id)
                {
                    tile.UnitId = 0;
                }
                board.RemoveUnit(unit.Id);

                // The last tile is saved before recycling so the revive in the game-end task can
                // spawn the unit where it fell.
                PlayerUnitHorcrux horcrux = board.GetUnitHorcrux(unit.Id);
                if (horcrux != null)
                {
                    horcrux.LastTilePosition = unit.TilePosition;
                }

                m_battleSimulation.RecycleUnit(unit.Id);
                deadUnitIds.Add(unit.Id);

                if (unit.StatsCard.StrengthTier == UnitStrengthTier.Boss)
                {
                    bossUnitIds.Add(unit.Id);
                }
            }

            // One event per pass, with every id from that pass; a pass that found no units fires
            // none.
            if (deadUnitIds.Count > 0)
            {
                m_battleSimulation.FireUnitsDied(deadUnitIds, 0);
            }

            for (int i = 0; i < bossUnitIds.Count; i++)
            {
                m_battleSimulation.NotifyBossDeath(bossUnitIds[i]);
            }

            yield return BattleTaskProgress.Progress;
        }
    }
}
