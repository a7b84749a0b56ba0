/*
 * After each defence the unit survives, gives the unit itself a Barrier worth half the damage it
 * just took, with a minimum of 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AbilityReactiveBarrier : AbilityBase
{
	/// <summary>
	/// Set in OnDefendFinish just before Activate, and read by MainAbilityAction.
	/// </summary>
	uint m_shieldStrength;

	public AbilityReactiveBarrier() : base()
	{
	}


	public override void InitWithMetaData(AbilityMetaData abilityMetaData)
	{
		base.InitWithMetaData(abilityMetaData);
	}


	public override void OnDefendFinish(UnitInstance attacker, uint finalDamageDealt, SkirmishParameters skirmishParameters, TimingScore[] scores)
	{
		if (m_unitInstance.IsAlive == true)
		{
			// Integer halving with a floor of 1; e.g. 7 damage gives 3, and 0 or 1 damage still
			// gives 1.
			m_shieldStrength = MathUtil.Max(finalDamageDealt / 2u, 1u);
			Activate();
		}
	}


	protected override IEnumerator MainAbilityAction()
	{
		AbilityKeywordBarrier ab = AceScripter.CreateAbility<AbilityKeywordBarrier>("Barrier");
		ab.BarrierValue =  m_shieldStrength;
		m_unitInstance.AddAbility(ab);
		yield break;
	}
}
