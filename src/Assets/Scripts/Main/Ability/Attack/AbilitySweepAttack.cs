/*
 * Hits the unit's current defender and the enemies next to it in the same row with one sweep.
 * AcquireTargets builds the target list from the opposing board. MainAbilityAction sends one
 * visual task naming the main target and the splash targets, then damages each target in turn. The
 * main target takes attack-override damage and the others take ability damage, all sized by
 * CalculateAbilityDamage from the unit's attack stats.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AbilitySweepAttack : AbilityBase
{
    public AbilitySweepAttack()
    {
        m_activationRule = AbilityActivationRule.EnemySameLane;

    }
    
    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
    }

    public override string GenerateContextualDescription()
    {
        // Shows the damage with the hit-streak multiplier applied and truncated to a whole number;
        // for example, 120 * 1.5 shows 180.
        string formatDamage = (string.Empty + (uint)(CalculateAbilityDamage() * GetHitStreakAbilityDamageMultiplier()));
        string colorTag = GetColorTagForDamageType(this.UnitInstance.UnitTypeFinal);

        string returnStr = Localization.Instance.Get(m_metaData.StrInBattleDescription, "DamageColor", colorTag, "DamageAmount", formatDamage);
        return returnStr;
    }

    protected override IEnumerator MainAbilityAction()
    {
        List<UnitInstance> listOfTargets = AcquireTargets();

        if (listOfTargets.Count == 0)
        {
            yield break;
        }

        // Looked up again so the main target can be told apart from the splash targets; the list
        // is not empty here, so a defender exists.
        uint mainTargetUnitId = this.AceScripter.GetDefendingUnit(this.UnitInstance).Id;


        List<uint> splashTargets = new List<uint>();
        foreach (UnitInstance ui in listOfTargets)
        {
            if (ui.Id != mainTargetUnitId)
            {
                splashTargets.Add(ui.Id);
            }
        }

        // Sent before any damage so that one visual covers every hit of this sweep.
        SendVisualTask( new VisualTaskAbilitySweepAttack(this.GetCurrentTaskId(), m_unitInstance.Id, mainTargetUnitId, splashTargets) );

        foreach (UnitInstance targetUnit in listOfTargets)
        {
            uint abilityDamage = CalculateAbilityDamage();
            uint finalDamageEnemyTook = 0;

            if( targetUnit.Id == mainTargetUnitId )
            {
                finalDamageEnemyTook = SendAttackOverrideDamageToEnemy(abilityDamage, this.UnitInstance.UnitTypeFinal, targetUnit );
            }
            else
            {
                finalDamageEnemyTook = SendAbilityDamageToEnemy(abilityDamage, this.UnitInstance.UnitTypeFinal, targetUnit);
            }

            Debug.Log("Damage Calculation: Base damage " + abilityDamage + " and enemy took " + finalDamageEnemyTook);
        }
    }
    
    protected uint CalculateAbilityDamage()
    {
        // Damage of a full attack round; for example, 40 attack damage and 3 attacks give 120.
        uint attackDamage = this.UnitInstance.StatsCard.AttackDamageFinal * this.UnitInstance.StatsCard.NumAttacksFinal;
        return attackDamage;
    }

    protected List<UnitInstance> AcquireTargets()
    {
        UnitInstance mainTarget = this.AceScripter.GetDefendingUnit(this.UnitInstance);

        //If there's no main target, we're done
        if (mainTarget == null)
        {
            // An empty list makes MainAbilityAction stop with no visuals and no damage.
            return new List<UnitInstance>();
        }

        List<UnitInstance> listValidUnits = new List<UnitInstance>();

        BattleBoard boardOfTargets = this.AceScripter.GetOpposingBoard( this.UnitInstance );

        listValidUnits = this.AceScripter.GetUnitsOnBoard(boardOfTargets);

        // filter out units that are not adjacent to target
        listValidUnits = this.AceScripter.FilterUnitsAdjacentToTarget(listValidUnits, mainTarget);
        
        // filter out units that are not in the same row as target
        listValidUnits = this.AceScripter.FilterUnitsInSameRow(listValidUnits, mainTarget.Position.y);

        // The main target is added after both filters, so the returned list always contains it
        // when a defender exists.
        listValidUnits.Add(mainTarget);
        return listValidUnits;
    }

    

}
