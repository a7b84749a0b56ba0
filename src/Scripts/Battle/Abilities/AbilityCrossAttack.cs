/*
 * Cross-shaped attack that hits the defending unit and every opposing unit adjacent to it. The
 * main target takes the caster's attack damage times its number of attacks through the
 * attack-override damage path. Each splash target takes that amount scaled by SplashRatio as
 * ability damage. The description text shows the main-target amount adjusted by the hit-streak
 * multiplier.
 */
using System.Collections;
using System.Collections.Generic;

public class AbilityCrossAttack : AbilityBase
{
    protected Fx m_splashRatio;

    public AbilityCrossAttack()
        : base()
    {
        m_activationRule = AbilityActivationRule.EnemySameLane;
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);

        // Read once at init and used only to scale damage to the splash targets.
        m_splashRatio = m_metaData.GetFloatVariable("SplashRatio");
    }

    public override string GenerateContextualDescription()
    {
        // E.g. attack damage 10, three attacks and a hit-streak multiplier of 1.2 display 36.
        string strDamageAmount = "" + (uint)((Fx)CalculateAbilityDamage() * GetHitStreakAbilityDamageMultiplier());
        string strDamageColor = GetColorTagForDamageType(UnitInstance.UnitTypeFinal);

        string res = Localization.Instance.Get(m_metaData.StrInBattleDescription,
            "DamageColor", strDamageColor,
            "DamageAmount", strDamageAmount);

        return res;
    }

    protected override IEnumerator MainAbilityAction()
    {
        List<UnitInstance> listOfTargets = AcquireTargets();

        if (listOfTargets.Count == 0)
        {
            yield break;
        }

        // A non-empty list means AcquireTargets found a defending unit, and that unit's id marks
        // the main target, which is excluded from the splash list.
        uint mainTargetUnitId = AceScripter.GetDefendingUnit(this.UnitInstance).Id;
        List<uint> splashTargets = new List<uint>();
        foreach (UnitInstance ui in listOfTargets)
        {
            if (ui.Id != mainTargetUnitId)
            {
                splashTargets.Add(ui.Id);
            }
        }

        var ks = new VisualTaskKragleScript(GetCurrentTaskId(), "vfx_Trample");
        ks.AddParam("caster", m_unitInstance.Id);
        ks.AddParam("defender", mainTargetUnitId);
        ks.AddParam("splashDefenders", splashTargets);
        SendVisualTask(ks);

        foreach (UnitInstance targetUnit in listOfTargets)
        {
            // Recomputed for each target from current stats; a splash target with 30 base damage
            // and ratio 0.5 is sent 15.
            uint abilityDamage = (uint)CalculateAbilityDamage();
            uint finalDamageEnemyTook = 0;
            if (targetUnit.Id == mainTargetUnitId)
            {
                finalDamageEnemyTook = SendAttackOverrideDamageToEnemy(abilityDamage, UnitInstance.UnitTypeFinal, targetUnit);
            }
            else // splash target
            {
                finalDamageEnemyTook = SendAbilityDamageToEnemy((uint)((Fx)abilityDamage * m_splashRatio), UnitInstance.UnitTypeFinal, targetUnit);
            }

            UnityEngine.Debug.Log("Damage Calculation: Base damage " + abilityDamage + " and enemy took " + finalDamageEnemyTook);
        }
    }

    /// <summary>
    /// Damage for one full attack round: final attack damage times the number of attacks cast to
    /// uint.
    /// </summary>
    protected uint CalculateAbilityDamage()
    {
        uint abilityDamage = UnitInstance.StatsCard.AttackDamageFinal * (uint)UnitInstance.StatsCard.NumAttacksFinal;
        return abilityDamage;
    }

    protected List<UnitInstance> AcquireTargets()
    {
        UnitInstance targetUnit = AceScripter.GetDefendingUnit(UnitInstance);
        if (targetUnit == null)
        {
            return new List<UnitInstance>();
        }

        List<UnitInstance> listOfTargets = AceScripter.GetUnitsOnBoard(AceScripter.GetOpposingBoard(UnitInstance));
        // The target itself is appended after the adjacency filter, so it sits at the end of the
        // list.
        listOfTargets = AceScripter.FilterUnitsAdjacentToTarget(listOfTargets, targetUnit);
        listOfTargets.Add(targetUnit);

        return listOfTargets;
    }
}
