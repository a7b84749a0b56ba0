/*
 * Before attacking, adds the Empowered keyword to the unit when its final damage type is not
 * effective against the defender's type.
 */
using System.Collections;

public class AbilityEmpowerOnNotEffective : AbilityBase
{
    public AbilityEmpowerOnNotEffective()
        : base()
    {
    }

    public override void OnWillAttack(UnitInstance defender)
    {
        if (BattleConstants.GetTypeEffectiveness(m_unitInstance.UnitTypeFinal, defender.UnitTypeFinal) == TypeEffectiveness.NotEffective)
        {
            Activate();
        }
    }

    protected override IEnumerator MainAbilityAction()
    {
        var ae = AceScripter.CreateAbility<AbilityKeywordEmpowered>("Empowered");
        m_unitInstance.AddAbility(ae);
        yield break;
    }
}
