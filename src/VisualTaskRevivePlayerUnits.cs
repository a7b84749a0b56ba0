/*
 * Plays the revive sequence for one board. It respawns that board's unit cards, then queues a
 * resurrection effect per unit, one at a time, each of which instantly spawns its card when nearly
 * complete. The sequence is an IEnumerator of delays that Update drives, waiting out each yielded
 * number of seconds before advancing. The task marks done on the Update after the enumerator ends.
 * Resurrection effect tasks, including subclasses, may run alongside it so the queued effects play
 * while it continues.
 */
using System.Collections.Generic;
using UnityEngine;

public class VisualTaskRevivePlayerUnits : AbstractVisualTask {

    private const float IntroDefaultSpawnOffsetTime = 0.3f;

    private IEnumerator<float> m_sequenceEnumerator = null;
    private float m_timeDelay = 0;

    private uint m_boardIndex = 0;
    
    public VisualTaskRevivePlayerUnits( uint boardIndex ) {
        m_boardIndex = boardIndex;
    }

    public override void Start() {
        m_sequenceEnumerator = DoSequenceMain();
    }

    public override bool CanWorkAlongsideTask(AbstractVisualTask otherVisualTask) {
        return ( typeof(VisualTaskSimpleSpecialEffect).IsAssignableFrom( otherVisualTask.GetType() ) );
    }

    public override void Update() {
        if( m_sequenceEnumerator != null ) {

            // Each yielded value is a wait in seconds, counted down by frame time before the
            // sequence advances again.
            if( m_timeDelay > 0 ) {
                m_timeDelay -= Time.deltaTime;
            }

            if( m_timeDelay <= 0.0f ) {
                if( m_sequenceEnumerator.MoveNext() ) {
                    float nextDelayTime = m_sequenceEnumerator.Current;
                    m_timeDelay = nextDelayTime;
                }
                else {
                    // Done is marked on the following Update rather than in this frame.
                    m_sequenceEnumerator = null;
                }
            }
        }
        else {
            MarkDone();
        }
    }

    private IEnumerator<float> DoSequenceMain() {
        GameBoardVisual gameBoard = m_simulationMaster.GameBoard;

        BattleBoard attackerBoard = m_simulationMaster.BattleSimulation.GetBoard( m_boardIndex );

        gameBoard.SpawnCardsForBoard( m_boardIndex );

        List<UnitInstance> attackerUnits = m_simulationMaster.BattleSimulation.ScriptHelpers.GetUnitsOnBoard( attackerBoard );
        for( int i = 0; i < attackerUnits.Count; i++ ) {
            UnitCard card = gameBoard.GetUnitCard( attackerUnits[i].Id );
            // Every card enters pre-spawn before any effect is queued.
            card.StartPreSpawn();
        }

        // The total runtime is a 0.3 second lead-in, 0.3 seconds per unit, and a final 0.3
        // seconds; for example, three units take 0.3 + 0.9 + 0.3 = 1.5 seconds.
        yield return IntroDefaultSpawnOffsetTime;
        if( attackerUnits.Count > 0 ) {
            IEnumerator<float> normals = DoCardNormalSpawns( attackerUnits );
            while( normals.MoveNext() ) {
                yield return normals.Current;
            }
        }

        yield return IntroDefaultSpawnOffsetTime;

        yield break;
    }

    private IEnumerator<float> DoCardNormalSpawns( List<UnitInstance> units ) {
        GameBoardVisual gameBoard = m_simulationMaster.GameBoard;

        for( int i = 0; i < units.Count; i++ ) {
            UnitCard card = gameBoard.GetUnitCard( units[i].Id );

            VisualTaskSimpleSpecialEffect specialEffect = new VisualTaskSimpleSpecialEffect( 0, units[i].Id, "ResurrectEffect" );
            specialEffect.AttachUnitToVoodooDoll = true;
            // The card is revealed from the effect's near-complete callback rather than when the
            // effect is queued.
            specialEffect.OnNearlyComplete += CreateInstantSpawnDelegate( card );
            m_simulationMaster.EnqueueVisualTask( specialEffect );

            yield return IntroDefaultSpawnOffsetTime;
        }
    }

    /// <summary>
    /// Returns a separate delegate per call, so each effect spawns the card passed in here rather
    /// than a shared loop variable.
    /// </summary>
    private AbstractVisualTask.TaskCompleteDelegate CreateInstantSpawnDelegate( UnitCard card ) {
        // C# closure magic
        return delegate(AbstractVisualTask task) {
            card.DoInstantSpawn();
        };
    }
}
