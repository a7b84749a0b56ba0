using System.Collections.Generic;

/// <summary>
/// Holds base stats, temporary modifiers, and final stats derived from them. Setting a base
/// property recomputes the finals at once. Setting a modifier does not, so call RecomputeFinalStats
/// after changing modifiers.
/// </summary>
public class UnitStatsCard
{
    private uint m_level;
    private uint m_untieredPowerLevel;
    private UnitStrengthTier m_strengthTier;
    private List<string> m_traits;
    private bool m_shiny;
    private bool m_helper;
    private bool m_undying;

    private uint m_maxHealthBase;
    private uint m_attackDamageBase;
    private uint m_numAttacksBase;
    private Fx m_actionSpeedBase;
    private DamageType m_unitTypeBase;
    private bool m_canAttackBase;

    private Fx m_actionSpeedBonusPct;
    private Fx m_attackMultiplier;
    private DamageType m_unitTypeModifier;
    private bool m_canAttackModifier;
    private bool m_canMoveModifier;
    private bool m_canAbilityModifier;
    private uint m_armorAmount;
    private uint m_barrierAmount;
    private Fx m_hasteMeterAmount;
    private bool m_hasDOT;
    private bool m_isFlying;

    private uint m_maxHealthFinal;
    private uint m_attackDamageFinal;
    private uint m_numAttacksFinal;
    private Fx m_actionSpeedFinal;
    private Fx m_dpsFinal;
    private DamageType m_unitTypeFinal;
    private bool m_canAttackFinal;
    private bool m_canMoveFinal;
    private bool m_canAbilityFinal;
    private Fx m_moveCostFinal;

    public UnitStatsCard()
    {
        m_traits = new List<string>();
        m_strengthTier = UnitStrengthTier.Normal;
        m_canAttackBase = true;
        m_actionSpeedBase = Fx.Zero;
        m_unitTypeBase = DamageType.None;
        // Modifiers must be reset before recomputing. Left at their false defaults,
        // CanAttackFinal, CanMoveFinal and CanAbilityFinal would all start out false.
        ClearModifiers();
        RecomputeFinalStats();
    }

    public uint Level { get { return m_level; } set { m_level = value; } }
    public uint UntieredPowerLevel { get { return m_untieredPowerLevel; } set { m_untieredPowerLevel = value; } }
    public UnitStrengthTier StrengthTier { get { return m_strengthTier; } set { m_strengthTier = value; } }
    public List<string> Traits { get { return m_traits; } }
    public bool Shiny { get { return m_shiny; } set { m_shiny = value; } }
    public bool Helper { get { return m_helper; } set { m_helper = value; } }
    public bool Undying { get { return m_undying; } set { m_undying = value; } }

    public uint MaxHealthBase { get { return m_maxHealthBase; } set { m_maxHealthBase = value; RecomputeFinalStats(); } }
    public uint AttackDamageBase { get { return m_attackDamageBase; } set { m_attackDamageBase = value; RecomputeFinalStats(); } }
    public uint NumAttacksBase { get { return m_numAttacksBase; } set { m_numAttacksBase = value; RecomputeFinalStats(); } }
    public Fx ActionSpeedBase { get { return m_actionSpeedBase; } set { m_actionSpeedBase = value; RecomputeFinalStats(); } }
    public DamageType UnitTypeBase { get { return m_unitTypeBase; } set { m_unitTypeBase = value; RecomputeFinalStats(); } }
    public bool CanAttackBase { get { return m_canAttackBase; } set { m_canAttackBase = value; RecomputeFinalStats(); } }
    /// <summary>
    /// Computed on each read from base values only, and the speed bonus is ignored. For example, 10
    /// damage × 2 attacks × speed 1.5 gives 30.
    /// </summary>
    public Fx DPSBase { get { return (Fx)m_attackDamageBase * m_numAttacksBase * m_actionSpeedBase; } }

