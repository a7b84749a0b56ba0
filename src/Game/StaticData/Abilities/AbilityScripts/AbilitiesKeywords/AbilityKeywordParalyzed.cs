/// <summary>
/// Overwrite-stacking keyword that interrupts the host's ability cast if one is under way when it
/// is added, and on every stats update blocks moving, using abilities and attacking.
/// </summary>
public class AbilityKeywordParalyzed : AbilityBase
{
    public AbilityKeywordParalyzed()
    {
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
        m_stackingRule = AbilityStackingRule.Overwrite;
    }

    public override void OnAdd()
    {
        if (m_unitInstance.IsCastingAbility)
        {
            m_unitInstance.InterruptAbilityCast();
        }
    }

    public override void UpdateStats(UnitStatsCard statsCard)
    {
        base.UpdateStats(statsCard);

        statsCard.CanMoveModifier = false;
        statsCard.CanAbilityModifier = false;
        statsCard.CanAttackModifier = false;
    }
}
