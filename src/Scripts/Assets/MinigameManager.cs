/*
 * Picks a minigame by style name and runs one at a time, acting as a relay between the active
 * minigame and an outside listener. LaunchMinigame refuses to start if a minigame is already
 * running, if none is given, or if either unit is missing from the battle simulation or the game
 * board. Otherwise it stores the caller's listener, registers itself as the minigame's listener
 * and starts it. Minigame callbacks are passed on to the stored listener, and on finish the active
 * minigame and listener are cleared. SimulationMaster must be assigned before LaunchMinigame,
 * since it is dereferenced without a null check.
 */
using UnityEngine;

public class MinigameManager : MonoBehaviour, MiniGameListener
{
    [SerializeField]
    private BaseMinigame m_defaultMinigame;
    public BaseMinigame DefaultMinigame { get { return m_defaultMinigame; } }

	[SerializeField]
    private BaseMinigame m_swordMinigame;
    public BaseMinigame SwordMinigame { get { return m_swordMinigame; } }

	[SerializeField]
    private BaseMinigame m_arrowMinigame;
    public BaseMinigame ArrowMinigame { get { return m_arrowMinigame; } }

    [SerializeField]
    private BaseMinigame m_spearMinigame;
    public BaseMinigame SpearMinigame { get { return m_spearMinigame; } }

    [SerializeField]
    private BaseMinigame m_clawMinigame;
    public BaseMinigame ClawMinigame { get { return m_clawMinigame; } }

	[SerializeField]
    private float m_minigameCursorStartScreenPctX = 0.15f;

    [SerializeField]
    private float m_minigameCursorEndScreenPctX = 0.85f;


    private SimulationMaster m_simulationMaster;
    public SimulationMaster SimulationMaster { get { return m_simulationMaster; } set { m_simulationMaster = value; } }

    private BaseMinigame m_currentMinigame;
    public BaseMinigame CurrentMinigame { get { return m_currentMinigame; } }

    private MiniGameListener m_listener;

    void Awake()
    {
        m_currentMinigame = null;
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so "Sword", an unknown name or null all log a warning
    /// and return the default. The default can itself be unassigned, which LaunchMinigame then
    /// rejects.
    /// </summary>
    public BaseMinigame FindMinigameStyle( string minigameStyle )
    {
		if ( minigameStyle == "sword" )
        {
            return m_swordMinigame;
        }
        else if ( minigameStyle == "arrow" )
        {
            return m_arrowMinigame;
        }
        else if ( minigameStyle == "spear" )
        {
            return m_spearMinigame;
        }
        else if ( minigameStyle == "claw" )
        {
            return m_clawMinigame;
        }

        Debug.LogWarning( "Could not find minigame for style '" + minigameStyle + "'" );

		return m_defaultMinigame;
    }

    public bool LaunchMinigame(BaseMinigame minigame, SkirmishParameters skirmishParams, MiniGameListener listener)
    {
        // Only one minigame may run, and the slot frees only when that minigame reports it has
        // finished.
        if (m_currentMinigame != null)
        {
            Debug.LogWarning("Cannot launch new minigame, there is already one active");
            return false;
        }

        if (minigame == null)
        {
            Debug.LogWarning("No minigame given");
            return false;
        }

        // Both units must exist in the simulation and on the board. All four lookups must succeed
        // before any state changes.
        UnitInstance attackerInstance = m_simulationMaster.BattleSimulation.GetUnit(skirmishParams.AttackerId);
        UnitInstance defenderInstance = m_simulationMaster.BattleSimulation.GetUnit(skirmishParams.DefenderId);
        UnitCard attackerCard = m_simulationMaster.GameBoard.GetUnitCard(skirmishParams.AttackerId);
        UnitCard defenderCard = m_simulationMaster.GameBoard.GetUnitCard(skirmishParams.DefenderId);

        if (attackerInstance != null && defenderInstance != null && attackerCard != null && defenderCard != null)
        {
            m_listener = listener;

            m_currentMinigame = minigame;
            m_currentMinigame.MinigameManager = this;
            // The manager, not the caller, receives the minigame's callbacks, so it can clear the
            // active slot when the minigame finishes.
            m_currentMinigame.Listener = this;

            m_currentMinigame.PositionToMatchGuidelines(m_minigameCursorStartScreenPctX, m_minigameCursorEndScreenPctX);
            m_currentMinigame.BeginMinigame(skirmishParams);

            return true;
        }
        else
        {
            Debug.LogWarning("Could not start minigame, some unit was missing");
            return false;
        }
    }

    public void OnMinigameStarted(BaseMinigame minigame)
    {
        if (m_listener != null)
        {
            m_listener.OnMinigameStarted(minigame);
        }
    }

    public void OnMinigameScored(BaseMinigame minigame, TimingScore score)
    {
        if (m_listener != null)
        {
            m_listener.OnMinigameScored(minigame, score);
        }
    }

    public void OnMinigameFinished(BaseMinigame minigame)
    {
        // The active slot is cleared only when the active minigame finishes. A finish from any
        // other minigame still reaches the listener.
        if (m_currentMinigame == minigame)
        {
            m_currentMinigame = null;
        }

        if (m_listener != null)
        {
            // The listener is cleared before it is called. This lets it launch another minigame
            // from inside this callback without having its new listener wiped afterwards.
            MiniGameListener listener = m_listener;
            m_listener = null;
            listener.OnMinigameFinished(minigame);
        }
    }
}
