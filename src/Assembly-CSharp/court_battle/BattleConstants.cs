using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleConstants
{
    /// <summary>
    /// Also returned as the Boss health-to-attack modifier, so changing this value changes that
    /// modifier too.
    /// </summary>
    public const float ATBTimeScale = 2.5f;

    // The Feedback type is used to color text
    public enum FeedbackType
    {
        Error,
        Notice
    };

    public const string StrFeedbackCommandQueued = "strFeedbackCommandQueued";
    public const string StrFeedbackMessageAttackNotReady = "strFeedbackUnitNotReady";
    public const string StrFeedbackMessageAttackNoTarget = "strFeedbackNoAttackTarget";
    public const string StrFeedbackMessageCannotAttack = "strFeedbackCannotAttack";
    public const string StrFeedbackMessageCannotMove = "strFeedbackCannotMove";
    public const string StrFeedbackMessageAbilityNoAP = "strFeedbackAbilityNoAP";
    public const string StrFeedbackMessageAbilityNoSuper = "strFeedbackAbilityNoSuper";
    public const string StrFeedbackMessageAbilityNoUses = "strFeedbackAbilityNoUses";
    public const string StrFeedbackMessageParalyzed = "strFeedbackParalyzed";
    public const string StrFeedbackMessageAbilityNoCharge = "strFeedbackAbilityNoCharge";
    public const string StrFeedbackMessageAbilityNoStreak = "strFeedbackAbilityNoStreak";
    public const string StrFeedbackMessageAbilityNoTarget = "strFeedbackAbilityNoTarget";
    public const string StrFeedbackMessageMoveNoAP = "strFeedbackMoveNoAP";


    // For now, simply statically define these values we may not want (well... not have) these be in the DB

    // Fixed simulation time step
    public static Fx TickDT
    {
        // 1 / 0.0390625 = 25.6 simulation ticks per second. A new Fx is built on every read.
        get { return Fx.FromFloat(0.0390625f); }
    }

    // added to support ability bonuses
    public const uint StatsLevelCap = 100;

    // number of visible rows of this code.  
    //NOTE - if you change this, you will have to adjust art (bottom row) and some board state code
    public const uint VisibleBoardRows = 3;
    public const uint VisibleBoardCols = 3;
    
    public static readonly Fx AIAbilityInitialChargeMax = Fx.FromFloat(0.75f);
    
    // Original ArmorRegenStreakTime
    public static readonly Fx ArmorRegenDelay = Fx.FromFloat(5.0f);

    // Intensity of the Haste effect token
    public static readonly Fx HasteIntensity = Fx.FromFloat(1.0f);

    // Number returned by safeInfinity
    public const uint SafeInfinity = 2000000000;

    // Amount of time the unit card holds to trigger an attack
    // A value of 0.3f has the same feel as 0.7f since we have one frame of latency.
    public const float UnitCardInitialAttackTime = 0.7f;

    // Amount of time required to hold the button down for the second time in succession for a repeat attack
    public const float UnitCardRepeatAttackTime = 0.7f;
    // Good Range for Attack
    public const float UnitCardAttackGoodTime = 0.25f;
    // Perfect Range for Attack
    public const float UnitCardAttackPerfectTime = 0.075f;
    // Shortest press time allowed to activate the button
    public const float UnitCardAttackMinTime = 0.0375f;

    // Amount of time to pause after a unit is ready but no action choosen
    public const float BriefPauseTimeOnReady = 1.2f;
    // Amount of time to pause after a unit performs an action
    public const float BriefPauseTimeAfterAction = 0.7f;

    // delay between waves
    public const float BriefPauseTimeOnNewWave = 1.2f;

    // Value returned when no target tile is available
    private static Vector2i s_NullVector2i = new Vector2i(-1, -1);
    /// <summary>
    /// (-1, -1) fails IsWithinBounds, so GetTile returns null and GetUnitIdOnTile returns 0 for it.
    /// </summary>
    public static Vector2i NullVector2i { get { return s_NullVector2i; } }

    // Crit Streaks
    public const uint CritMaxStreak = 999999; // Max limit to prevent rolling over 

    // Streak Tick value
    public const int CritStreakOnGood = 1;
    public const int CritStreakOnPerfect = 2;
    public const uint BonusDamageMultiplierOnGood = 0;
    public const uint BonusDamageMultiplierOnPerfect = 100;

    // Crit Streak Levels
    public const uint CritStreakPerBreakpoint = 10;
    public const uint BonusDamageMultPerBreakpoint = 10; // Bonus will be per hit

    public const int BonusAbilityDamageToArmor = 100; // Equal damage to ArmorHealth

    // Streak needed for the full prismatic bonus
    public const int PrismaticStreakForMaxBonus = 100;

    // Calculates a multiplier based on the critical streak.
    public static uint CalculateCriticalMultiplier(uint critStreak)
    {
        uint bonusMult = 0;
        // Integer division drops partial breakpoints. Streak 25 gives 25 / 10 = 2, times 10 = 20.
        // Streaks 0 to 9 give 0, and CritMaxStreak gives 99990.
        bonusMult = (critStreak / CritStreakPerBreakpoint) * BonusDamageMultPerBreakpoint;

        return bonusMult;
    }

    // Streak values at which each visual streak tier begins
    public static int[] HitStreakVisualBreakpoints = { 0, 10, 20, 30 };

    // This number of points gained per attack.
    public static readonly Fx SuperPointsGainedOnHit = Fx.FromFloat(1.0f);

    // allowed super points to be banked
    public static readonly Fx MaxSuperPoints = Fx.FromFloat(3.0f);

    public static readonly Fx SuperPointsPerSegment = Fx.FromFloat(1.0f);

    // How much bonus super points are gaining based on critical tier
    public static readonly Fx SuperPointsMultiplierOnCrit = Fx.FromFloat(1.5f);

    // This is the minimum decrease of super-attack speed per unit. (if we have 1-10, then it's 10%)
    public static readonly Fx FewerUnitsSuperChargeTax = Fx.FromFloat(0.1f);

    // amount of penalty to Hit streak on miss
    public static readonly Fx HitStreakMissPenalty = Fx.FromFloat(1f);

    // Range of the prismatic bonus
    public static readonly Fx PrismaticBonusMin = Fx.FromFloat(0.5f);
    public static readonly Fx PrismaticBonusMax = Fx.FromFloat(1f);

    /// <summary>
    /// Tiers outside 0 to 3 fall back to 1, the same as tier 0.
    /// </summary>
    public static Fx CalculateSuperPointsMultiplierFromStreakTier(int streakTier)
    {
        switch (streakTier)
        {
            case 0:
                return Fx.One;
            case 1:
                return Fx.FromFloat(1.2f);
            case 2:
                return Fx.FromFloat(1.4f);
            case 3:
                return Fx.FromFloat(1.6f);
            default:
                return Fx.One;
        }
    }

    /// <summary>
    /// Currently yields exactly CalculateCriticalMultiplier's value.
    /// </summary>
    public static uint CalculateStreakAbilityMultiplier(uint critStreak)
    {
        return BattleConstants.CalculateCriticalMultiplier(critStreak);
    }

    /// <summary>
    /// Get my current tier based on my current streak value
    /// </summary>
    /// <param name="critStreak">My current streak value</param>
    /// <returns>My current tier</returns>
    public static int CalculateTierForHitStreak(uint critStreak)
    {
        int ret = 0;
        // Returns the highest index whose breakpoint is at most the streak and stops at the first
        // larger one, so the array must stay ascending. Streak 25 gives tier 2, and 30 or more
        // gives tier 3.
        for (int i = 0; i < BattleConstants.HitStreakVisualBreakpoints.Length; ++i)
        {
            if (critStreak >= BattleConstants.HitStreakVisualBreakpoints[i])
            {
                ret = i;
            }
            else
            {
                break;
            }
        }
        return ret;
    }

    /// <summary>
    /// Streaks above 120 are capped, so the scale is 0.8^((streak + 120) / 30). Streak 0 gives
    /// 0.8^4 ≈ 0.41, and 120 or more gives 0.8^8 ≈ 0.17. The scale only shrinks as the streak
    /// grows.
    /// </summary>
    public static float CalculateCriticalWindowScale(uint critStreak)
    {
        float streakCalc = critStreak;

        float multiplyingFactor = 30f;
        float offset = 120f;
        float multiplier = 0.8f;
        float streakCrunch = 120f;

        if (streakCalc > streakCrunch)
        {
            streakCalc = streakCrunch;
        }

        streakCalc += offset;

        float sizeModifier = Mathf.Pow(multiplier, streakCalc / multiplyingFactor);

        return sizeModifier;
    }

    /// <summary>
    /// Unknown tiers get a modifier of 1.
    /// </summary>
    public static Fx GetPowerLevelModifierForStrengthTier(UnitStrengthTier tier)
    {
        switch (tier)
        {
            case UnitStrengthTier.Trivial:
                return Fx.FromFloat(0.4f);
            case UnitStrengthTier.Normal:
                return Fx.FromFloat(0.85f);
            case UnitStrengthTier.Elite:
                return Fx.FromFloat(1.5f);
            case UnitStrengthTier.Boss:
                return Fx.FromFloat(1.75f);
            default:
                return Fx.One;
        }
    }

    /// <summary>
    /// Unknown tiers get 1. Boss is tied to ATBTimeScale (2.5) rather than its own literal.
    /// </summary>
    public static Fx GetHealthToAttackRatioModifierForStrengthTier(UnitStrengthTier tier)
    {
        switch (tier)
        {
            case UnitStrengthTier.Trivial:
                return Fx.FromFloat(0.5f);
            case UnitStrengthTier.Normal:
                return Fx.FromFloat(0.8f);
            case UnitStrengthTier.Elite:
                return Fx.FromFloat(2.0f);
            case UnitStrengthTier.Boss:
                return Fx.FromFloat(ATBTimeScale);
            default:
                return Fx.One;
        }
    }

    public static uint ModifyPowerLevelByTier(uint untieredPowerLevel, UnitStrengthTier tier)
    {
        Fx modifiedPowerLevel = (GetPowerLevelModifierForStrengthTier(tier) * untieredPowerLevel);
        // Fx.Half is added before converting: 10 at Normal gives 8.5 + 0.5 = 9. Mathf.Max keeps
        // the result at least 1, so a small level under the Trivial 0.4 modifier never becomes 0.
        return (uint)Mathf.Max(1, (int)(modifiedPowerLevel + Fx.Half));
    }

    public static uint CalculatePowerLevelBase(UnitStatsCard usc)
    {
        // Power level is the geometric mean of health and DPS: health 400 and DPS 25 give
        // sqrt(10000) = 100.
        uint powerLevel = (uint)MathUtil.Sqrt(Fx.FromInt((int)usc.MaxHealthBase) * usc.DPSBase);
        return powerLevel;
    }

    public static uint CalculatePowerLevelFinal(UnitStatsCard usc)
    {
        // Same geometric mean, taken over the final stats instead of the base ones.
        uint powerLevel = (uint)MathUtil.Sqrt(usc.MaxHealthFinal * usc.DPSFinal);
        return powerLevel;
    }

    // Values for the charges system.
    public static readonly Fx InitialCharges = Fx.FromFloat(5);
    public static readonly Fx TimePerChargeInSeconds = Fx.FromFloat(1.5f);
    public static readonly Fx MaxCharges = Fx.FromFloat(5f);

    public static readonly Fx ChargeGainPerStandardUnitInterval = Fx.FromFloat(0.5f);
    public static readonly Fx StandardUnitInterval_ForChargeSystem = Fx.FromFloat(4.0f);

    // May be earned or modified as a result of the des going into game
    public static readonly Fx ChargeGainMultiplierFromEnemySuperEffective = Fx.FromFloat(2.0f);
    public static readonly Fx ChargeGainMultiplierFromEnemyNotEffective = Fx.FromFloat(0.5f);

    // this is a player variable, so we have to track it in here, but likely be influenced by tech state.
    public static readonly Fx ChargeGainMultiplierFromPlayerSuperEffective = Fx.FromFloat(0.0f);
    public static readonly Fx ChargeGainMultiplierFromPlayerNotEffective = Fx.FromFloat(0.0f);



    // Max initial ATB as a percent of the max, initial ATB times out periodically ***This is not currently implemented*** The idea here was to offer teams with faster units an initial advantage
    public static readonly Fx ATBMaxStartPct = Fx.FromFloat(0.75f);
    
    // outcome of comparing two types of sections
    public static TypeEffectiveness GetTypeEffectiveness(DamageType attackerType, DamageType defenderType)
    {
        // Matching types are NotEffective, except None against None, which falls through to
        // Normal.
        if (attackerType == defenderType && attackerType != DamageType.None)
        {
            return TypeEffectiveness.NotEffective;
        }

        // None is never effective against either type of super effective
        bool alternatelySuperEffective = false;

        // Fire beats Nature, Nature beats Water and Water beats Fire, while Dark and Light each
        // beat the other. Only matching types yield NotEffective, and a None attacker is always
        // Normal.
        switch (attackerType)
        {
            case DamageType.None:
                return TypeEffectiveness.Normal;

            case DamageType.Fire:
                alternatelySuperEffective = (defenderType == DamageType.Nature);
                break;

            case DamageType.Nature:
                alternatelySuperEffective = (defenderType == DamageType.Water);
                break;

            case DamageType.Water:
                alternatelySuperEffective = (defenderType == DamageType.Fire);
                break;

            case DamageType.Dark:
                alternatelySuperEffective = (defenderType == DamageType.Light);
                break;

            case DamageType.Light:
                alternatelySuperEffective = (defenderType == DamageType.Dark);
                break;

            default:
                alternatelySuperEffective = false;
                break;
        }

        if (alternatelySuperEffective)
        {
            return TypeEffectiveness.SuperEffective;
        }

        return TypeEffectiveness.Normal;
    }

    #region UI
    // Load any additional simulation constants from data scripts
    public static void LoadConstsFromJson(Dictionary<string, object> jsonData)
    {
    }

    public static Color GetTypeColor(DamageType type)
    {
        switch (type)
        {
            case DamageType.None:
                return Color.white;

            case DamageType.Fire:
                return new Color(0.91f, 0.34f, 0.12f);

            case DamageType.Nature:
                return new Color(0.36f, 0.96f, 0.15f);

            case DamageType.Water:
                return new Color(0.22f, 0.81f, 1f);

            case DamageType.Dark:
                return new Color(0.3f, 0f, 0.6f);

            case DamageType.Light:
                return new Color(1f, 1f, 0.74f);

            default:
                return Color.white;
        }
    }
    #endregion
} // BattleConstants
