/*
 * Every cooldown, gives a random adjacent unit on the caster's board a Barrier worth HealthRatio
 * times the caster's final max health. OnAdd reads the cooldown and Tick counts it down. Each time
 * it runs out, MainAbilityAction is pushed as a triggered delegate and the timer restarts. No
 * visual task is sent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AbilityRandomNeighborBarrier : AbilityBase
{
	protected Fx m_timeToNext;
	protected Fx m_cooldown;

	public AbilityRandomNeighborBarrier() : base()
	{
	}


	public override void OnAdd()
	{
		base.OnAdd();

		m_cooldown = m_timeToNext = m_metaData.GetFloatVariable("CooldownInSecs");
		// Staggers the first trigger to between 75% and 100% of the cooldown; e.g. an 8-second
		// cooldown first fires after 6 to 8 seconds.
		m_timeToNext = m_cooldown * AceScripter.RandomFloatInRange(0.75f, 1 );
	}

	
	public override void Tick(Fx deltaTimeInSeconds)
	{
		m_timeToNext -= deltaTimeInSeconds;

		if (m_timeToNext <= Fx.Zero)
		{
			GrantBarrierToRandomNeighbor();
			// Resets to the full cooldown and drops any overshoot; e.g. with 0.1 left and a 0.3
			// tick, the next trigger is still a full cooldown away.
			m_timeToNext = m_cooldown;
		}
	}
	
	
	private void GrantBarrierToRandomNeighbor()
	{
		PushAbilityTriggeredDelegate(MainAbilityAction(), m_metaData.AnnounceOnFire);
	}

	
	protected override IEnumerator MainAbilityAction()
	{
		List<UnitInstance> possible = AceScripter.FilterUnitsAdjacentToTarget(AceScripter.GetUnitsOnBoard(m_unitInstance.Board), m_unitInstance);
		// With no adjacent unit, nothing is granted.
		if (possible.Count > 0)
		{
			int index = AceScripter.RandomInt(possible.Count);
			UnitInstance winner = possible[index];

			Fx barrierValue = m_metaData.HealthRatio * (Fx)m_unitInstance.MaxHealthFinal;
			AbilityKeywordBarrier ab = AceScripter.CreateAbility<AbilityKeywordBarrier>("Barrier");
			ab.BarrierValue =  barrierValue;
			winner.AddAbility(ab);
		}
		yield break;
	}
}
