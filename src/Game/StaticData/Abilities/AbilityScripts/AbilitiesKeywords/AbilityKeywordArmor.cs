/// <summary>
/// Gives its host armor that soaks damage, and adds the whole armor value to the stats card's armor
/// amount. Intensity is the armor value; auto-init takes the larger of caster and target max health
/// times HealthRatio, times stacks. Ability damage counts double against armor, while the armor
/// blocks only half as much of it. With 10 armor, 15 physical damage empties it and 5 gets through;
/// 10 ability damage also empties it and lets 5 through. Below one point of armor the ability
/// removes itself, unless RemoveOnDepletion is false.
/// </summary>
public class AbilityKeywordArmor : AbilityBase
{
    protected Fx m_armorValue;
    protected bool m_removeOnDepletion;

    public Fx ArmorValue { get { return m_armorValue; } set { m_armorValue = value; } }
    public bool RemoveOnDepletion { get { return m_removeOnDepletion; } set { m_removeOnDepletion = value; } }

    public AbilityKeywordArmor()
    {
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);

        m_armorValue = 0;
        m_removeOnDepletion = true;
    }

    public override void AutoInitIntensity(UnitInstance caster, UnitInstance target, int stacks)
    {
        Fx armorValue = 0;
        if (caster != null) armorValue = MathUtil.Max(armorValue, (Fx)caster.StatsCard.MaxHealthFinal * m_metaData.HealthRatio);
        if (target != null) armorValue = MathUtil.Max(armorValue, (Fx)target.StatsCard.MaxHealthFinal * m_metaData.HealthRatio);

        m_armorValue = armorValue * stacks;
    }

    public override void SetIntensity(Fx intensity)
    {
        m_armorValue = intensity;
    }

    public override Fx GetIntensity()
    {
        return m_armorValue;
    }

    public override SyncHash GetSyncHash()
    {
        return base.GetSyncHash() + m_armorValue;
    }

    public override void UpdateStats(UnitStatsCard statsCard)
    {
        base.UpdateStats(statsCard);

        statsCard.ArmorAmount += (uint)m_armorValue;
    }

    public override uint AbsorbArmorDamage(uint damage, ref DamagePacket originalDamagePacket)
    {
        uint armorHp = (uint)m_armorValue;
        uint damagePostReduction = damage;
        uint armorPenalty = armorHp;

        // 200% damage to armor for ability damage.
        if (originalDamagePacket.DamageSource == DamageSource.Ability)
        {
            armorPenalty = (armorHp * 100) / 200;
            damagePostReduction = (damage * 200) / 100;
        }

        uint newArmor = MathUtil.MoveTowards(armorHp, 0, damagePostReduction);
        uint penaltyCost = armorHp - newArmor;

        uint newDamage = damage;
        if (penaltyCost > 0)
        {
            newDamage = damage - (armorPenalty * penaltyCost) / armorHp;
        }

        m_armorValue -= (Fx)penaltyCost;

        // Remove ability if needed!
        if (m_armorValue < Fx.One && m_removeOnDepletion)
        {
            m_unitInstance.RemoveAbility(this);
        }

        return newDamage;
    }
}
