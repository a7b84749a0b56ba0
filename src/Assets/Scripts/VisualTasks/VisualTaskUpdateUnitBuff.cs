using UnityEngine;

/// <summary>
/// Visual Task that updates a unit's buff status
/// </summary>
public class VisualTaskUpdateUnitBuff : AbstractVisualTask
{
    private uint m_unitId;
    private bool m_hasBuff;

    /// <summary>
    /// Constructor
    /// </summary>
    public VisualTaskUpdateUnitBuff(uint unitId, bool hasBuff)
    {
        m_unitId = unitId;
        m_hasBuff = hasBuff;
    }

    /// <summary>
    /// Implementation for if this task can work alongside a specific other visual task. True for this class.
    /// </summary>
    public override bool CanWorkAlongsideTask(AbstractVisualTask otherVisualTask)
    {
        // Only updates a card's display, so it runs alongside any task.
        return true;
    }

    /// <summary>
    /// Start (because we are overriding that method)
    /// </summary>
    public override void Start()
    {
        UnitCard unitCard = SimulationMaster.GameBoard.GetUnitCard(m_unitId);
      
        // A unit without a card is skipped. The task still completes, so the queue never waits on
        // it.
        if (unitCard != null)
        {
            unitCard.UpdateBuff(m_hasBuff);
        }
        
        MarkDone();
    }
}
