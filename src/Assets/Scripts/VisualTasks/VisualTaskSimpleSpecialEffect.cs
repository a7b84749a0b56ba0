using System.Collections;

using UnityEngine;


/// <summary>
/// Visual Task for creating a simple special effect on a unit or at a process location.
/// Uses the effect name, and if needed the unitId or boardIndex and position.
/// All simple effect assets must be created as an asset bundle in EffectFactory
/// </summary>
public class VisualTaskSimpleSpecialEffect : VisualTaskAbilityBase
{
    // Inputs...
    private uint m_unitId;
    /// <summary>
    /// Only read on the tile path. The unit constructor leaves these at their defaults.
    /// </summary>
    private uint m_boardIndex;
    private Vector2i m_boardPosition;
    private string m_effectName;
    /// <summary>
    /// Used only when a card was found for m_unitId, since it is handed to the effect as its host.
    /// </summary>
    private bool m_attachUnitToVoodooDoll;
    private TaskCompleteDelegate m_onNearlyFinishedDelegate;

    /// <summary>
    /// Fires when a motion effect is near finished
    /// </summary>
    public event TaskCompleteDelegate OnNearlyComplete;

    /// <summary>
    /// Should we attach the unit to the Voodoo Doll? Default is false
    /// </summary>
    public bool AttachUnitToVoodooDoll
    {
        get { return m_attachUnitToVoodooDoll; }
        set { m_attachUnitToVoodooDoll = value; }
    }

    /// <summary>
    /// Constructor. With unitId versus other version with boardIndex and boardPosition
    /// </summary>
    public VisualTaskSimpleSpecialEffect(uint taskId,uint unitId, string effectName) : base(taskId)
    {
        m_unitId = unitId;
        m_effectName = effectName;
    }

    /// <summary>
    /// Constructor. With boardIndex and boardPosition versus other version with unitId
    /// </summary>
    public VisualTaskSimpleSpecialEffect(uint taskId, uint boardIndex, Vector2i boardPosition, string effectName)
        : base(taskId)
    {
        m_boardIndex = boardIndex;
        m_boardPosition = boardPosition;
        m_effectName = effectName;
    }

    /// <summary>
    /// Main task
    /// </summary>
    /// <returns></returns>
    protected override IEnumerator MainAbilityTask()
    {
        // What kind of location are we doing this at?
        UnitCard unitCard = m_simulationMaster.GameBoard.GetUnitCard(m_unitId);
        // A card found for m_unitId takes precedence. Otherwise the tile from the board
        // constructor gives the location, and the unit id stays at its default.
        Vector3 localPositionOnBoard;
        if (unitCard != null)
        {
            localPositionOnBoard = unitCard.transform.localPosition;
        }
        else
        {
            localPositionOnBoard = m_simulationMaster.GameBoard.GetLocalPositionForTile(m_boardIndex, m_boardPosition);
        }

        // Get the effect from the factory
        SpecialEffectBase effect = m_simulationMaster.EffectFactory.CreateNewEffect<SpecialEffectBase>(m_effectName);

        // The effect really should exist, but check just in case
        if (effect != null)
        {
            effect.transform.parent = m_simulationMaster.GameBoard.transform;
            // The -0.4 z layer keeps the effect drawn in front of the board at this location.
            effect.transform.localPosition = m_simulationMaster.GameBoard.MoveLocalPointToZLayer(localPositionOnBoard, -0.4f); // Add a tad of Z to get this outside, always
            if (m_attachUnitToVoodooDoll)
            {
                effect.SetupHostVoodooDoll(unitCard);
            }
            // Forwards the effect's near-finish signal to this task's listeners. The handler
            // checks the event when it fires, so late subscribers still hear it.
            effect.OnEffectNearlyFinished += delegate()
            {
                if (OnNearlyComplete != null)
                {
                    OnNearlyComplete(this);
                }
            };

            yield return TimingFunctions.WaitForEffect(effect, false);
        }
        else
        {
            Debug.LogError("Could not find special effect " + m_effectName);
        }
        // Reached on both branches, so a missing effect never leaves the task unfinished.
        MarkDone();
    }
}
