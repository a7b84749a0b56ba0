/// <summary>
/// Damage over time on the unit that holds the ability. Each tick adds DPS times elapsed seconds to
/// a fractional accumulator. Once the accumulator reaches one, the whole part is dealt as true
/// ability damage and the remainder is kept for later ticks. Intensity is the total damage spread
/// across the metadata duration, and the ability marks the unit's stats as carrying a DOT.
/// </summary>
public class AbilityDamageOverTime : AbilityBase
{
    protected Fx m_damagePerSecond;
    protected Fx m_accumulator;

    public AbilityDamageOverTime()
    {
    }

    public Fx DamagePerSecond
    {
        get { return m_damagePerSecond; }
        set { m_damagePerSecond = value; }
    }

    public override void AutoInitIntensity(UnitInstance caster, UnitInstance target, int stacks)
    {
        m_damagePerSecond = caster.StatsCard.DPSBase * m_metaData.DpsRatio * stacks / m_metaData.Duration;
    }

    public override void SetIntensity(Fx intensity)
    {
        m_damagePerSecond = intensity / m_metaData.Duration;
    }

    public override Fx GetIntensity()
    {
        return m_damagePerSecond;
    }

    public override void Tick(Fx deltaTimeInSeconds)
    {
        base.Tick(deltaTimeInSeconds);
        m_accumulator += (m_damagePerSecond * deltaTimeInSeconds);
        if (m_accumulator >= Fx.One)
        {
            uint actualDamage = (uint)m_accumulator;
            m_accumulator -= (Fx)actualDamage;
            var damagePacket = new DamagePacket();
            damagePacket.Damage = actualDamage;
            damagePacket.DamageType = DamageType.True;
            damagePacket.DamageSource = DamageSource.Ability;
            m_unitInstance.TakeDamage(ref damagePacket);
        }
    }

    public override void UpdateStats(UnitStatsCard statsCard)
    {
        statsCard.HasDOT = true;
    }
}
