/*
 * A skeleton ability whose overrides all defer to the base class, except the description, which
 * returns fixed text naming the runtime type.
 */
using System.Collections;

public class AbilityMasterTemplate : AbilityBase
{
    public AbilityMasterTemplate()
    {
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
    }

    public override string GenerateContextualDescription()
    {
        return "This is the template text description for " + GetType();
    }

    public override void UpdateStats(UnitStatsCard statsCard)
    {
        base.UpdateStats(statsCard);
    }

    protected override IEnumerator MainAbilityAction()
    {
        yield break;
    }

    public override uint AbsorbDamage(uint damage, ref DamagePacket originalDamagePacket)
    {
        // Returns the base result unchanged, so absorption behaves exactly as it does in the base
        // class.
        uint newDamage = base.AbsorbDamage(damage, ref originalDamagePacket);

        return newDamage;
    }
}
