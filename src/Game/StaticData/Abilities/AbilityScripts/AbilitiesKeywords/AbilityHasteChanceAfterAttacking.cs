/*
 * After each of the host's attacks that isn't a complete miss, rolls against the Chance variable.
 * On success it gives the host a new Haste keyword ability, with no visual task.
 */
using System.Collections;

public class AbilityHasteChanceAfterAttacking : AbilityBase
{
    protected Fx m_chance;

    public AbilityHasteChanceAfterAttacking()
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

    public override void OnAttackFinish(UnitInstance defender, uint finalDamageDealt, SkirmishParameters skirmishParameters, TimingScore[] scores)
    {
        // The miss check comes first, so no random number is drawn for a complete miss.
        if (!AceScripter.DidAttackMissCompletely(scores) && AceScripter.RandomFloat() < m_chance)
        {
            Activate();
        }
    }

    protected override IEnumerator MainAbilityAction()
    {
        AbilityKeywordHaste ae = AceScripter.CreateAbility<AbilityKeywordHaste>("Haste");
        m_unitInstance.AddAbility(ae);
        yield break;
    }
}
