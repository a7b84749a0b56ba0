using UnityEngine;

/// <summary>
/// Visual Task that updates a unit's element status
/// </summary>
public class VisualTaskUpdateUnitElement : AbstractVisualTask
{
    private uint m_unitId;
    private DamageType m_element;

    /// <summary>
    /// Constructor
    /// </summary>
    public VisualTaskUpdateUnitElement(uint unitId, DamageType element)
    {
        m_unitId = unitId;
        m_element = element;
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
        // A unit without a card is skipped. MarkDone still runs, so this task never blocks the
        // queue.
        if (unitCard != null)
        {
            unitCard.UpdateElement(m_element);
        }

        MarkDone();
    }
}
