/*
 * Skewer attack. It deals the same ability damage, the DPS ratio times the caster's final DPS, to
 * the defending unit. If a unit stands one row behind the defender on its board, that unit takes
 * the same damage.
 */
using System.Collections;

public class AbilityDirectDamageHitBehind : AbilityBase
{
    public AbilityDirectDamageHitBehind()
        : base()
    {
        m_activationRule = AbilityActivationRule.EnemySameLane;
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
    }

    public override string GenerateContextualDescription()
    {
        return base.GenerateContextualDescription();
    }

    protected override IEnumerator MainAbilityAction()
    {
        UnitInstance target = AceScripter.GetDefendingUnit(UnitInstance);

        if (target == null)
        {
            yield break;
        }

        // Behind means y + 1 on the defender's board; e.g. a defender at (2,0) makes (2,1) the
        // second tile, and an empty tile gives null, which is sent as id 0.
        Vector2i tileBehindDefender = new Vector2i(0, 1);
        tileBehindDefender += target.Position;
        UnitInstance secondTarget = AceScripter.GetUnitOnTile(target.Board, tileBehindDefender);

        var ks = new VisualTaskKragleScript(GetCurrentTaskId(), "vfx_Skewer");
        ks.AddParam("caster", m_unitInstance.Id);
        ks.AddParam("defender", target.Id);
        ks.AddParam("backDefender", secondTarget != null ? secondTarget.Id : 0);
        SendVisualTask(ks);

        uint damageAmount = (uint)(m_metaData.DpsRatio * this.UnitInstance.StatsCard.DPSFinal);
        SendAbilityDamageToEnemy(damageAmount, UnitInstance.UnitTypeFinal, target);
        if (secondTarget != null)
        {
            SendAbilityDamageToEnemy(damageAmount, UnitInstance.UnitTypeFinal, secondTarget);
        }

        yield break;
    }
}
