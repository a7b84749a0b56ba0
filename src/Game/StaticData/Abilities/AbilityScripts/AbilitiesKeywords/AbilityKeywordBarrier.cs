/// <summary>
/// Gives its host a barrier that adds to the stats card's barrier amount, absorbs damage point for
/// point and decays over time. Intensity is the barrier value; auto-init takes the larger of caster
/// and target max health times HealthRatio, times stacks. When the barrier is added, its decay rate
/// is the value spread over Duration, at least one per second: 30 over 10 seconds decays 3 per
/// second. Against 50 damage, a 30 barrier absorbs 30 and passes 20. The ability removes itself
/// once decay reaches zero or absorption leaves less than one point.
/// </summary>
public class AbilityKeywordBarrier : AbilityBase
{
    protected Fx m_barrierValue;
    protected Fx m_barrierDecaySpeed;

    public Fx BarrierValue { get { return m_barrierValue; } set { m_barrierValue = value; } }

    public AbilityKeywordBarrier()
    {
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);

        m_barrierValue = 0;
        m_barrierDecaySpeed = 0;
    }

    public override void AutoInitIntensity(UnitInstance caster, UnitInstance target, int stacks)
    {
        Fx barrierValue = 0;
        if (caster != null) barrierValue = MathUtil.Max(barrierValue, (Fx)caster.StatsCard.MaxHealthFinal * m_metaData.HealthRatio);
        if (target != null) barrierValue = MathUtil.Max(barrierValue, (Fx)target.StatsCard.MaxHealthFinal * m_metaData.HealthRatio);

        m_barrierValue = barrierValue * stacks;
    }

    public override void SetIntensity(Fx intensity)
    {
        m_barrierValue = intensity;
    }

    public override Fx GetIntensity()
    {
        return m_barrierValue;
    }

    public override void OnAdd()
    {
        base.OnAdd();

        m_barrierDecaySpeed = MathUtil.Max(m_barrierValue / m_metaData.Duration, Fx.One);
    }

    public override void UpdateStats(UnitStatsCard statsCard)
    {
        base.UpdateStats(statsCard);

        statsCard.BarrierAmount += (uint)m_barrierValue;        
    }

    public override SyncHash GetSyncHash()
    {
        return base.GetSyncHash() + m_barrierValue;
    }

    public override void Tick(Fx deltaTimeInSeconds)
    {
        m_barrierValue = MathUtil.Max(m_barrierValue - m_barrierDecaySpeed * deltaTimeInSeconds, (Fx)0);
        if (m_barrierValue <= 0)
        {
            m_unitInstance.RemoveAbility(this);
        }
    }

    public override uint AbsorbBarrierDamage(uint damage, ref DamagePacket originalDamagePacket)
    {
        uint barrierHp = (uint)m_barrierValue;

        uint newBarrier = MathUtil.MoveTowards(barrierHp, 0, damage);
        uint penaltyCost = barrierHp - newBarrier;

        uint newDamage = damage - penaltyCost;

        m_barrierValue -= (Fx)penaltyCost;

        // Remove ability if needed!
        if (m_barrierValue < Fx.One)
        {
            m_unitInstance.RemoveAbility(this);
        }

        return newDamage;
    }
}
