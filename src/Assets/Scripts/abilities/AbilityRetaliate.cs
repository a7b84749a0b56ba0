/*
 * Each time the unit finishes defending, it may set its attack timer just below ready. The chance
 * of this rises as the unit's health falls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AbilityRetaliate : AbilityBase
{
	protected Fx m_chanceMin;
	protected Fx m_chanceMax;

	public AbilityRetaliate() : base()
	{
		m_chanceMin = Fx.Zero;
		m_chanceMax = Fx.Zero;
	}


	public override void InitWithMetaData(AbilityMetaData abilityMetaData)
	{
		base.InitWithMetaData(abilityMetaData);
		
		m_chanceMin = m_metaData.GetFloatVariable("ChanceMin");
		m_chanceMax = m_metaData.GetFloatVariable("ChanceMax");
	}


	public override void OnDefendFinish(UnitInstance attacker, uint finalDamageDealt, SkirmishParameters skirmishParameters, TimingScore[] scores)
	{
		Fx randomValue = AceScripter.RandomFloat();
		// Casting to Fx before dividing keeps the health fraction from being cut to zero. With a
		// standard lerp, full health uses ChanceMin and zero health uses ChanceMax; e.g. Min 0.1
		// and Max 0.5 at half health give 0.3.
		Fx valueToTest = MathUtil.Lerp(m_chanceMax, m_chanceMin, (Fx)m_unitInstance.CurrentHealth / m_unitInstance.MaxHealthFinal);
		// Does not trigger while the unit's attack is already ready.
		if (randomValue < valueToTest && m_unitInstance.AttackReady == false)
		{
			Activate();
		}
	}


	protected override IEnumerator MainAbilityAction()
	{
		m_unitInstance.AttackTimer = Fx.One - new Fx(1L); //	HACK: AttackTimer should always be lt 1 coming out of battle
		VisualTaskKragleScript visuals = new VisualTaskKragleScript(
			GetCurrentTaskId(), 
			"vfx_Retaliate"
		);
		visuals.AddParam("caster", UnitInstance.Id);
		SendVisualTask(visuals);
		yield break;
	}
}
