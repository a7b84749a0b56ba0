/*
 * Damages every enemy in the caster's column on the opposing board and attaches a DrainHP
 * damage-over-time ability to each one. The hit uses DpsRatio times final DPS. The visual task
 * named by VfxModule receives the caster, the front tile of that column and the list of targets
 * hit.
 */
using System.Collections;
using System.Collections.Generic;

public class AbilityLaneDamageDrain : AbilityBase
{
    public AbilityLaneDamageDrain()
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
        uint damageAmount = (uint)(m_metaData.DpsRatio * UnitInstance.StatsCard.DPSFinal);

        VisualTaskKragleScript ks = new VisualTaskKragleScript(GetCurrentTaskId(), m_metaData.VfxModule);

        ks.AddParam("caster", m_unitInstance.Id);
        // The front tile is row 0 of the opposing board, in the caster's column.
        ks.AddParam("frontTile", new TilePosition(m_unitInstance.Position.x, 0, AceScripter.GetOpposingBoard(m_unitInstance).BoardIndex));

        SendVisualTask(ks);

        List<UnitInstance> enemies = AceScripter.GetUnitsOnBoard(AceScripter.GetOpposingBoard(m_unitInstance));
        enemies = AceScripter.FilterUnitsInSameCol(enemies, m_unitInstance.Position.x);
        var allDefenders = new List<uint>();

        foreach (var target in enemies)
        {
            SendAbilityDamageToEnemy(damageAmount, UnitInstance.UnitTypeFinal, target);

            AbilityDamageOverTime dot = CreateAbility<AbilityDamageOverTime>("DrainHP");
            // The drain rate is truncated to a whole number; for example, final DPS 40 with a
            // DrainRatio of 0.25 gives 10 per second.
            dot.DamagePerSecond = (Fx)(uint)(m_unitInstance.StatsCard.DPSFinal * m_metaData.GetFloatVariable("DrainRatio"));
            target.AddAbility(dot);
            allDefenders.Add(target.Id);
        }

        ks.AddParam("defenders", allDefenders);

        yield break;
    }
}
