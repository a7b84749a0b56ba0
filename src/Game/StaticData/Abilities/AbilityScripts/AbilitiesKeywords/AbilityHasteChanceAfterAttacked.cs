/*
 * After the host is attacked and survives, rolls against the Chance variable. On success it plays
 * the Retaliate visual on the host and gives the host a new Haste keyword ability.
 */
using System.Collections;

public class AbilityHasteChanceAfterAttacked : AbilityBase
{
    protected Fx m_chance;

    public AbilityHasteChanceAfterAttacked()
    {
        m_chance = 0;
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
    }

    public override void OnAdd()
    {
        base.OnAdd();

        m_chance = m_metaData.GetFloatVariable("Chance");
    }

    public override void OnDefendFinish(UnitInstance attacker, uint finalDamageDealt, SkirmishParameters skirmishParameters, TimingScore[] scores)
    {
        // The roll happens after every attack, whether it hit or missed, but only while the host
        // is alive.
        if (m_unitInstance.IsAlive && AceScripter.RandomFloat() < m_chance)
        {
            Activate();
        }
    }

    protected override IEnumerator MainAbilityAction()
    {
        VisualTaskKragleScript visuals = new VisualTaskKragleScript(GetCurrentTaskId(), "vfx_Retaliate");

        visuals.AddParam("caster", UnitInstance.Id);
        SendVisualTask(visuals);

        // A fresh Haste ability is created on each success; how it combines with an existing one
        // is up to its own stacking rule.
        AbilityKeywordHaste ae = AceScripter.CreateAbility<AbilityKeywordHaste>("Haste");
        m_unitInstance.AddAbility(ae);
        yield break;
    }
}
