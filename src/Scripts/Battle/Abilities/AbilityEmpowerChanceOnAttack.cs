/*
 * Each time the unit intends to attack, rolls against the Chance value read at add time. On
 * success it plays the Berserk visual and adds the Empowered keyword to the unit itself.
 */
using System.Collections;

public class AbilityEmpowerChanceOnAttack : AbilityBase
{
    protected Fx m_chance;

    public AbilityEmpowerChanceOnAttack()
        : base()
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
        base.OnIntentToAttack(defender, ref shouldAttack);
        // The roll happens on every intent, whatever value shouldAttack holds after the base
        // handler.
        if (AceScripter.RandomFloat() < m_chance)
        {
            Activate();
        }
    }

    protected override IEnumerator MainAbilityAction()
    {

        var visuals = new VisualTaskKragleScript(GetCurrentTaskId(), "vfx_Berserk");
        visuals.AddParam("caster", this.UnitInstance.Id);
        SendVisualTask(visuals);


        var ae = AceScripter.CreateAbility<AbilityKeywordEmpowered>("Empowered");
        m_unitInstance.AddAbility(ae);
        yield break;
    }
}