    /// <summary>
    /// These setters store the value only; the final stats stay stale until RecomputeFinalStats
    /// runs.
    /// </summary>
    public Fx ActionSpeedBonusPct { get { return m_actionSpeedBonusPct; } set { m_actionSpeedBonusPct = value; } }
    public Fx AttackMultiplier { get { return m_attackMultiplier; } set { m_attackMultiplier = value; } }
    public DamageType UnitTypeModifier { get { return m_unitTypeModifier; } set { m_unitTypeModifier = value; } }
    public bool CanAttackModifier { get { return m_canAttackModifier; } set { m_canAttackModifier = value; } }
    public bool CanMoveModifier { get { return m_canMoveModifier; } set { m_canMoveModifier = value; } }
    public bool CanAbilityModifier { get { return m_canAbilityModifier; } set { m_canAbilityModifier = value; } }
    public uint ArmorAmount { get { return m_armorAmount; } set { m_armorAmount = value; } }
    public uint BarrierAmount { get { return m_barrierAmount; } set { m_barrierAmount = value; } }
    public Fx HasteMeterAmount { get { return m_hasteMeterAmount; } set { m_hasteMeterAmount = value; } }
    public bool HasDOT { get { return m_hasDOT; } set { m_hasDOT = value; } }
    public bool IsFlying { get { return m_isFlying; } set { m_isFlying = value; } }

    public uint MaxHealthFinal { get { return m_maxHealthFinal; } }
    public uint AttackDamageFinal { get { return m_attackDamageFinal; } }
    public uint NumAttacksFinal { get { return m_numAttacksFinal; } }
    public Fx ActionSpeedFinal { get { return m_actionSpeedFinal; } }
    public Fx DPSFinal { get { return m_dpsFinal; } }
    public DamageType UnitTypeFinal { get { return m_unitTypeFinal; } }
    public bool CanAttackFinal { get { return m_canAttackFinal; } }
    public bool CanMoveFinal { get { return m_canMoveFinal; } }
    public bool CanAbilityFinal { get { return m_canAbilityFinal; } }
    public Fx MoveCostFinal { get { return m_moveCostFinal; } }

    /// <summary>
    /// Resets every modifier to neutral: bonus 0, multiplier 1, and all permissions true. This does
    /// not recompute the final stats.
    /// </summary>
    public void ClearModifiers()
    {
        m_actionSpeedBonusPct = Fx.Zero;
        m_attackMultiplier = Fx.One;
        m_unitTypeModifier = DamageType.None;
        m_canAttackModifier = true;
        m_canMoveModifier = true;
        m_canAbilityModifier = true;
        m_armorAmount = 0;
        m_barrierAmount = 0;
        m_hasteMeterAmount = Fx.Zero;
        m_hasDOT = false;
        m_isFlying = false;
    }

    public void RecomputeFinalStats()
    {
        m_maxHealthFinal = m_maxHealthBase;
        m_attackDamageFinal = m_attackDamageBase;
        m_numAttacksFinal = m_numAttacksBase;
        // The bonus is a fraction added to one. A base speed of 2 with a bonus of 0.5 gives 2 ×
        // 1.5 = 3.
        m_actionSpeedFinal = m_actionSpeedBase * (Fx.One + m_actionSpeedBonusPct);
        m_dpsFinal = (Fx)m_attackDamageFinal * m_numAttacksFinal * m_actionSpeedFinal;
        // A modifier other than None replaces the base type outright.
        m_unitTypeFinal = m_unitTypeModifier != DamageType.None ? m_unitTypeModifier : m_unitTypeBase;
        m_canAttackFinal = m_canAttackBase && m_canAttackModifier;
        m_canMoveFinal = m_canMoveModifier;
        m_canAbilityFinal = m_canAbilityModifier;
        // Always one here, regardless of base values or modifiers.
        m_moveCostFinal = Fx.One;
    }

    /// <summary>
    /// Mixes the final stats, not the base ones, so RecomputeFinalStats must run after any change
    /// to a modifier. The order of fields and traits affects the result, and adding or reordering
    /// any line changes every hash.
    /// </summary>
    public SyncHash GetSyncHash()
    {
        SyncHash hash = new SyncHash(0);
        hash += m_level;
        hash += m_untieredPowerLevel;
        hash += (int)m_strengthTier;
        // The count goes in before the entries, so the list's length is part of the hash as well
        // as its contents.
        hash += m_traits.Count;
        for (int i = 0; i < m_traits.Count; i++)
        {
            hash += m_traits[i];
        }
        hash += m_shiny;
        hash += m_helper;
        hash += m_undying;
        hash += m_maxHealthFinal;
        hash += m_attackDamageFinal;
        hash += m_numAttacksFinal;
        hash += m_actionSpeedFinal;
        hash += (int)m_unitTypeFinal;
        hash += m_canAttackFinal;
        hash += m_canMoveFinal;
        hash += m_canAbilityFinal;
        hash += m_attackMultiplier;
        hash += m_armorAmount;
        hash += m_barrierAmount;
        hash += m_hasteMeterAmount;
        hash += m_hasDOT;
        hash += m_isFlying;
        return hash;
    }
}
