/*
 * Gives one randomly chosen adjacent unit on the caster's own board an Armor ability. Its value is
 * the metadata HealthRatio times the caster's final max health, and a grant-armor visual links
 * caster and target. Activation is custom: CanActivateAbility allows it only while at least one
 * such neighbor exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AbilityRandomNeighborArmor : AbilityBase
{

	public AbilityRandomNeighborArmor() : base()
	{
	}

	
	public override void InitWithMetaData(AbilityMetaData abilityMetaData)
	{
		base.InitWithMetaData(abilityMetaData);
		
		// Set after the base initialisation, so this rule is the one that stays in effect.
		m_activationRule = AbilityActivationRule.Custom;
	}


	public override bool CanActivateAbility()
	{
		List<UnitInstance> possible = AceScripter.FilterUnitsAdjacentToTarget(AceScripter.GetUnitsOnBoard(m_unitInstance.Board), m_unitInstance);
		return (possible.Count > 0);
	}


	protected override IEnumerator MainAbilityAction()
	{
		List<UnitInstance> possible = AceScripter.FilterUnitsAdjacentToTarget(AceScripter.GetUnitsOnBoard(m_unitInstance.Board), m_unitInstance);
		// Neighbors are looked up again here instead of reusing the CanActivateAbility result, and
		// an empty list grants nothing and sends no visual.
		if (possible.Count > 0)
		{
			int index = AceScripter.RandomInt(possible.Count);
			UnitInstance winner = possible[index];

			// e.g. a HealthRatio of 0.25 with 400 max health gives 100 armor.
			Fx armorValue = m_metaData.HealthRatio * (Fx)m_unitInstance.MaxHealthFinal;
			AbilityKeywordArmor ab = AceScripter.CreateAbility<AbilityKeywordArmor>("Armor");
			ab.ArmorValue = armorValue;
			winner.AddAbility(ab);

			VisualTaskKragleScript visuals = new VisualTaskKragleScript(
				GetCurrentTaskId(), 
				"vfx_GrantArmorToOther"
			);
			visuals.AddParam("caster", UnitInstance.Id);
			visuals.AddParam("target", winner.Id);
			SendVisualTask(visuals);
		}
		yield break;
	}
}
