/*
 * Periodically gives a haste effect to one random unit next to the owning unit on its board. OnAdd
 * reads the cooldown and duration from metadata, and Tick counts the timer down. When the timer
 * runs out, the haste action is queued through PushAbilityTriggeredDelegate. That action picks the
 * target, attaches the haste ability and sends the visual task.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AbilityRandomNeighborHaste : AbilityBase
{
	protected Fx m_timeToNext;
	protected Fx m_cooldown;
	protected Fx m_hasteMeter;

	public AbilityRandomNeighborHaste() : base()
	{
		m_timeToNext = Fx.Zero;
		m_cooldown = Fx.Zero;
	}

	
	public override void InitWithMetaData(AbilityMetaData abilityMetaData)
	{
		base.InitWithMetaData(abilityMetaData);
	}


	public override void OnAdd()
	{
		base.OnAdd();

		m_cooldown = m_timeToNext = m_metaData.GetFloatVariable("CooldownInSecs");
		// The first trigger is staggered to between 75% and 100% of the cooldown. For example, a
		// cooldown of 8 seconds fires first between 6 and 8 seconds.
		m_timeToNext = m_cooldown * AceScripter.RandomFloatInRange(0.75f, 1 );
		m_hasteMeter = m_metaData.GetFloatVariable("Duration");
	}

	
	public override void Tick(Fx deltaTimeInSeconds)
	{
		m_timeToNext -= deltaTimeInSeconds;
		
		if (m_timeToNext <= Fx.Zero)
		{
			GrantHasteToRandomNeighbor();
			// This resets to the full cooldown, so overshoot past zero is dropped. It resets even
			// when no neighbour exists to receive haste.
			m_timeToNext = m_cooldown;
		}
	}
	
	
	private void GrantHasteToRandomNeighbor()
	{
		PushAbilityTriggeredDelegate(MainAbilityAction(), m_metaData.AnnounceOnFire);
	}

	
	protected override IEnumerator MainAbilityAction()
	{
		List<UnitInstance> possible = AceScripter.FilterUnitsAdjacentToTarget(AceScripter.GetUnitsOnBoard(m_unitInstance.Board), m_unitInstance);
		if (possible.Count > 0)
		{
			// Each adjacent unit is equally likely to be chosen.
			int index = AceScripter.RandomInt(possible.Count);
			UnitInstance winner = possible[index];

			AbilityKeywordHaste ab = AceScripter.CreateAbility<AbilityKeywordHaste>("Haste");
			// The granted haste takes the "Duration" value read in OnAdd.
			ab.HasteMeter = m_hasteMeter;
			winner.AddAbility(ab);

			VisualTaskKragleScript visuals = new VisualTaskKragleScript(
				GetCurrentTaskId(), 
				"vfx_GrantHasteToOther"
			);
			visuals.AddParam("caster", UnitInstance.Id);
			visuals.AddParam("target", winner.Id);
			SendVisualTask(visuals);
		}
		yield break;
	}
}
