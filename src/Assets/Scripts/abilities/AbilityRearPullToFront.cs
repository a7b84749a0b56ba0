/*
 * Pulls the rearmost enemy in the caster's lane onto the front tile of that lane and hits it with
 * the caster's full attack. If another unit holds that front tile, it is moved to a random empty
 * tile or to the target's vacated tile, and it takes the same damage as ability damage. A single
 * visual task describes the whole pull, with displacedUnit set to 0 when no unit is displaced.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AbilityRearPullToFront : AbilityBase
{
	public AbilityRearPullToFront() : base()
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
		// CASE 1: Failcase - Invalid Rear Target
		UnitInstance targetedUnit = AceScripter.GetRearmostEnemyInSameLane(UnitInstance, false, true);
		if (targetedUnit == null)
		{
			yield break;
		}
		
		//CASE 2: Lane Clear
		Vector2i targetedUnitOriginalPos = targetedUnit.Position;
		// The front tile is the caster's column at row 0, looked up on the enemy board.
		Vector2i frontPos = new Vector2i(UnitInstance.Position.x, 0);
		
		//CASE 3: Displaced Unit
		Vector2i destinationTile = new Vector2i();
		
		UnitInstance frontPosUnit = null;
		bool  displacedFrontUnit = false;
		BattleBoard enemyBoard = AceScripter.GetOpposingBoard(UnitInstance);
		frontPosUnit = AceScripter.GetUnitOnTile(enemyBoard, frontPos);
		
		// When the front tile holds the target itself, or is empty, nothing is displaced and
		// destinationTile keeps its default value.
		if (frontPosUnit != null && frontPosUnit != targetedUnit)
		{
			List<Vector2i> listOfLandingSpots = AceScripter.GetPositionsThatAreEmpty(enemyBoard);
			// The target's own tile is a valid landing spot, because it becomes free once the
			// target moves to the front.
			listOfLandingSpots.Add(targetedUnitOriginalPos);
			
			destinationTile = AceScripter.ChooseRandomPosition(listOfLandingSpots);
			displacedFrontUnit = true;
		}
		
		VisualTaskKragleScript kragle = new VisualTaskKragleScript(
				GetCurrentTaskId(), 
				"vfx_TentaclePull");
		kragle.AddParam("caster", UnitInstance.Id);
		kragle.AddParam("defender", targetedUnit.Id);
		kragle.AddParam("displacedUnit", displacedFrontUnit ? frontPosUnit.Id : 0u);
		
		kragle.AddParam("frontTile", new TilePosition(frontPos, enemyBoard.BoardIndex)); 
		kragle.AddParam("endTile", new TilePosition(destinationTile, enemyBoard.BoardIndex));
		SendVisualTask(kragle);
		
		//Attacking First
		uint damageAmount = CalculateAbilityDamage();
		// Damage is dealt while both units are still on their original tiles.
		SendAttackOverrideDamageToEnemy(damageAmount, UnitInstance.UnitTypeFinal, targetedUnit);
		
		//Back to Front
		if (displacedFrontUnit == true)
		{
			// The displaced unit is moved first, so the front tile is free before the target moves
			// onto it.
			AceScripter.MoveUnit(enemyBoard, frontPosUnit, destinationTile);
			SendAbilityDamageToEnemy(damageAmount, UnitInstance.UnitTypeFinal, frontPosUnit);
		}

		AceScripter.MoveUnit(enemyBoard, targetedUnit, frontPos);
	}
	
	
	protected uint CalculateAbilityDamage()
	{
		// e.g. 12 attack damage and 3 attacks give 36 damage.
		uint dmg = UnitInstance.StatsCard.AttackDamageFinal * UnitInstance.StatsCard.NumAttacksFinal;
		return dmg;
	}
}
