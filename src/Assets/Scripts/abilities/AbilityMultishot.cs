/*
 * Fires a volley of shots, each at a random living unit on the opposing board, with a visual task
 * and a damage message for each shot. Player units take their shot count from the NumShots
 * metadata variable. OnAdd replaces that count with the unit's attack count for non-player units.
 * The damage per shot is worked out once per activation, and targets are looked up again before
 * every shot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AbilityMultishot : AbilityBase
{
	private Fx m_dpsRatio;
	private uint m_numShots;

	public AbilityMultishot() : base()
	{
		m_dpsRatio = Fx.Zero;
		m_numShots = 0;
		m_activationRule = AbilityActivationRule.EnemyAny;
	}
	
	public override void InitWithMetaData(AbilityMetaData abilityMetaData)
	{
		base.InitWithMetaData(abilityMetaData);
		
		m_dpsRatio = abilityMetaData.DpsRatio;
		m_numShots = (uint)abilityMetaData.GetIntVariable("NumShots");
	}
	
	public override void OnAdd()
	{
		base.OnAdd();
		if (UnitInstance.IsPlayerUnit == false)
		{
			// Non-player units fire one shot per attack, and CalculateAbilityDamage divides their
			// attack damage by this count.
			m_numShots = UnitInstance.NumAttacksFinal;
		}
	}
	
	public override string GenerateContextualDescription()
	{
		if (UnitInstance.IsPlayerUnit == false)
		{
			return base.GenerateContextualDescription();
		}
		
		string damageColorName = GetColorTagForDamageType(UnitInstance.UnitTypeFinal);
		string damageAmount = string.Empty + CalculateAbilityDamage();
		return Localization.Instance.Get(m_metaData.StrInBattleDescription,
										 "DamageColor", damageColorName,
										 "DamageAmount", damageAmount);
	}
	
	
	protected override IEnumerator MainAbilityAction()
	{
		// This is worked out once, so every shot in the volley deals the same amount even if stats
		// change partway through.
		uint dmgPerShot = CalculateAbilityDamage();
		for (int i = 0; i < m_numShots; ++i)
		{
			// The living-unit filter runs again each shot, so a unit killed by an earlier shot
			// cannot be picked again.
			List<UnitInstance> listOfTargets = AcquirePotentialTargets();
			if (listOfTargets.Count <= 0)
			{
				// The volley ends as soon as no living enemy remains, and any shots left over are
				// dropped.
				yield break;
			}
			
			UnitInstance targetUnit = AceScripter.ChooseRandomUnit(listOfTargets);
			if (targetUnit == null)
			{
				yield break;
			}
			
			VisualTaskKragleScript visuals = new VisualTaskKragleScript(
				GetCurrentTaskId(), 
				"vfx_ArcherShot"
			);
			visuals.AddParam("caster", UnitInstance.Id);
			visuals.AddParam("defender", targetUnit.Id);
			SendVisualTask(visuals);
			
			if (UnitInstance.IsPlayerUnit == false)
			{
				SendAttackOverrideDamageToEnemy(dmgPerShot, UnitInstance.UnitTypeFinal, targetUnit);
			}
			else
			{
				SendAbilityDamageToEnemy(dmgPerShot, UnitInstance.UnitTypeFinal, targetUnit);
			}
			// Yields once between shots, so each shot is handled on a separate step of the
			// coroutine.
			yield return null;
		}
	}
	
	
	protected List<UnitInstance> AcquirePotentialTargets()
	{
		List<UnitInstance> listOfTargets = AceScripter.GetUnitsOnBoard(OpposingBoard);
		AceScripter.FilterUnitsThatAreAlive(listOfTargets);
		return listOfTargets;
	}
	
	
	protected uint CalculateAbilityDamage()
	{
		uint dmg;
		if (UnitInstance.IsPlayerUnit == false)
		{
			// Splits the attack damage with integer division; e.g. 100 damage over 3 shots gives
			// 33 per shot, and the leftover 1 is lost.
			dmg = UnitInstance.AttackDamageFinal / (uint)m_numShots;
		}
		else
		{
			// Player units scale the stats card's final DPS by the metadata ratio, and the cast to
			// uint truncates the product.
			dmg = (uint)(m_dpsRatio * UnitInstance.StatsCard.DPSFinal);
		}
		
		return dmg;
	}
	
}
