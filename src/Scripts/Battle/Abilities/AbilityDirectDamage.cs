/*
 * Single-target strike. When a defending unit exists, it sends the Andromeda visual and deals
 * ability damage equal to the metadata DPS ratio times the caster's final DPS, truncated to a
 * whole number.
 */
using System.Collections;

public class AbilityDirectDamage : AbilityBase
{
    public AbilityDirectDamage()
        : base()
    {
        m_activationRule = AbilityActivationRule.EnemySameLane;
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
        // Set again after base initialisation so the lane rule is the one in effect afterwards.
        m_activationRule = AbilityActivationRule.EnemySameLane;
    }

    public override string GenerateContextualDescription()
    {
        return base.GenerateContextualDescription();
    }

    protected override IEnumerator MainAbilityAction()
    {
        UnitInstance target = AceScripter.GetDefendingUnit(UnitInstance);

        // Without a defender neither the visual nor damage is sent.
        if (target == null)
        {
            yield break;
        }

        var ks = new VisualTaskKragleScript(GetCurrentTaskId(), "vfx_Andromeda");
        ks.AddParam("caster", m_unitInstance.Id);
        ks.AddParam("defender", target.Id);
        SendVisualTask(ks);

        uint damageAmount = (uint)(m_metaData.DpsRatio * this.UnitInstance.StatsCard.DPSFinal);
        SendAbilityDamageToEnemy(damageAmount, UnitInstance.UnitTypeFinal, target);
    }
}
