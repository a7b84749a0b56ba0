/// <summary>
/// Raises its host's attack multiplier by the BonusPct variable per stack, so 3 stacks at 0.25 add
/// 0.75. Under the custom stacking rule, another Empowered ability merges into this one by adding
/// its stack count, and intensity is the stack count. The ability removes itself after the host's
/// next attack finishes, so the bonus lasts for one attack. Its stats update doesn't call the base
/// version.
/// </summary>
public class AbilityKeywordEmpowered : AbilityBase
{
    protected Fx m_bonusDamagePct;
    protected uint m_stacks;

    public uint Stacks { get { return m_stacks; } set { m_stacks = value; } }

    public AbilityKeywordEmpowered()
    {
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);

        m_stackingRule = AbilityStackingRule.Custom;

        m_bonusDamagePct = m_metaData.GetFloatVariable("BonusPct");
        m_stacks = 1;
    }

    public override void AutoInitIntensity(UnitInstance caster, UnitInstance target, int stacks)
    {
        m_stacks = (uint)stacks;
    }

    public override void SetIntensity(Fx intensity)
    {
        m_stacks = (uint)intensity;
    }

    public override Fx GetIntensity()
    {
        return (Fx)m_stacks;
    }

    public override void OnAbilityStack(AbilityBase abilityToStack)
    {
        AbilityKeywordEmpowered eAb = abilityToStack as AbilityKeywordEmpowered;

        if (eAb != null)
        {
            m_stacks += eAb.Stacks;
        }
    }

    public override SyncHash GetSyncHash()
    {
        return base.GetSyncHash() + m_stacks;
    }

    public override void UpdateStats(UnitStatsCard statsCard)
    {
        statsCard.AttackMultiplier += m_bonusDamagePct * (Fx)m_stacks;
    }

    public override void OnAttackFinish(UnitInstance defender, uint finalDamageDealt, SkirmishParameters skirmishParameters, TimingScore[] scores)
    {
        base.OnAttackFinish(defender, finalDamageDealt, skirmishParameters, scores);

        m_unitInstance.RemoveAbility(this);
    }
}
