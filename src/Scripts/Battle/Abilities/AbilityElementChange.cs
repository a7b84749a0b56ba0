/*
 * Overrides the unit's damage type with the metadata Type. On add it removes every other element
 * change on the unit, so this is the only one left. It also removes itself when its type equals
 * the unit's base type, since that override would change nothing.
 */
using System.Collections.Generic;

public class AbilityElementChange : AbilityBase
{
    protected DamageType m_damageType;

    public AbilityElementChange()
    {
    }

    public DamageType DamageType
    {
        get { return m_damageType; }
        set { m_damageType = value; }
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
        // None is passed as the default for a Type string that does not parse.
        m_damageType = GameUtil.ParseEnum<DamageType>(abilityMetaData.GetStringVariable("Type"), global::DamageType.None);
    }

    public override void OnAdd()
    {
        // only one element change may be active: remove any others
        List<AbilityElementChange> otherTypeChanges = m_unitInstance.GetAbilities<AbilityElementChange>();
        for (int i = 0; i < otherTypeChanges.Count; i++)
        {
            if (otherTypeChanges[i] != this)
            {
                m_unitInstance.RemoveAbility(otherTypeChanges[i]);
            }
        }

        if (m_damageType == m_unitInstance.StatsCard.UnitTypeBase)
        {
            m_unitInstance.RemoveAbility(this);
        }
    }

    public override SyncHash GetSyncHash()
    {
        // Appending the damage type makes units that differ only in element produce different
        // hashes.
        return base.GetSyncHash() + m_damageType.ToString();
    }

    public override void UpdateStats(UnitStatsCard statsCard)
    {
        statsCard.UnitTypeModifier = m_damageType;
    }
}
