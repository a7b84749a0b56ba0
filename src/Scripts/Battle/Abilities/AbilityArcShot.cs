/*
 * Fires at the rearmost enemy in the caster's lane, sends the archer-shot visual and then deals
 * ability damage equal to the metadata DPS ratio times the caster's final DPS.
 */
using System.Collections;

public class AbilityArcShot : AbilityBase
{
    public AbilityArcShot()
        : base()
    {
        m_activationRule = AbilityActivationRule.EnemySameLane;
    }

    public override string GenerateContextualDescription()
    {
        return base.GenerateContextualDescription();
    }

    protected override IEnumerator MainAbilityAction()
    {
        UnitInstance target = AceScripter.GetRearmostEnemyInSameLane(UnitInstance, true, true);
        // With no enemy in the lane the ability sends neither visuals nor damage.
        if (target == null)
        {
            yield break;
        }

        var visuals = new VisualTaskKragleScript(GetCurrentTaskId(), "vfx_ArcherShot");
        visuals.AddParam("caster", UnitInstance.Id);
        visuals.AddParam("defender", target.Id);
        SendVisualTask(visuals);

        // The Fx product is truncated to a whole number; e.g. ratio 1.5 and DPS 7 give 10.5, so 10
        // damage is sent.
        uint damageAmount = (uint)(m_metaData.DpsRatio * UnitInstance.StatsCard.DPSFinal);
        SendAbilityDamageToEnemy(damageAmount, UnitInstance.UnitTypeFinal, target);

        yield break;
    }
}
