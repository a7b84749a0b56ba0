/*
 * Before attacking, checks the unit's final damage type against the defender's type. A
 * super-effective matchup activates the ability, which adds the Empowered keyword to the unit.
 */
using System.Collections;

public class AbilityEmpowerOnSuperEffective : AbilityBase
{
    public AbilityEmpowerOnSuperEffective()
        : base()
    {
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
    }

    public override void OnAdd()
    {
        base.OnAdd();
    }

    public override void OnWillAttack(UnitInstance defender)
    {
        // Only the SuperEffective result activates; every other matchup leaves the ability idle.
        if (BattleConstants.GetTypeEffectiveness(m_unitInstance.UnitTypeFinal, defender.UnitTypeFinal) == TypeEffectiveness.SuperEffective)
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
