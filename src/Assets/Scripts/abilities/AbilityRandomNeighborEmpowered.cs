/*
 * Every cooldown, adds an Empowered ability to one random adjacent unit on the caster's board and
 * sends a grant-empower visual from the caster to that unit. OnAdd staggers the first trigger.
 * Tick counts down and queues MainAbilityAction each time the timer runs out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AbilityRandomNeighborEmpowered : AbilityBase
{
	protected Fx m_timeToNext;
	protected Fx m_cooldown;

	public AbilityRandomNeighborEmpowered() : base()
	{
	}


	public override void OnAdd()
	{
		base.OnAdd();

		m_cooldown = m_timeToNext = m_metaData.GetFloatVariable("CooldownInSecs");
		// The first trigger lands at 75% to 100% of the cooldown; e.g. a 10-second cooldown first
		// fires after 7.5 to 10 seconds.
		m_timeToNext = m_cooldown * AceScripter.RandomFloatInRange(0.75f, 1 );
	}

	
	public override void Tick(Fx deltaTimeInSeconds)
	{
		m_timeToNext -= deltaTimeInSeconds;

		if (m_timeToNext <= Fx.Zero)
		{
			GrantEmpowerToRandomNeighbor();
			// Later triggers wait the full cooldown, and any overshoot from the tick is dropped.
			m_timeToNext = m_cooldown;
		}
	}
	
	
	private void GrantEmpowerToRandomNeighbor()
	{
		PushAbilityTriggeredDelegate(MainAbilityAction(), m_metaData.AnnounceOnFire);
	}

	
	protected override IEnumerator MainAbilityAction()
	{
		List<UnitInstance> possible = AceScripter.FilterUnitsAdjacentToTarget(AceScripter.GetUnitsOnBoard(m_unitInstance.Board), m_unitInstance);
		// With no adjacent unit, neither the ability nor the visual is sent.
		if (possible.Count > 0)
		{
			int index = AceScripter.RandomInt(possible.Count);
			UnitInstance winner = possible[index];

			AbilityKeywordEmpowered ab = AceScripter.CreateAbility<AbilityKeywordEmpowered>("Empowered");
			winner.AddAbility(ab);

			VisualTaskKragleScript visuals = new VisualTaskKragleScript(
				GetCurrentTaskId(), 
				"vfx_GrantEmpowerToOther"
			);
			visuals.AddParam("caster", UnitInstance.Id);
			visuals.AddParam("target", winner.Id);
			SendVisualTask(visuals);
		}
		yield break;
	}
}
