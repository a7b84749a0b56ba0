/*
 * Every cooldown, gives one random adjacent unit on the caster's board one ability, picked at
 * random from the comma-separated Buff variable. The ability is created by name and given the
 * metadata Duration. OnAdd parses the list and starts a staggered timer. Tick counts the timer
 * down and queues MainAbilityAction through PushAbilityTriggeredDelegate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AbilityRandomNeighborBuff : AbilityBase
{
	protected Fx m_timeToNext;
	protected Fx m_cooldown;
	protected Fx m_buffDuration;
	protected List<string> m_buffs;

	public AbilityRandomNeighborBuff() : base()
	{
		m_timeToNext = Fx.Zero;
		m_cooldown = Fx.Zero;
		m_buffDuration = Fx.Zero;
		m_buffs = new List<string>();
	}

	
	public override void InitWithMetaData(AbilityMetaData abilityMetaData)
	{
		base.InitWithMetaData(abilityMetaData);
	}


	public override void OnAdd()
	{
		base.OnAdd();
		
		m_cooldown = m_timeToNext = m_metaData.GetFloatVariable("CooldownInSecs");
		// The first trigger comes after 75% to 100% of the cooldown, so units with this ability do
		// not all fire together.
		m_timeToNext = m_cooldown * AceScripter.RandomFloatInRange(0.75f, 1 );
		m_buffDuration = m_metaData.GetFloatVariable("Duration");
		string buffs = m_metaData.GetStringVariable("Buff");
		// Each entry is split on commas and trimmed; e.g. "Haste, Empowered" gives "Haste" and
		// "Empowered".
		string[] temp = buffs.Split(',');
		foreach(var b in temp)
		{
			m_buffs.Add (b.Trim());
		}
	}

	
	public override void Tick(Fx deltaTimeInSeconds)
	{
		m_timeToNext -= deltaTimeInSeconds;

		if (m_timeToNext <= Fx.Zero)
		{
			GrantBuffToRandomNeighbor();
			// Restarts at the full cooldown and drops whatever time the tick went past zero.
			m_timeToNext = m_cooldown;
		}
	}
	
	
	private void GrantBuffToRandomNeighbor()
	{
		PushAbilityTriggeredDelegate(MainAbilityAction(), m_metaData.AnnounceOnFire);
	}

	
	protected override IEnumerator MainAbilityAction()
	{
		List<UnitInstance> possible = AceScripter.FilterUnitsAdjacentToTarget(AceScripter.GetUnitsOnBoard(m_unitInstance.Board), m_unitInstance);
		// Nothing is granted when there is no neighbor or the parsed list is empty.
		if (possible.Count > 0 && m_buffs.Count > 0)
		{
			// The buff name and the receiving unit are drawn separately, each from its own list.
			string buffName = m_buffs[AceScripter.RandomInt(m_buffs.Count)];
			int index = AceScripter.RandomInt(possible.Count);
			UnitInstance winner = possible[index];

			AbilityBase ab = AceScripter.CreateAbility<AbilityBase>(buffName);
			// Every granted buff gets the same Duration read in OnAdd.
			ab.RemainingDuration = m_buffDuration;
			winner.AddAbility(ab);
		}
		yield break;
	}
}
