/*
 * Every cooldown, rolls separately for each adjacent unit on the caster's board. Each unit that
 * succeeds gets one of Haste, Empowered, Armor or Barrier, picked at random. Armor and Barrier
 * scale from the caster's final max health by the ArmorRatio and BarrierRatio variables. The timer
 * works like the other neighbor abilities: a staggered first trigger, then a reset to the full
 * cooldown. No visual task is sent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AbilityRandomNeighborRandomBuff : AbilityBase
{
	protected Fx m_timeToNext;
	protected Fx m_cooldown;
	protected Fx m_chance;

	public AbilityRandomNeighborRandomBuff() : base()
	{
	}


	public override void OnAdd()
	{
		base.OnAdd();

		m_cooldown = m_timeToNext = m_metaData.GetFloatVariable("CooldownInSecs");
		// The first trigger comes after 75% to 100% of the cooldown.
		m_timeToNext = m_cooldown * AceScripter.RandomFloatInRange(0.75f, 1 );
		// The chance of success for each neighbor on each trigger.
		m_chance = m_metaData.GetFloatVariable("Chance");
	}

	
	public override void Tick(Fx deltaTimeInSeconds)
	{
		m_timeToNext -= deltaTimeInSeconds;

		if (m_timeToNext <= Fx.Zero)
		{
			GrantBuffToRandomNeighbor();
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
		foreach (UnitInstance winner in possible)
		{
			// Each neighbor rolls on its own; e.g. with Chance 0.3, one trigger may buff none,
			// some or all neighbors.
			if (AceScripter.RandomFloat() < m_chance)
			{
				// The four results map to Haste (0), Empowered (1), Armor (2) and Barrier (3).
				int rand = AceScripter.RandomInt(4);
				if (rand == 0)
				{
					AbilityKeywordHaste ab = AceScripter.CreateAbility<AbilityKeywordHaste>("Haste");
					winner.AddAbility(ab);
				}
				else if (rand == 1)
				{
					AbilityKeywordEmpowered ab = AceScripter.CreateAbility<AbilityKeywordEmpowered>("Empowered");
					winner.AddAbility(ab);
				}
				else if (rand == 2)
				{
					AbilityKeywordArmor ab = AceScripter.CreateAbility<AbilityKeywordArmor>("Armor");
					// e.g. an ArmorRatio of 0.2 with 500 max health gives 100 armor.
					ab.ArmorValue = m_metaData.GetFloatVariable("ArmorRatio") * m_unitInstance.MaxHealthFinal;
					winner.AddAbility(ab);
				}
				else if (rand == 3)
				{
					AbilityKeywordBarrier ab = AceScripter.CreateAbility<AbilityKeywordBarrier>("Barrier");
					ab.BarrierValue = m_metaData.GetFloatVariable("BarrierRatio") * m_unitInstance.MaxHealthFinal;
					winner.AddAbility(ab);
				}
			}
		}
		yield break;
	}
}
