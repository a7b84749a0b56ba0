/*
 * Damages every unit on the defending unit's board. The starting amount is the caster's final DPS
 * times the metadata DPS ratio. That amount is multiplied by FalloffPct once for each tile of
 * Manhattan distance from the defender.
 */
using System.Collections;
using System.Collections.Generic;

public class AbilityDamageAllWithFalloff : AbilityBase
{
    protected Fx m_falloff;

    public AbilityDamageAllWithFalloff()
        : base()
    {
        m_activationRule = AbilityActivationRule.EnemySameLane;
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
        // Per-tile damage multiplier applied once per step of distance.
        m_falloff = m_metaData.GetFloatVariable("FalloffPct");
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

        var ks = new VisualTaskKragleScript(GetCurrentTaskId(), "vfx_AstralWeapon");
        ks.AddParam("caster", m_unitInstance.Id);
        ks.AddParam("defender", target.Id);
        SendVisualTask(ks);

        uint damageAmount = (uint)(m_metaData.DpsRatio * this.UnitInstance.StatsCard.DPSFinal);

        List<uint> splashDefenders = new List<uint>();
        foreach (var enemy in AceScripter.GetUnitsOnBoard(target.Board))
        {
            // Manhattan distance; e.g. a defender at (1,0) and an enemy at (2,2) are 3 apart, so
            // 40 damage with falloff 0.5 becomes 5.
            int dist = (UnityEngine.Mathf.Abs(enemy.Position.x - target.Position.x) + UnityEngine.Mathf.Abs(enemy.Position.y - target.Position.y));
            Fx taperedDamage = (Fx)damageAmount;
            for (int i = 0; i < dist; i++)
            {
                taperedDamage *= m_falloff;
            }
            // The defender itself is at distance 0 and takes the full amount, but it is listed as
            // the main defender rather than as splash.
            if (enemy != target)
            {
                splashDefenders.Add(enemy.Id);
            }
            SendAbilityDamageToEnemy((uint)taperedDamage, UnitInstance.UnitTypeFinal, enemy);
        }

        ks.AddParam("splashDefenders", splashDefenders);

    }
}
