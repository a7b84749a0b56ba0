/// <summary>
/// Holds a haste meter that absorbs ATB meter increments, and adds the meter and the BonusPct speed
/// bonus to the stats card. Each increment is taken from the meter first and the rest is returned:
/// with 0.3 left and an increment of 0.5, the meter empties, 0.2 is returned and the ability
/// removes itself. Under the custom stacking rule, another Haste ability adds its meter to this
/// one. Intensity is the meter measured in units of the HasteMeter variable.
/// </summary>
public class AbilityKeywordHaste : AbilityBase
{
    protected Fx m_bonusSpeedPct;
    protected Fx m_hasteMeter;

    public Fx HasteMeter { get { return m_hasteMeter; } set { m_hasteMeter = value; } }

    public AbilityKeywordHaste()
    {
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);

        m_stackingRule = AbilityStackingRule.Custom;

        m_bonusSpeedPct = m_metaData.GetFloatVariable("BonusPct");
        m_hasteMeter = m_metaData.GetFloatVariable("HasteMeter");
    }

    public override void AutoInitIntensity(UnitInstance caster, UnitInstance target, int stacks)
    {
        m_hasteMeter = m_metaData.GetFloatVariable("HasteMeter") * stacks;
    }

    public override void SetIntensity(Fx intensity)
    {
        m_hasteMeter = intensity * m_metaData.GetFloatVariable("HasteMeter");
    }

    public override Fx GetIntensity()
    {
        return m_hasteMeter / m_metaData.GetFloatVariable("HasteMeter");
    }

    public override void OnAbilityStack(AbilityBase abilityToStack)
    {
        AbilityKeywordHaste eAb = abilityToStack as AbilityKeywordHaste;

        if (eAb != null)
        {
            m_hasteMeter += eAb.HasteMeter;
        }
    }

    public override Fx ConsumeATBIncr(Fx atbMeterIncr)
    {
        Fx subtracted = MathUtil.Min(m_hasteMeter, atbMeterIncr);
        m_hasteMeter -= subtracted;
        Fx leftover = atbMeterIncr - subtracted;

        if (m_hasteMeter <= Fx.Zero)
            m_unitInstance.RemoveAbility(this);

        return leftover;
    }

    public override void UpdateStats(UnitStatsCard statsCard)
    {
        statsCard.HasteMeterAmount += m_hasteMeter;
        statsCard.ActionSpeedBonusPct += m_bonusSpeedPct;
    }
}
