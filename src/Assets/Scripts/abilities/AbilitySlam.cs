/*
 * Strikes the unit defending against the caster with the caster's attack damage times its attack
 * count. It then moves that unit to a random empty tile on its own board. A slam visual carries
 * the caster, the defender and the landing tile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class AbilitySlam : AbilityBase
{
	public AbilitySlam() : base()
	{
		m_activationRule = AbilityActivationRule.EnemySameLane;
	}
	
	
	public override void InitWithMetaData(AbilityMetaData abilityMetaData)
	{
		base.InitWithMetaData(abilityMetaData);
	}
	
	
	public override string GenerateContextualDescription()
	{
		return Localization.Instance.Get(m_metaData.StrInBattleDescription);
	}

	
	protected override IEnumerator MainAbilityAction()
	{
		UnitInstance targetUnit = AceScripter.GetDefendingUnit(UnitInstance);
		if (targetUnit != null)
		{
			uint damageAmount = CalculateAbilityDamage();
			// Defaults to the target's current tile, so when no tile is empty the move leaves the
			// target where it is.
			Vector2i destinationTile = targetUnit.Position;
			List<Vector2i> listOfEmptyPositions = AceScripter.GetPositionsThatAreEmpty(targetUnit.Board);
			if (listOfEmptyPositions.Count > 0)
			{
				destinationTile = listOfEmptyPositions[AceScripter.RandomInt(listOfEmptyPositions.Count)];
			}
			VisualTaskKragleScript ks = new VisualTaskKragleScript(
				GetCurrentTaskId(), 
				"vfx_Slam");
			ks.AddParam("caster", UnitInstance.Id);
			ks.AddParam("defender", targetUnit.Id);
			ks.AddParam("endTile", new TilePosition(destinationTile, targetUnit.Board.BoardIndex));
			SendVisualTask(ks);
			// Damage is sent after the visual and before the move.
			SendAttackOverrideDamageToEnemy(damageAmount, UnitInstance.UnitTypeFinal, targetUnit);
			AceScripter.MoveUnit(targetUnit.Board, targetUnit, destinationTile);
		}
		yield break;
	}
	
	
	protected uint CalculateAbilityDamage()
	{
		// e.g. 15 attack damage and 2 attacks give 30 damage.
		uint dmg = UnitInstance.StatsCard.AttackDamageFinal * UnitInstance.StatsCard.NumAttacksFinal;
		return dmg;
	}
}
