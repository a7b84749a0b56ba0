using UnityEngine;

/// <summary>
/// Visual task to update the health of a unit
/// </summary>
public class VisualTaskUpdateUnitHealth : AbstractVisualTask
{
    private uint m_unitId;
    private uint m_currentHealth;
    private uint m_currentArmor;
    private uint m_currentBarrier;

    /// <summary>
    /// Constructor
    /// </summary>
    public VisualTaskUpdateUnitHealth(uint unitId, uint health, uint armor, uint barrier)
    {
        m_unitId = unitId;
        m_currentHealth = health;
        m_currentArmor = armor;
        m_currentBarrier = barrier;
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
        // Health, armor and barrier are applied in one call, so the card shows values from the
        // same moment. Missing cards are skipped, and the task still completes.
        if (unitCard != null)
        {
            unitCard.UpdateHealth(m_currentHealth, m_currentArmor, m_currentBarrier);
        }

        MarkDone();
    }
}
