/*
 * Shows an "ability used" banner with the ability's localized display name over the unit's card.
 * The task is marked done when that effect finishes. If the unit or the ability can't be found, it
 * is marked done at once, so the queue never stalls on it.
 */
using UnityEngine;

public class VisualTaskAbilityActivated : AbstractVisualTask
{
	private uint m_unitId;
	private uint m_abilityInstanceId;
	
	public VisualTaskAbilityActivated(uint unitId, uint abilityInstanceId)
		: base()
	{
		m_unitId = unitId;
		m_abilityInstanceId = abilityInstanceId;
		m_profiledUnitId = unitId;
	}
	
	public override void Start()
	{
		bool started = false;
		UnitInstance unitInstance = m_simulationMaster.BattleSimulation.GetUnit(m_unitId);
		if(unitInstance != null)
		{
			// Looks the ability up by its instance id, with null and 0 as the other arguments.
			AbilityBase ability = unitInstance.GetAbility<AbilityBase>(null, m_abilityInstanceId, 0);
			if(ability != null)
			{
				AbilityUsedEffect effect = m_simulationMaster.EffectFactory.CreateNewEffect<AbilityUsedEffect>("AbilityUsedClean");
				effect.SetDisplayName(Localization.Instance.Get(ability.MetaData.StrDisplayName));
				effect.PositionOverCard(m_unitId);
				effect.OnEffectFinished += OnDone;
				// Only a non-player unit in row 2 counts as an enemy here; SetUp gets false only
				// in that case.
				bool isEnemyUnit = !unitInstance.IsPlayerUnit && unitInstance.Position.y == 2;
				effect.SetUp(!isEnemyUnit);
				started = true;
			}
		}
		
		if(!started)
			MarkDone();
	}
	
	private void OnDone()
	{
		MarkDone();
	}
}
