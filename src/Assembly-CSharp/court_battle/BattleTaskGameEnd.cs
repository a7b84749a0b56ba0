/*
 * Fires the battle's finished event, then waits with NoProgress until DoRevive is called, which
 * only a defeat accepts. On revive it respawns each recorded player unit at its last tile, or else
 * at the first tile in row order that accepts it. It then restarts the real-time phase.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The end of a battle. Stays on the stack; after a defeat a revive brings the player's units back and
/// starts the real-time phase again.
/// </summary>
public class BattleTaskGameEnd : AbstractBattleTask
{
    private bool m_playerVictory;
    private bool m_reviveRequested;

    public BattleTaskGameEnd(bool playerVictory)
    {
        m_playerVictory = playerVictory;
        m_reviveRequested = false;
    }

    public void DoRevive()
    {
        if (!m_playerVictory)
        {
            m_reviveRequested = true;
        }
    }

    public override SyncHash GetSyncHash()
    {
        SyncHash hash = base.GetSyncHash();
        hash += m_playerVictory;
        hash += m_reviveRequested;
        return hash;
    }

    public override IEnumerator<BattleTaskProgress> RunTask()
    {
        m_battleSimulation.FireFinished(m_playerVictory);
        yield return BattleTaskProgress.Progress;

        while (!m_reviveRequested)
        {
            yield return BattleTaskProgress.NoProgress;
        }

        BattleBoard playerBoard = m_battleSimulation.PlayerBoard;
        List<PlayerUnitHorcrux> horcruxes = new List<PlayerUnitHorcrux>(playerBoard.UnitHorcruxes);
        // The loop works from a copy, which lets the board's list be cleared before any unit is
        // spawned.
        playerBoard.UnitHorcruxes.Clear();
        for (int i = 0; i < horcruxes.Count; i++)
        {
            PlayerUnitHorcrux horcrux = horcruxes[i];
            Vector2i position = new Vector2i(horcrux.LastTilePosition.x, horcrux.LastTilePosition.y);
            // The last tile is tried first, then tiles 0, 1, 2 and so on, row by row; with width
            // 4, tile 5 is (1,1). The unit is given up after every tile fails.
            for (int tile = 0; !m_battleSimulation.SpawnUnit(horcrux.UnitMetaData, horcrux.StatsCard, playerBoard.BoardIndex, position) && tile < playerBoard.Width * playerBoard.Height; tile++)
            {
                position = new Vector2i(tile % (int)playerBoard.Width, tile / (int)playerBoard.Width);
            }
        }

        m_battleSimulation.RestartRealTime(true);
    }
}
