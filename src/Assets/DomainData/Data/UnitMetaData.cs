/*
 * Holds one unit type's static definition and turns it into UnitStatsCard instances. A card is
 * built either from a level, interpolating health and attack linearly between base and cap values,
 * or from a target power level. In that case base health and attack are rescaled so their combined
 * strength matches the target, optionally adjusted for a strength tier. Experience values are
 * delegated to GameConstants with this unit's curve, while fodder and sell values scale by level.
 * Clone produces a copy with fresh ability and descriptor lists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UnitMetaData 
{
    private string m_metaId;
    private uint m_cardNumber;
    private string m_strDisplayName;
    private string m_strSubName;
    private string m_portraitSpriteName;
    private string m_foilPortraitName;
    private string m_minigameStyle;
    private DamageType m_unitType;
    private uint m_rarity;
    private uint m_teamCost;
    private bool m_isBasic;
    private bool m_isMaterial;
    /// <summary>
    /// Only MaxLevelXp reads this; level-based stat interpolation clamps levels on its own to
    /// 1..100.
    /// </summary>
    private uint m_maxLevel;
    private uint m_maxHealthBase;
    /// <summary>
    /// Health at the top of the level range; level-based cards interpolate from MaxHealthBase
    /// toward it.
    /// </summary>
    private uint m_maxHealthCap;
    private uint m_attackDamageBase;
    private uint m_attackDamageCap;
    private uint m_numAttacks;
    private bool m_canAttack;
    private Fx m_actionSpeed;
    private List<string> m_abilities;
    private List<string> m_descriptors;
    private uint m_fodderXp;
    private uint m_sellValue;
    private uint m_levelCurveXp;

	/// <summary>
	/// The defaults give a basic, attacking unit with one attack, action speed one and max level
	/// 99; StrDisplayName is not set here and stays null until assigned.
	/// </summary>
	public UnitMetaData()
	{
        m_metaId = string.Empty;
        m_cardNumber = 0;
        m_strSubName = string.Empty;
        m_portraitSpriteName = string.Empty;
        m_foilPortraitName = string.Empty;
        m_minigameStyle = string.Empty;
        m_unitType = DamageType.None;
        m_rarity = 0;
        m_teamCost = 0;
        m_isBasic = true;
        m_isMaterial = false;
        m_maxHealthBase = 0;
        m_maxHealthCap = 0;
        m_attackDamageBase = 0;
        m_attackDamageCap = 0;
        m_maxLevel = 99;
        m_actionSpeed = Fx.One;
        m_canAttack = true;
        m_numAttacks = 1;
        m_abilities = new  List<string>();
        m_descriptors = new  List<string>();
        m_fodderXp = 0;
        m_sellValue = 0;
        m_levelCurveXp = 0;
	}

    //------------------------------------
    //  Data Members
    //------------------------------------
	public string MetaId
	{
		get { return m_metaId; }
		set { m_metaId = value; }
	}

    /// <summary>
    /// This is the number displayed on the front of the card identifying the card number within this set.
    /// </summary>
    public uint CardNumber
    {
        get { return m_cardNumber; }
        set { m_cardNumber = value; }
    }

    public string StrDisplayName
    {
        get { return m_strDisplayName; }
        set { m_strDisplayName = value; }
    }

    public string StrSubName
    {
        get { return m_strSubName; }
        set { m_strSubName = value; }
    }

    public string PortraitSpriteName
    {
        get { return m_portraitSpriteName; }
        set { m_portraitSpriteName = value; }
    }

    public string FoilPortraitName
    {
        get { return m_foilPortraitName; }
        set { m_foilPortraitName = value; }
    }

    public string MinigameStyle
    {
        get { return m_minigameStyle; }
        set { m_minigameStyle = value; }
    }

    public DamageType UnitType
    {
        get { return m_unitType; }
        set { m_unitType = value; }
    }

	public uint Rarity
	{
		get { return m_rarity; }
		set { m_rarity = value; }
	}

    public uint TeamCost
    {
        get { return m_teamCost; }
        set { m_teamCost = value; }
    }

    public bool IsBasic
    {
        get { return m_isBasic; }
        set { m_isBasic = value; }
    }

    public bool IsMaterial
    {
        get { return m_isMaterial; }
        set { m_isMaterial = value; }
    }

    public uint MaxLevel
    {
        get { return m_maxLevel; }
        set { m_maxLevel = value; }
    }

    public uint MaxHealthBase
    {
        get { return m_maxHealthBase; }
        set { m_maxHealthBase = value; }
    }

    public uint MaxHealthCap
    {
        get { return m_maxHealthCap; }
        set { m_maxHealthCap = value; }
    }

    public uint AttackDamageBase
    {
        get { return m_attackDamageBase; }
        set { m_attackDamageBase = value; }
    }

    public uint AttackDamageCap
    {
        get { return m_attackDamageCap; }
        set { m_attackDamageCap = value; }
    }

    /// <summary>
    /// The base value for how many attack strikes the unit will perform,
    /// before taking in to account stacking cards or other modifiers.
    /// </summary>
    public uint NumAttacks
    {
        get { return m_numAttacks; }
        set { m_numAttacks = value; }
    }

    public Fx ActionSpeed
    {
        get { return m_actionSpeed;}
        set { m_actionSpeed = value; }
    }

    public bool CanAttack
    {
        get { return m_canAttack; }
        set { m_canAttack = value; }
    }

    /// <summary>
    /// The setter stores the caller's list reference, so the caller's later edits show through;
    /// Clone copies the list instead.
    /// </summary>
    public List<string> Abilities
    {
        get{ return m_abilities; }
        set{ m_abilities = value; }
    }

    public List<string> Descriptors
    {
        get{ return m_descriptors; }
        set{ m_descriptors = value; }
    }

    public uint FodderXp
    {
        get { return m_fodderXp; }
        set { m_fodderXp = value; }
    }

    public uint SellValue
    {
        get { return m_sellValue; }
        set { m_sellValue = value; }
    }

    public uint LevelCurveXp
    {
        get { return m_levelCurveXp; }
        set { m_levelCurveXp = value; }
    }

    /// <summary>
    /// Total experience to reach MaxLevel on this unit's curve, recomputed on each read.
    /// </summary>
    public uint MaxLevelXp
    {
        get
        {
            return GameConstants.CalculateTotalXpForUnitLevel(m_maxLevel, m_levelCurveXp);
        }
    }
    //------------------------------------
    //  Public Functions
    //------------------------------------
    public UnitStatsCard CreateStatsCardByUnitLevel(uint level)
    {
        // Level is stored as given, while health and attack use the level clamped to 1..100; the
        // power level is then computed by BattleConstants from the finished card.
        UnitStatsCard stats = CreateStatsCardShared();
        stats.Level = level;
        stats.MaxHealthBase = GetMaxHealthAtLevel(level);
        stats.AttackDamageBase = GetAttackDamageAtLevel(level);
        stats.UntieredPowerLevel = BattleConstants.CalculatePowerLevelFinal(stats);
        return stats;
    }

    public UnitStatsCard CreateStatsCardByPowerLevel(uint powerLevel)
    {
        // Without a tier, the tier argument is ignored: the power level is used unscaled and the
        // health-to-attack ratio stays one.
        return CreateStatsCardByPowerLevel(powerLevel, UnitStrengthTier.Minion, false);
    }

    public UnitStatsCard CreateStatsCardByPowerLevel(uint powerLevel, UnitStrengthTier tier)
    {
        // With a tier, both the power level and the health-to-attack ratio are adjusted for it.
        return CreateStatsCardByPowerLevel(powerLevel, tier, true);
    }


    private UnitStatsCard CreateStatsCardByPowerLevel(uint powerLevel, UnitStrengthTier tier, bool scalePowerLevelByTier)
    {
        UnitStatsCard stats = CreateStatsCardShared();

        uint finalPowerLevel = powerLevel;
        if(scalePowerLevelByTier)
        {
            finalPowerLevel = BattleConstants.ModifyPowerLevelByTier(powerLevel, tier);
        }

        Fx healthToAttackRatio = Fx.One;
        if(scalePowerLevelByTier)
        {
            healthToAttackRatio = BattleConstants.GetHealthToAttackRatioModifierForStrengthTier(tier);
        }

        // Base health is weighted by the tier ratio, has a half added before conversion, and never
        // drops below one.
        uint baseMaxHealth = (uint)MathUtil.Max((Fx)m_maxHealthBase * healthToAttackRatio + Fx.Half, (Fx)1);
        uint baseAttackDamage = m_attackDamageBase;
        // Combined base strength is health × attack × attack count × action speed; for example,
        // 100 health and 25 attack with one attack at speed 1 gives 2500.
        Fx totalPowerLevelBase = Fx.FromUint(baseMaxHealth * baseAttackDamage * m_numAttacks) * m_actionSpeed;

        Fx linearMult = Fx.Zero;
        // A zero base (for example, zero attack) leaves the multiplier at zero, so both stats fall
        // to the floor of one below.
        if(totalPowerLevelBase > (Fx)0)
        {
            // Scaling both health and attack by linearMult multiplies the combined strength by its
            // square, which lands on the target power level squared. For power 100, sqrt(2500) =
            // 50 gives a multiplier of 2, so health is 200 and attack 50, and 200 × 50 = 100².
            linearMult = Fx.FromUint(finalPowerLevel) / MathUtil.Sqrt(totalPowerLevelBase);
        }

        stats.MaxHealthBase = (uint)MathUtil.Max(Fx.One,Fx.FromUint(baseMaxHealth) * linearMult + Fx.Half);
        stats.AttackDamageBase = (uint)MathUtil.Max(Fx.One, Fx.FromUint(baseAttackDamage) * linearMult + Fx.Half);

        // NOTE: we set the power level in the stats card to the base power level... that way if the user stacks other awakened
        //  units in, the level gets modified by the awakened unit undoing the strength multiplier in order to come up with the benefit from
        //  the additional unit.
        stats.UntieredPowerLevel = powerLevel;

        return stats;
    }

    private UnitStatsCard CreateStatsCardShared()
    {
        // Health and attack start at 1 and are overwritten by both callers, but Level is only
        // overwritten on the level-based path; the other fields copy the template unchanged.
        UnitStatsCard stats = new UnitStatsCard();
        stats.Level = 1;
        stats.MaxHealthBase = 1;
        stats.AttackDamageBase = 1;
        stats.NumAttacksBase = m_numAttacks;
        stats.ActionSpeedBase = m_actionSpeed;
        stats.UnitTypeBase = m_unitType;
        stats.CanAttackBase = m_canAttack;
        return stats;
    }

    /// <summary>
    /// Based on the passed in level, will linearly scale the unit stats based on the pre-set cap of the unit.   Not meant for AP Calculations.
    /// This function will use a linear equation from 1-99 based on the profile.
    /// </summary>
    private uint GetMaxHealthAtLevel(uint level)
    {
        //  Clamp
        uint tempLevel = (level > 100) ? 100 : level;
        if(tempLevel < 1) { tempLevel = 1; }

        // Level 1 returns the base and level 100 the cap. The offset is multiplied before the
        // integer division: base 100, cap 1090, level 50 gives 990 × 49 / 99 = 490, so 590.
        uint dh = (m_maxHealthCap - m_maxHealthBase);
        return (m_maxHealthBase + (dh * (tempLevel - 1)) / (99));
    }

    /// <summary>
    /// Based on the passed in level, will linearly scale the unit stats based on the pre-set cap of the unit.   Not meant for AP Calculations.
    /// This function will use a linear equation from 1-99 based on the profile.
    /// </summary>
    private uint GetAttackDamageAtLevel(uint level)
    {
        //  Clamp
        uint tempLevel = (level > 100) ? 100 : level;
        if(tempLevel < 1) { tempLevel = 1; }

        // Same interpolation for attack: base 10, cap 208, level 50 gives 10 + 198 × 49 / 99 =
        // 108.
        uint dh = (m_attackDamageCap - m_attackDamageBase);
        return (m_attackDamageBase + (dh * (tempLevel - 1)) / (99));
    }

    public uint CalculateLevelFromExperience(uint totalExperience)
    {
        // Delegates to GameConstants with this unit's curve value, the inverse direction of
        // CalculateExperienceForLevel.
        return GameConstants.CalculateUnitLevelFromTotalXp(totalExperience, m_levelCurveXp);
    }

    public uint CalculateExperienceForLevel(uint targetLevel)
    {
        return GameConstants.CalculateTotalXpForUnitLevel(targetLevel, m_levelCurveXp);
    }


    public uint GetFodderXpAtLevel(uint level)
    {
        // Linear in level: a fodder rate of 20 at level 5 gives 100, and level 0 gives 0.
        return m_fodderXp * level;
    }

    public long GetSellValueAtLevel(uint level)
    {
        // Sell value grows linearly with level in the same way as fodder XP.
        return m_sellValue * level;
    }

    public UnitMetaData Clone()
    {
        // Private fields are set directly through an object initializer, which is allowed inside
        // the same class. The two lists are copied, so changing the clone's abilities or
        // descriptors leaves this instance alone; their elements are strings and need no copy.
        return new UnitMetaData
        {
            m_metaId                = m_metaId,
            m_cardNumber            = m_cardNumber,
            m_strDisplayName        = m_strDisplayName,
            m_strSubName            = m_strSubName,
            m_portraitSpriteName    = m_portraitSpriteName,
            m_foilPortraitName      = m_foilPortraitName,
            m_minigameStyle         = m_minigameStyle,
            m_unitType              = m_unitType,
            m_rarity                = m_rarity,
            m_teamCost              = m_teamCost,
            m_isBasic               = m_isBasic,
            m_isMaterial            = m_isMaterial,
            m_maxLevel              = m_maxLevel,
            m_maxHealthBase         = m_maxHealthBase,
            m_maxHealthCap          = m_maxHealthCap,
            m_attackDamageBase      = m_attackDamageBase,
            m_attackDamageCap       = m_attackDamageCap,
            m_numAttacks            = m_numAttacks,
            m_canAttack             = m_canAttack,
            m_actionSpeed           = m_actionSpeed,
            m_abilities             = new List<string>(m_abilities),
            m_descriptors           = new List<string>(m_descriptors),
            m_fodderXp              = m_fodderXp,
            m_sellValue             = m_sellValue,
            m_levelCurveXp          = m_levelCurveXp,
        };
    }
}
