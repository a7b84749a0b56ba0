/*
 * Moves the battle to a new enemy board, then hands unit spawning to a VisualTaskSpawnBoardUnits
 * and finishes only when that task completes. Start updates the music and the wave display. It
 * then spawns at once for board 1 or below, or first waits for the board swap animation.
 */
using UnityEngine;

public class VisualTaskSwitchBoard : AbstractVisualTask
{
    private uint m_newBoardIndex;
    private VisualTaskSpawnBoardUnits m_spawnUnitsTask;

    public VisualTaskSwitchBoard(uint newBoardIndex)
    {
        m_newBoardIndex = newBoardIndex;
    }

    public override void Start()
    {
        GameBoardVisual gameBoard = SimulationMaster.GameBoard;

        gameBoard.SwitchEnemyBoard(m_newBoardIndex);
        m_simulationMaster.SetCommandQueueingEnabled(false);

        DungeonChapter dungeonChapter = m_simulationMaster.DungeonChapter;
        // Board index n maps to Battles[n - 1], so board 1 is the chapter's first battle. With no
        // chapter, or an index past the list, no boss music is chosen.
        DungeonBattle thisDungeonBattle = dungeonChapter != null && m_newBoardIndex < dungeonChapter.Battles.Count + 1 ? dungeonChapter.Battles[(int) m_newBoardIndex - 1] : null;

        if (m_simulationMaster.BattleAssets.BgMusicBoss != null &&
            thisDungeonBattle != null && 
            thisDungeonBattle.IsBossWave)
        {
            GameMaster.Instance.DefaultMusicPlayer.TransitionToClip(m_simulationMaster.BattleAssets.BgMusicBoss, 1f);
        }

        BattleSimulation sim = m_simulationMaster.BattleSimulation;
        m_simulationMaster.BattleUI.SetWave((int)sim.ActiveBoardIndex - 1, (int)sim.NumBoards - 1);

        if (m_newBoardIndex > 1)
        {
            // The last room is used when the new board is the final one, NumBoards - 1.
            if (m_newBoardIndex == sim.NumBoards - 1)
            {
                m_simulationMaster.EnvironmentController.SwitchToLastRoom();
            }

            gameBoard.OnBoardSwapFinished += OnBoardSwapDone;
            gameBoard.PlayBoardSwapAnimation();
        }
        else
        {
            BeginSpawnUnits();
        }
    }

    public override bool CanWorkAlongsideTask(AbstractVisualTask otherVisualTask)
    {
        // Returns true for the spawn task this task queued, so the two may run together while this
        // one waits for it.
        if (otherVisualTask == m_spawnUnitsTask)
        {
            return true;
        }

        return base.CanWorkAlongsideTask(otherVisualTask);
    }

    private void OnBoardSwapDone()
    {
        SimulationMaster.GameBoard.OnBoardSwapFinished -= OnBoardSwapDone;
        BeginSpawnUnits();
    }

    private void BeginSpawnUnits()
    {
        // Queueing is turned back on before the spawn task is enqueued; that task's own Start
        // turns it off again.
        m_simulationMaster.SetCommandQueueingEnabled(true);
        m_spawnUnitsTask = new VisualTaskSpawnBoardUnits(m_newBoardIndex);
        m_spawnUnitsTask.OnComplete += OnSpawnTaskDone;
        m_simulationMaster.EnqueueVisualTask(m_spawnUnitsTask);
    }

    private void OnSpawnTaskDone(AbstractVisualTask task)
    {
        task.OnComplete -= OnSpawnTaskDone;

        m_simulationMaster.TutorialManager.OnTutorialEvent("eventEnemySpawned");

        MarkDone();
    }
}
