/*
 * Before each attack the host intends to make, rolls against the Chance variable. On success the
 * attack is cancelled and the host receives a Slowed ability.
 */
using System.Collections;

public class AbilityIntimidated : AbilityBase
{
    protected Fx m_chance;

    public AbilityIntimidated()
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

    public override void OnIntentToAttack(UnitInstance defender, ref bool shouldAttack)
    {
        // A new roll is made for every intended attack, so the effect can repeat for as long as
        // the ability stays on.
        Fx rand = AceScripter.RandomFloat();

        if (rand < m_chance)
        {
            shouldAttack = false;
            Activate();
        }
    }

    protected override IEnumerator MainAbilityAction()
    {
        AbilitySlowed sa = AceScripter.CreateAbility<AbilitySlowed>("Slowed");
        m_unitInstance.AddAbility(sa);
        yield break;
    }
}
