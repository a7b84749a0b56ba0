/*
 * Plays the battle intro as a sequence run from Update, then replaces itself with
 * SimulationStateBattle. DoSequenceMain yields delays in seconds, and Update waits each one out
 * before moving on. Unless the tutorial skips the intro, it starts the burst effect, waits
 * briefly, spawns the player's units and waits for that to finish. It then tells the tutorial the
 * player has spawned and holds for as long as the tutorial asks. The breather pause toggled during
 * the intro is passed on to the battle state.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Starts the sim.
/// </summary>
public class SimulationStateIntro : SimulationStateBase
{
    /// <summary>
    /// Seconds between the start of the burst effect and the spawn of the player cards.
    /// </summary>
    private const float PlayerCardBurstIntroDelay = 0.1f;

    private IntroFadeBurstEffect m_introEffect;
    private IEnumerator<float> m_sequenceEnumerator;
    private float m_timeDelay;
    private bool m_inputBreatherPause;

    public SimulationStateIntro(IntroFadeBurstEffect introEffect)
    {
        m_introEffect = introEffect;
    }

    public override void OnAdded()
    {
        m_sequenceEnumerator = DoSequenceMain();
    }

    /// <summary>
    /// A yield of 0 moves the sequence on the next frame. Once the sequence ends, the enumerator is
    /// set to null and Update does nothing more.
    /// </summary>
    public override void Update()
    {
        if (m_sequenceEnumerator != null)
        {
            if (m_timeDelay > 0f)
            {
                m_timeDelay -= Time.deltaTime;
            }

            if (m_timeDelay <= 0f)
            {
                bool movedNext = m_sequenceEnumerator.MoveNext();
                if (movedNext)
                {
                    float delay = m_sequenceEnumerator.Current;
                    m_timeDelay = delay;
                }
                else
                {
                    m_sequenceEnumerator = null;
                }
            }
        }
    }

    public override void ToggleBreatherPause()
    {
        m_inputBreatherPause = m_inputBreatherPause == false;
    }

    public override bool IsBreatherPaused()
    {
        return m_inputBreatherPause;
    }

    public override void TogglePause()
    {
        // Flips the pause on the UI directly. The battle state reads this in OnAdded.
        m_simulationMaster.BattleUI.SetPaused(m_simulationMaster.BattleUI.Paused == false);
    }

    private IEnumerator<float> DoSequenceMain()
    {
        if (m_simulationMaster.TutorialManager.SkipIntro == false)
        {
            // Start the pre-spawn effect.
            m_introEffect.StartEffect();

            // Wait a bit before spawning the player cards.
            yield return PlayerCardBurstIntroDelay;

            // Spawn the player's units.
            VisualTaskSpawnBoardUnits playerSpawnTask = new VisualTaskSpawnBoardUnits(0);
            m_simulationMaster.EnqueueVisualTask(playerSpawnTask);
            while (!playerSpawnTask.Done)
            {
                yield return 0f;
            }
        }
        m_simulationMaster.TutorialManager.OnTutorialEvent("eventPlayerSpawned");
        while (m_simulationMaster.TutorialManager.HoldBeforeBattleStart)
        {
            yield return 0f;
        }
        StartBattleState();

        yield break;
    }

    /// <summary>
    /// With at most one board there are no enemy boards, so play goes straight to the victory
    /// rewards state. Otherwise this state is popped, and the battle state is pushed with the
    /// breather pause carried over.
    /// </summary>
    private void StartBattleState()
    {
        if (m_battleSim.NumBoards <= 1)
        {
            Debug.LogError("Cannot start, no enemy boards");
            SimulationMaster.GameBoard.SetInputEnabled(false);

            BattleRewardsParameters rewardsParams = new BattleRewardsParameters();
            rewardsParams.Victory = true;
            rewardsParams.TutorialId = m_simulationMaster.TutorialId;
            rewardsParams.Duration = m_simulationMaster.ElapsedTime;
            StateBehavior.RunState("battleRewardsVictory", rewardsParams);
            return;
        }

        m_simulationMaster.PopState(this);
        SimulationStateBattle newState = new SimulationStateBattle();
        newState.SetBreatherPaused(m_inputBreatherPause);
        m_simulationMaster.PushState(newState);
    }
}
