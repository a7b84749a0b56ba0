/*
 * Picks up the unit's defender and throws it at another unit on the defender's board. With no
 * second unit, it deals the full ability damage to the defender and stops. Otherwise it picks a
 * random second unit and lands the defender on the empty tile, or its own tile, closest to that
 * unit. It then sends one visual task, moves the defender, and deals reduced damage to both units.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class AbilityThrowEnemyAtEnemy : AbilityBase
{
    private Fx m_damageSplitPct;

    public AbilityThrowEnemyAtEnemy()
    {
        // Share of the full damage that each of the two units takes; for example, 120 becomes 80.
        m_damageSplitPct = (Fx)0.67f;

        m_activationRule = AbilityActivationRule.EnemySameLane;
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
    }

    public override string GenerateContextualDescription()
    {
        return "This is the template text description for " + this.GetType();
    }

    protected override IEnumerator MainAbilityAction()
    {
        UnitInstance unitToBeThrown = AceScripter.GetDefendingUnit(this.UnitInstance); // unit

        if( unitToBeThrown == null )
        {
            yield break;
        }

        List<UnitInstance> listOfEnemyUnits = AceScripter.GetUnitsOnBoard(unitToBeThrown.Board);
        // The thrown unit is removed from the list so it can never be chosen as its own target.
        listOfEnemyUnits.Remove(unitToBeThrown);

        // Calculate Ability Damage
        uint damageAmount = CalculateAbilityDamage();

        UnitInstance unitThrowTarget;

        if (listOfEnemyUnits.Count > 0) // When there is a 2nd unit
        {
            unitThrowTarget = listOfEnemyUnits[AceScripter.RandomInt(listOfEnemyUnits.Count)];
        }
        else // There is no 2nd unit
        {
            SendAttackOverrideDamageToEnemy(damageAmount, this.UnitInstance.UnitTypeFinal, unitToBeThrown);
            yield break; // fizzle
        }

        // Where is unit going to land
        List<Vector2i> listOfLandingSpots = AceScripter.GetPositionsThatAreEmpty(unitThrowTarget.Board);
        // Add in it's current position
        listOfLandingSpots.Add(unitToBeThrown.Position);
        // pick closest on the target unit's board
        Vector2i destinationTile = this.AceScripter.PickTileClosestToTarget(listOfLandingSpots, unitThrowTarget.Position, true);

        // VFX
        VisualTaskKragleScript kragle = new VisualTaskKragleScript(this.GetCurrentTaskId(), "vfx_ThrowEnemyAtEnemy");
        kragle.AddParam("caster", this.UnitInstance.Id);
        kragle.AddParam("defender", unitToBeThrown.Id);
        kragle.AddParam("throwTargetUnit",  (unitThrowTarget != null ) ? unitThrowTarget.Id : 0);
        kragle.AddParam("throwTargetTile", new TilePosition((unitThrowTarget != null) ?  unitThrowTarget.Position : new Vector2i(), unitThrowTarget.Board.BoardIndex ) );
        kragle.AddParam("endTile", new TilePosition(destinationTile, unitToBeThrown.Board.BoardIndex) );
        SendVisualTask(kragle);

        // move the unit between the tiles
        this.AceScripter.MoveUnit(unitToBeThrown.Board, unitToBeThrown, destinationTile);
        
        // Main target takes the ability damage * m_damageSplitPct
        damageAmount = (uint)(damageAmount * m_damageSplitPct);
        // The thrown unit takes attack-override damage, while the unit it hit takes ability damage
        // of the same reduced amount.
        SendAttackOverrideDamageToEnemy(damageAmount, this.UnitInstance.UnitTypeFinal, unitToBeThrown); // override

        // pass ability trigger damage
        SendAbilityDamageToEnemy(damageAmount, this.UnitInstance.UnitTypeFinal, unitThrowTarget);
    }

    protected uint CalculateAbilityDamage()
    {
        // Damage of a full attack round: attack damage times number of attacks.
        uint attackDamage = this.UnitInstance.StatsCard.AttackDamageFinal * this.UnitInstance.StatsCard.NumAttacksFinal;
        return attackDamage;
    }


}
