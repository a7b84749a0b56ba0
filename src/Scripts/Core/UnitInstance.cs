/*
 * Holds one unit's live battle state: health, attack timer, board position, owner and the
 * abilities attached to it. Abilities are registered through AddAbility and RemoveAbility, which
 * keep the full list and the active, periodic and attack-override views in step and then rebuild
 * the stats card. Each Tick advances ability timers, the attack timer and ability charges.
 * Incoming hits go through ReceiveDamagePacket, then TakeDamage, then barrier and armor absorbs on
 * the abilities, and the results are reported as events to the board's battle simulation. The
 * event methods pass each combat hook to every ability, working over a pooled copy of the list so
 * abilities can remove themselves.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Nearly every method reaches the simulation through m_board, so Board must be set before the unit
/// ticks, takes damage or gets abilities.
/// </summary>
public class UnitInstance {
  private UnitMetaData m_metaData;
  private UnitStatsCard m_statsCard;
  private uint m_id;
  /// <summary>
  /// Zero means dead. IsAlive reads this field, and TakeDamage queues the unit as dead when it
  /// reaches zero.
  /// </summary>
  private uint m_currentHealth;
  /// <summary>
  /// Counts up to Fx.One in Tick. At Fx.One the unit is attack-ready and stops accumulating.
  /// </summary>
  private Fx m_attackTimer;
  private Vector2i m_position;
  private BattleBoard m_board;
  private BattlePlayer m_owner;

  /// <summary>
  /// Kept with aura abilities at the end (see AddAbility). The order matters: stat updates run
  /// front to back, while damage absorbs run back to front.
  /// </summary>
  private List<AbilityBase> m_abilities;
  private List<AbilityBase> m_activeAbilities;
  /// <summary>
  /// Subsets of m_abilities holding those with HasActive and HasPeriodic. An ability can sit in
  /// both lists.
  /// </summary>
  private List<AbilityBase> m_periodicAbilities;
  /// <summary>
  /// Only the first ability added with HasAttackOverride is kept. A later one does not take its
  /// place, even after the first is removed.
  /// </summary>
  private AbilityBase m_attackOverrideAbility;
  /// <summary>
  /// AbilityInstanceId of the ability now being cast. Zero means no cast is in progress, so
  /// instance id zero can never be cast.
  /// </summary>
  private uint m_currentCastingAbilityId;

  #region Properties
  public UnitMetaData MetaData { get { return m_metaData; } set { m_metaData = value; } }
  public uint Id { get { return m_id; } set { m_id = value; } }
  public BattleBoard Board { get { return m_board; } set { m_board = value; } }
  public BattlePlayer Owner { get { return m_owner; } set { m_owner = value; } }
  public BattleSimulation BattleSimulation { get { return m_board.BattleSimulation; } }
  public bool IsPlayerUnit { get { return m_board.IsPlayerBoard; } }
  public UnitStatsCard StatsCard { get { return m_statsCard; } set { m_statsCard = value; } }
  public uint MaxHealthFinal { get { return m_statsCard.MaxHealthFinal; } }
  public uint AttackDamageFinal { get { return m_statsCard.AttackDamageFinal; } }
  public uint NumAttacksFinal { get { return m_statsCard.NumAttacksFinal; } }
  public Fx ActionSpeedFinal { get { return m_statsCard.ActionSpeedFinal; } }
  public DamageType UnitTypeFinal { get { return m_statsCard.UnitTypeFinal; } }
  public bool CanAttack { get { return m_statsCard.CanAttackFinal; } }
  public bool CanAbility { get { return m_statsCard.CanAbilityFinal; } }
  public bool CanMove { get { return m_statsCard.CanMoveFinal; } }
  public uint CurrentHealth { get { return m_currentHealth; } set { m_currentHealth = value; } }
  public Fx AttackTimer { get { return m_attackTimer; } set { m_attackTimer = value; } }
  public Vector2i Position { get { return m_position; } set { m_position = value; } }
  public TilePosition TilePosition { get { return new TilePosition(m_position, m_board.BoardIndex); } }
  public bool IsAlive { get { return m_currentHealth != 0; } }
  /// <summary>
  /// Tick clamps the timer to Fx.One, so this test comes true exactly when the accumulation reaches
  /// the cap.
  /// </summary>
  public bool AttackReady { get { return m_attackTimer >= Fx.One; } }
  public bool IsCastingAbility { get { return m_currentCastingAbilityId != 0; } }
  /// <summary>
  /// Looks the casting ability up by instance id each time, so it is false if that ability has
  /// since been removed.
  /// </summary>
  public bool CastReady { get { var ability = GetCurrentCastingAbility(); return ability != null && ability.IsCastReady; } }
  public List<AbilityBase> Abilities { get { return m_abilities; } }
  public List<AbilityBase> ActiveAbilities { get { return m_activeAbilities; } }
  /// <summary>
  /// The first active ability in insertion order, or null when the unit has none.
  /// </summary>
  public AbilityBase ActiveAbility { get { return m_activeAbilities.Count > 0 ? m_activeAbilities[0] : null; } }
  public List<AbilityBase> PeriodicAbilities { get { return m_periodicAbilities; } }
  public AbilityBase AttackOverrideAbility { get { return m_attackOverrideAbility; } }
  public List<string> Traits { get { return m_statsCard.Traits; } }
  #endregion // Properties

  // Constructor.
  public UnitInstance() {
    m_metaData = null;
    m_statsCard = new UnitStatsCard();
    m_id = 0;
    m_currentHealth = 0;
    m_attackTimer = Fx.Zero;
    m_position = new Vector2i(0, 0);
    m_board = null;
    m_owner = null;

    m_abilities = new List<AbilityBase>();
    m_activeAbilities = new List<AbilityBase>();
    m_periodicAbilities = new List<AbilityBase>();
    m_attackOverrideAbility = null;
    m_currentCastingAbilityId = 0;
  }


  // Inserts an ability and does bookkeeping accordingly.
  public void AddAbility(AbilityBase ability) {
    AbilityBase existing = null;
    if (ability.StackingRule != AbilityStackingRule.Multiple) {
      existing = GetAbility<AbilityBase>(ability.MetaData.AbilityId, 0, 0);
    }
    if (ability.StackingRule == AbilityStackingRule.Overwrite) {
      // simple enough.
      if (existing != null) {
        RemoveAbility(existing);
      }
    } else if (ability.StackingRule == AbilityStackingRule.Custom) {
      if (existing != null) {
        // Let the existing one handle the incoming one.
        existing.OnAbilityStack(ability);
        return;
      }
    }

    ability.UnitInstance = this;
    m_abilities.Add(ability);

    // Sort aura abilities towards the end of the list, behind the newly added non-aura ability.
    for (int i = m_abilities.Count - 2; i >= 0; --i) {
      var currAbility = m_abilities[i];
      bool swap =
        currAbility.IsAuraEffect     // curr is an aura ability
        && !ability.IsAuraEffect;    // incoming ability is not an aura ability
      if (swap) {
        m_abilities[i] = ability;
        m_abilities[i + 1] = currAbility;
      } else {
        break;
      }
    }

    if (ability.HasActive) {
      m_activeAbilities.Add(ability);
    }

    if (ability.HasPeriodic) {
      m_periodicAbilities.Add(ability);
    }

    // OnAdd runs after the ability is linked to this unit and listed. RefreshStats comes last so
    // the ability's UpdateStats is included.
    if (ability.HasAttackOverride && m_attackOverrideAbility == null) {
      m_attackOverrideAbility = ability;
    }

    ability.OnAdd();
    RefreshStats();
  }

  // Removes an ability and does bookkeeping accordingly.
  public void RemoveAbility(AbilityBase ability) {
    // Read the source ids before OnRemove, so the parent ability is notified with the values the
    // ability had while attached.
    var sourceUnitInstanceId = ability.SourceUnitInstanceId;
    var sourceAbilityInstanceId = ability.SourceAbilityInstanceId;

    // OnRemove runs while the ability is still in every list. Removal from lists that don't hold
    // it does nothing.
    ability.OnRemove();
    m_abilities.Remove(ability);
    m_activeAbilities.Remove(ability);
    m_periodicAbilities.Remove(ability);
    if (ability == m_attackOverrideAbility)  {
      m_attackOverrideAbility = null;
    }
    // Removing the ability being cast cancels the cast, without the cast-ended event that
    // CompleteAbilityCast fires.
    if (ability.AbilityInstanceId == m_currentCastingAbilityId) {
      m_currentCastingAbilityId = 0;
    }
    RefreshStats();

    // Abilities placed by another unit's ability report back to that parent, if the source unit
    // still exists and still holds an ability with that instance id.
    if (sourceUnitInstanceId != 0 && sourceAbilityInstanceId != 0) {
      var sourceUnitInstance = m_board.BattleSimulation.GetUnit(sourceUnitInstanceId);
      if (sourceUnitInstance != null) {
        var sourceAbilityInstance = sourceUnitInstance.GetAbility<AbilityBase>(null, sourceAbilityInstanceId, 0);
        if (sourceAbilityInstance != null) {
          sourceAbilityInstance.OnChildAbilityRemoved(ability);
        }
      }
    }
  }

  // Find an ability by type
  public T GetAbility<T>() where T : AbilityBase {
      return GetAbility<T>(null, 0, 0);
  }

  // Find an ability based on various criteria
  public T GetAbility<T>(string abilityId, uint abilityInstanceId, uint sourceAbilityInstanceId) where T : AbilityBase {
    foreach (var ability in m_abilities) {
      if (CheckAbilityMatch<T>(ability, abilityId, abilityInstanceId, sourceAbilityInstanceId)) {
        return ability as T;
      }
    }
    return null;
  }

  // Find all abilities by type
  public List<T> GetAbilities<T>() where T : AbilityBase {
    return GetAbilities<T>(null, 0);
  }

  // Find all abilities based on various criteria
  public List<T> GetAbilities<T>(string abilityId, uint sourceAbilityInstanceId) where T : AbilityBase {
    var list = new List<T>();
    foreach (var ability in m_abilities) {
      if (CheckAbilityMatch<T>(ability, abilityId, 0, sourceAbilityInstanceId)) {
        list.Add(ability as T);
      }
    }
    return list;
  }

  // Checks the given ability against the specified search parameters. Empty or zero parameters are ignored.
  private bool CheckAbilityMatch<T>(AbilityBase ab, string abilityId, uint abilityInstanceId, uint sourceAbilityInstanceId) where T : AbilityBase {
    if (!string.IsNullOrEmpty(abilityId) && !ab.MetaData.AbilityId.Equals(abilityId)) {
      return false;
    }
    if (abilityInstanceId != 0 && ab.AbilityInstanceId != abilityInstanceId) {
      return false;
    }
    if (sourceAbilityInstanceId != 0 && ab.SourceAbilityInstanceId != sourceAbilityInstanceId) {
      return false;
    }
    var type1 = typeof(T);
    var type2 = ab.GetType();
    // Handle subclasses.
    if (type2.Equals(type1) || type2.IsSubclassOf(type1)) {
      return true;
    }
    // A type-only search never logs here, because GetAbilities<T>() scans every ability and most
    // of them will fail the type test.
    if (abilityId != null || abilityInstanceId != 0) {
      Debug.LogError("Found ability with abilityInstanceId " + abilityInstanceId + ", but it was of type " + type2 + " instead of requested type " + type1);
    }
    return false;
  }

  // Returns null if not currently casting.
  public AbilityBase GetCurrentCastingAbility() {
    if (m_currentCastingAbilityId != 0) {
      var ab = GetAbility<AbilityBase>(null, m_currentCastingAbilityId, 0);
      return ab;
    }
    return null;
  }

  // Heal this unit.
  public void AddHealth(uint healing) {
    var maxHealth = MaxHealthFinal;
    if (m_currentHealth > 0 && m_currentHealth < maxHealth && healing > 0) {
      if (m_currentHealth + healing >= maxHealth) {
        m_currentHealth = maxHealth;
      } else {
        m_currentHealth += healing;
      }
      m_board.BattleSimulation.FireUnitHealed(m_id, m_currentHealth, healing);
      m_board.BattleSimulation.FireUnitHealthChanged(m_id, m_currentHealth, m_statsCard.ArmorAmount, m_statsCard.BarrierAmount);
    }
  }

  // Set health to specific amount.
  public void SetCurrentHealth(uint health) {
    // Values above MaxHealthFinal are clamped down. Zero is accepted and sets health to zero
    // without queuing a death.
    m_currentHealth = MathUtil.Min(MaxHealthFinal, health);
    m_board.BattleSimulation.FireUnitHealthChanged(m_id, m_currentHealth, m_statsCard.ArmorAmount, m_statsCard.BarrierAmount);
  }

  // Wrapper around TakeDamage that modifies the damage based on enemy element first if type damage.
  public uint ReceiveDamagePacket(DamagePacket damagePacket, UnitInstance attacker) {
    var damageTypeEffectiveness = BattleConstants.GetTypeEffectiveness(damagePacket.DamageType, UnitTypeFinal);
    if (damageTypeEffectiveness == TypeEffectiveness.SuperEffective) {
      damagePacket.Damage *= 2;
    } else if (damageTypeEffectiveness == TypeEffectiveness.NotEffective) {
      damagePacket.Damage /= 2;
    }

    ModifyIncomingDamage(ref damagePacket, attacker);

    // Only attack damage that is still above zero after modifiers produces charge. The attacker
    // must have a positive base action speed and must not be on the player board.
    if (damagePacket.DamageSource == DamageSource.Attack && damagePacket.Damage > 0) {
      // We've been hit by the attack. Generate the corresponding charge.
      var attackerStats = attacker.StatsCard;

      if (attackerStats.ActionSpeedBase > Fx.Zero && !attacker.IsPlayerUnit) {
        //                              charge needed for 1 attack                 x   attacker ASPD   x   attacker number of attacks
        var numIntervalsForOneAttack = Fx.One / (BattleConstants.StandardUnitInterval_ForChargeSystem * attackerStats.ActionSpeedBase * (Fx)attackerStats.NumAttacksBase);

        var maxChargeFromOneAttack = BattleConstants.ChargeGainPerStandardUnitInterval * numIntervalsForOneAttack;

        var attackerMultiplier = Fx.One;
        var defenderMultiplier = Fx.One;

        // Effectiveness shifts the charge given to the attacker's owner and the defender's owner
        // apart. With neutral effectiveness, both get the same maxChargeFromOneAttack.
        if (damageTypeEffectiveness == TypeEffectiveness.SuperEffective) {
          attackerMultiplier *= BattleConstants.ChargeGainMultiplierFromPlayerSuperEffective;
          defenderMultiplier *= BattleConstants.ChargeGainMultiplierFromEnemySuperEffective;
        } else if (damageTypeEffectiveness == TypeEffectiveness.NotEffective) {
          attackerMultiplier *= BattleConstants.ChargeGainMultiplierFromPlayerNotEffective;
          defenderMultiplier *= BattleConstants.ChargeGainMultiplierFromEnemyNotEffective;
        }

        var chargeForAttacker = maxChargeFromOneAttack * attackerMultiplier;
        var chargeForDefender = maxChargeFromOneAttack * defenderMultiplier;
        var maxAP = BattleConstants.MaxCharges;
        // Each owner's ActionPoints is clamped to the range zero to MaxCharges, so a negative
        // multiplier cannot push it below zero.
        if (chargeForAttacker != Fx.Zero) {
          // Offensive effectiveness
          attacker.Owner.ActionPoints = MathUtil.Clamp(attacker.Owner.ActionPoints + chargeForAttacker, Fx.Zero, maxAP);
        }
        if (chargeForDefender != Fx.Zero) {
          // Defensive effectiveness
          Owner.ActionPoints = MathUtil.Clamp(Owner.ActionPoints + chargeForDefender, Fx.Zero, maxAP);
        }
      }
    }

    // The packet goes to TakeDamage by ref, so any changes the absorbs make are visible to the
    // events fired there.
    return TakeDamage(ref damagePacket);
  }

  // This function is particularly useful because we can dynamically update stats whenever abilities are added/removed and recover the final stats from the inner card.
  public void RefreshStats() {
    var prevArmor = m_statsCard.ArmorAmount;
    var prevBarrier = m_statsCard.BarrierAmount;
    var prevType = m_statsCard.UnitTypeFinal;
    var prevHasDOT = m_statsCard.HasDOT;

    // Lets refresh our stats from scratch. Some abilities rely on having no modifiers applied to the underlying statsCard.
    m_statsCard.ClearModifiers();

    // Let each ability update the stats card.
    for (int i = 0; i < m_abilities.Count; i++) {
      // Abilities update the card in list order, so auras, kept at the end, apply after every
      // non-aura ability.
      m_abilities[i].UpdateStats(m_statsCard);
    }

    // Apply all modifiers to the inner stats card.
    m_statsCard.RecomputeFinalStats();

    var curArmor = m_statsCard.ArmorAmount;
    var curBarrier = m_statsCard.BarrierAmount;

    if (curArmor != prevArmor || curBarrier != prevBarrier) {
      m_board.BattleSimulation.FireUnitHealthChanged(m_id, m_currentHealth, curArmor, curBarrier);
    }

    var curType = m_statsCard.UnitTypeFinal;
    if (curType != prevType) {
      m_board.BattleSimulation.FireUnitElementChanged(m_id, curType);
    }

    var curHasDOT = m_statsCard.HasDOT;
    if (curHasDOT != prevHasDOT) {
      m_board.BattleSimulation.FireUnitBuffChanged(m_id, curHasDOT);
    }
  }

  // Returns true if the unit owns the given ability and the ability can be activated.
  public bool CanActivateAbility(AbilityBase ability) {
    // An ability held by another unit is refused here before its own check runs.
    if (!m_abilities.Contains(ability)) {
      return false;
    }

    return ability.CanActivateAbility();
  }

  public bool HasValidAttackTarget() {
    var opposingBoard = m_board.BattleSimulation.GetOpposingBoard(m_board.BoardIndex);
    var unitToAttack = FindFirstAttackTargetStraightAhead(opposingBoard);

    var hasUnitInFront = (unitToAttack != null);

    // now consider targeting overrides
    for (int i = 0; i < m_abilities.Count; i++) {
      var ability = m_abilities[i];
      hasUnitInFront = ability.HasValidAttackTarget(hasUnitInFront);
    }

    return hasUnitInFront;
  }

  /// <summary>
  /// Scans only the column matching this unit's x, from row 0 up to at most row 2, and returns the
  /// first tile whose id resolves to a unit in the simulation. An x outside the defending board's
  /// width gives null.
  /// </summary>
  public UnitInstance FindFirstAttackTargetStraightAhead(BattleBoard boardWithDefenders) {
    var sim = boardWithDefenders.BattleSimulation;
    if (m_position.x >= 0 && m_position.x < boardWithDefenders.Width) {
      for (int y = 0; y < boardWithDefenders.Height && y < 3; y++) {
        var id = boardWithDefenders.GetTile(new Vector2i(m_position.x, y)).UnitId;
        if (id != 0) {
          var unit = sim.GetUnit(id);
          if (unit != null) {
            return unit;
          }
        }
      }
    }
    return null;
  }

  public void TransformIntoNewUnit(UnitMetaData newMetaData, UnitStrengthTier tier) {
    // First remove all the previous abilities off the unit.
    UnitMetaData oldMetaData = m_metaData;
    // Restart the scan after each removal. RemoveAbility changes m_abilities and can set off
    // further removals through callbacks. Only abilities whose id appears in the old metadata are
    // removed, so abilities from other sources survive the transform.
    var isLoop = true;
    while (isLoop) {
      isLoop = false;
      for (int i = 0; i < m_abilities.Count; i++) {
        var ability = m_abilities[i];
        if (oldMetaData.Abilities.Contains(ability.MetaData.AbilityId)) {
          isLoop = true;
          RemoveAbility(ability);
          break;
        }
      }
    }

    m_metaData = newMetaData;
    // A transform resets attack progress and drops any cast in progress, without firing a
    // cast-ended event.
    m_attackTimer = Fx.Zero;
    InterruptAbilityCast();
    UnitStatsCard newStats = null;
    // Player units rebuild from their current level. Other units rebuild from untiered power level
    // plus the new tier. Either way the untiered power level carries over and the tier is set on
    // the card.
    if (IsPlayerUnit) {
      // Player units keep their unit level.
      newStats = newMetaData.CreateStatsCardByUnitLevel(m_statsCard.Level);
    } else {
      // Create new stats based on the new meta data and the current level.
      newStats = newMetaData.CreateStatsCardByPowerLevel(m_statsCard.UntieredPowerLevel, tier);
    }
    newStats.UntieredPowerLevel = m_statsCard.UntieredPowerLevel;
    newStats.StrengthTier = tier;
    m_statsCard = newStats;

    // Apply new abilities.
    foreach (var newAbilityId in newMetaData.Abilities) {
      // The factory may return null for an id, and that id is then skipped. Each AddAbility also
      // refreshes stats against the new card.
      var newAbility = BattleSimulation.AbilityFactory.CreateBattleAbility(newAbilityId);
      if (newAbility != null) {
        AddAbility(newAbility);
      }
    }

    RefreshStats();
    // The unit comes out of a transform at full health under the new stats.
    CurrentHealth = MaxHealthFinal;

    m_board.BattleSimulation.FireUnitTransformed(this.Id, oldMetaData, newMetaData);
  }

  // Returns the incoming damage amount.
  public uint TakeDamage(ref DamagePacket damagePacket) {
    var dmg = damagePacket.Damage;
    if (dmg > 0) {
      var prev = m_currentHealth;
      var incomingDamageAfterit = dmg;
      incomingDamageAfterit = RunDamageThroughAbsorbs(ref damagePacket);
      if (incomingDamageAfterit > 0) {
        // We took damage. Reduce health.
        m_currentHealth = MathUtil.MoveTowards(m_currentHealth, 0, incomingDamageAfterit);

        // Undying units are left with 1 HP.
        if (m_statsCard.Undying && m_currentHealth <= 0) {
          m_currentHealth = 1;
        }
      }

      // Refresh after absorbs, since shrinking barrier or armor changes the card's amounts shown
      // in the health event below.
      RefreshStats();

      var event1 = m_board.BattleSimulation.CreateBattleEvent().InitUnitTookDamage(m_id, damagePacket);
      event1.AttributionInt0 = damagePacket.IntAttribution;
      event1.AttributionString0 = damagePacket.StringAttribution;
      m_board.BattleSimulation.FireBattleEvent(event1);

      var event2 = m_board.BattleSimulation.CreateBattleEvent().InitUnitHealthChanged(m_id, m_currentHealth, m_statsCard.ArmorAmount, m_statsCard.BarrierAmount);
      event2.AttributionInt0 = damagePacket.IntAttribution;
      event2.AttributionString0 = damagePacket.StringAttribution;
      m_board.BattleSimulation.FireBattleEvent(event2);

      // The death is queued only on the hit that takes health from above zero to zero. An undying
      // unit, held at 1, never qualifies.
      if (prev > 0 && m_currentHealth <= 0) {
        m_board.BattleSimulation.EnqueueDeadUnit(this);
      }

    }
    return dmg;
  }

  /// <summary>
  /// Every barrier absorb runs before any armor absorb. Each pass walks the abilities from the end,
  /// so aura abilities absorb first, and it stops once damage reaches zero. Each pass copies the
  /// list first, so an absorb that removes its own ability does not upset the walk.
  /// </summary>
  private uint RunDamageThroughAbsorbs(ref DamagePacket damagePacket) {
    var incomingDamage = damagePacket.Damage;

    // First, let Barrier absorb as much as possible.
    var abilityCopies = m_board.BattleSimulation.GetRecycledList<AbilityBase>();
    abilityCopies.AddRange(m_abilities);
    for (var i = abilityCopies.Count - 1; i >= 0 && incomingDamage > 0; i--) {
      AbilityBase ability = abilityCopies[i];
      incomingDamage = ability.AbsorbBarrierDamage(incomingDamage, ref damagePacket);
    }

    // Second, available Armor.
    abilityCopies.Clear();
    abilityCopies.AddRange(m_abilities);
    for (var i = abilityCopies.Count - 1; i >= 0 && incomingDamage > 0; i--) {
      AbilityBase ability = abilityCopies[i];
      incomingDamage = ability.AbsorbArmorDamage(incomingDamage, ref damagePacket);
    }
    m_board.BattleSimulation.RecycleList(abilityCopies);
    return incomingDamage;
  }

  public bool StartCastingActiveAbility(uint abilityInstanceId) {
    // A unit casts one ability at a time. Starting a second cast while one is running fails.
    if (m_currentCastingAbilityId != 0) {
      return false;
    }

    var ability = GetAbility<AbilityBase>(null, abilityInstanceId, 0);

    if (!m_activeAbilities.Contains(ability)) {
      Debug.LogWarning("Dont cast a non-active ability!");
      return false;
    }

    // Once charged, the cost is paid before the veto check. Charge, cast timer, a limited use and,
    // for player units, SuperPoints floored at zero are all spent, and they stay spent if
    // OnIntentToAbility blocks the cast.
    if (ability != null && ability.HasActive && ability.IsChargeReady) {
      var cost = (Fx)(ability.ActionPointCost);
      ability.ChargeTimer = Fx.Zero;
      ability.CastTimer = Fx.Zero;
      if (ability.RemainingUses > 0 && ability.HasLimitedUses) {
        ability.RemainingUses -= 1;
      }
      if (IsPlayerUnit) {
        m_owner.SuperPoints = MathUtil.Max(Fx.Zero, m_owner.SuperPoints - cost);
      }

      // Some abilities trigger immediately. Let the event know.
      if (!ability.HasChargeTime) {
        ability.ChargeTimer = Fx.One;
        m_board.BattleSimulation.FireUnitAbilityCharged(m_id, ability.AbilityInstanceId);
      }

      bool shouldCast = true;
      OnIntentToAbility(ability.AbilityInstanceId, out shouldCast);

      if (shouldCast) {
        m_currentCastingAbilityId = ability.AbilityInstanceId;
        ability.IsCasting = true;
        m_board.BattleSimulation.FireUnitAbilityCastStarted(m_id, ability.AbilityInstanceId);

        return true;
      }
    }

    return false;
  }

  // Call when cast finished.
  public void CompleteAbilityCast() {
    // Does nothing until the cast timer reports ready. The casting state is cleared before
    // Activate, so Activate may start another cast or remove the ability.
    var ability = GetCurrentCastingAbility();
    if (ability != null && ability.IsCastReady) {
      ability.CastTimer = Fx.Zero;
      ability.IsCasting = false;
      m_currentCastingAbilityId = 0;
      m_board.BattleSimulation.FireUnitAbilityCastEnded(m_id, ability.AbilityInstanceId);
      ability.Activate();
    }
  }

  // Call when cast interrupted.
  public void InterruptAbilityCast() {
    // Resets the cast timer but keeps the charge already spent. No event fires.
    var ability = GetCurrentCastingAbility();
    if (ability != null) {
      ability.CastTimer = Fx.Zero;
      ability.IsCasting = false;
      m_currentCastingAbilityId = 0;
    }
  }

  /// <summary>
  /// The order of the values added matters. The count of abilities is added before the per-ability
  /// hashes, so adding, dropping or reordering abilities changes the result.
  /// </summary>
  public SyncHash GetSyncHash() {
    var hash = new SyncHash(0);
    hash += m_id;
    hash += m_metaData.MetaId;
    hash += m_currentHealth;
    hash += m_attackTimer;
    hash += m_currentCastingAbilityId;
    hash += m_position.x;
    hash += m_position.y;
    hash += m_abilities.Count;
    for (int i = 0; i < m_abilities.Count; i++) {
      hash += m_abilities[i].GetSyncHash();
    }
    hash += m_activeAbilities.Count;
    hash += m_statsCard.GetSyncHash();
    return hash;
  }

  // Call during combat.
  public void Tick(Fx dt) {
    // Every ability ticks first, then timed abilities lose dt from their remaining duration. An
    // ability that runs out is removed in the same pass.
    for (int i = 0; i < m_abilities.Count; ++i) {
      var ability = m_abilities[i];

      ability.Tick(dt);

      if (ability.IsTimed) {
        ability.RemainingDuration = MathUtil.MoveTowards(ability.RemainingDuration, Fx.Zero, dt);

        if (ability.RemainingDuration <= Fx.Zero) {
          RemoveAbility(ability);

          // We removed the ability at index i, so let’s reduce our for-loop iteration variable by 1 so we don’t skip ticking an ability or go out of bounds at the end of the array/list.
          i -= 1;
        }
      }
    }
    RefreshStats();

    var sim = m_board.BattleSimulation;
    var castingAbility = GetCurrentCastingAbility();
    if (castingAbility != null) {
      // While casting, the attack timer and the charge timers pause. A cast time of 2 with dt 0.5
      // moves the cast timer by 0.25 per tick, capped at Fx.One.
      if (castingAbility.HasCastTime) {
        // Accumulate self-unit ability cast.
        castingAbility.CastTimer = MathUtil.Min(castingAbility.CastTimer + dt / castingAbility.MetaData.CastTime, Fx.One);
      } else {
        castingAbility.CastTimer = Fx.One;
      }
    } else {
      var actionSpeed = ActionSpeedFinal;

      if (CanAttack) {
        if (m_attackTimer < Fx.One) {
          // Accumulate attack timer.
          var prev = m_attackTimer;
          // With the timer at 0.9, dt 0.1 and action speed 2, the timer caps at 1.0 and the real
          // increase is 0.1. That increase, divided by the metadata's base ActionSpeed, goes
          // through each ability's ConsumeATBIncr in order until nothing is left.
          m_attackTimer = MathUtil.Min(m_attackTimer + dt * actionSpeed, Fx.One);
          var atbIncr = (m_attackTimer - prev) / m_metaData.ActionSpeed;
          for (int i = 0; i < m_abilities.Count; i++) {
            if (atbIncr > Fx.Zero) {
              atbIncr = m_abilities[i].ConsumeATBIncr(atbIncr);
            }
          }
          // FireUnitReady fires only on the tick the timer reaches Fx.One. After that the guard
          // above skips accumulation.
          if (m_attackTimer >= Fx.One) {
            sim.FireUnitReady(m_id);
          }
        }
      }

      if (CanAbility) {
        for (int i = 0; i < m_activeAbilities.Count; i++) {
          AbilityBase ability = m_activeAbilities[i];
          if (!ability.IsChargeReady) {
            // An ability was not charged. Increment its charge timer.
            if (!ability.HasChargeTime) {
              ability.ChargeTimer = Fx.One;
            } else {
              // The charged event fires only on the tick the timer crosses to ready. Ready
              // abilities are left alone until a cast resets them.
              ability.ChargeTimer = MathUtil.Min(ability.ChargeTimer + dt / ability.MetaData.ChargeTime, Fx.One);
            }

            // If the charge timer transitioned to 1 this frame, fire the charge event.
            if (ability.IsChargeReady) {
              sim.FireUnitAbilityCharged(m_id, ability.AbilityInstanceId);
            }
          }
        }

        // Periodic abilities run on their own: on reaching charge the timer goes straight back to
        // zero and the ability activates if it can. If it cannot, that cycle is lost.
        for (int i = 0; i < m_periodicAbilities.Count; i++) {
          AbilityBase ability = m_periodicAbilities[i];
          if (!ability.IsChargeReady) {
            if (!ability.HasChargeTime) {
              // This doesn't make sense, a periodic ability should just have a charge.
              ability.ChargeTimer = Fx.One;
              Debug.LogWarning("A periodic ability should probably have a charge time! " + ability.MetaData.AbilityId);
            } else {
              ability.ChargeTimer = MathUtil.Min(ability.ChargeTimer + dt / ability.MetaData.ChargeTime, Fx.One);
            }

            if (ability.IsChargeReady) {
              ability.ChargeTimer = Fx.Zero;
              if (ability.CanActivateAbility()) {
                ability.Activate();
              }
            }
          }
        }

      }
    }
  }

  #region Events
  /// <summary>
  /// Runs action on a snapshot but skips any ability that has left m_abilities since the snapshot
  /// was taken.
  /// </summary>
  private void ForEachAbility(System.Action<AbilityBase> action) {
    var abilityCopies = m_board.BattleSimulation.GetRecycledList<AbilityBase>();
    abilityCopies.AddRange(m_abilities);
    for (var i = 0; i < abilityCopies.Count; ++i) {
      var ability = abilityCopies[i];
      if (!m_abilities.Contains(ability)) {
        continue;
      }
      action(ability);
    }
    m_board.BattleSimulation.RecycleList(abilityCopies);
  }



  public void OnArrive() {
    // Make a copy in case OnArrive modifies the list (e.g. Nullify).
    var abilityCopies = m_board.BattleSimulation.GetRecycledList<AbilityBase>();
    abilityCopies.AddRange(m_abilities);
    for (int i = 0; i < abilityCopies.Count; ++i) {
      abilityCopies[i].OnArrive();
    }
    m_board.BattleSimulation.RecycleList(abilityCopies);
  }

  public void OnNewOpposingBoard(uint newOpposingBoardIndex) {
    // Make a copy in case OnNewOpposingBoard modifies the list (e.g. Nullify).
    var abilityCopies = m_board.BattleSimulation.GetRecycledList<AbilityBase>();
    abilityCopies.AddRange(m_abilities);
    for (int i = 0; i < abilityCopies.Count; ++i) {
      abilityCopies[i].OnNewOpposingBoard(newOpposingBoardIndex);
    }
    m_board.BattleSimulation.RecycleList(abilityCopies);
  }

  // Call during combat when about to move.
  public void OnIntentToMove(Vector2i targetTile, out bool shouldMove) {
    // Make a copy in case OnIntentToMove modifies the list (e.g. Nullify).
    var abilityCopies = m_board.BattleSimulation.GetRecycledList<AbilityBase>();
    abilityCopies.AddRange(m_abilities);
    var move = true;
    // Stops at the first ability that sets move to false. Later abilities don't see the intent.
    for (var i = 0; i < abilityCopies.Count && move; ++i) {
      abilityCopies[i].OnIntentToMove(targetTile, ref move);
    }
    shouldMove = move;
    m_board.BattleSimulation.RecycleList(abilityCopies);
  }

  // Call during combat when about to attack.
  public void OnIntentToAttack(UnitInstance defender, out bool shouldAttack) {
    // Make a copy in case OnIntentToAttack modifies the list (e.g. Nullify).
    var abilityCopies = m_board.BattleSimulation.GetRecycledList<AbilityBase>();
    abilityCopies.AddRange(m_abilities);
    var attack = true;
    // A veto short-circuits the remaining abilities. An ability removed earlier in the same pass
    // still gets this call, because the snapshot is not checked.
    for (int i = 0; i < abilityCopies.Count && attack; ++i) {
      abilityCopies[i].OnIntentToAttack(defender, ref attack);
    }
    shouldAttack = attack;
    m_board.BattleSimulation.RecycleList(abilityCopies);
  }

  // Informs the unit there is an intent to defend.
  public void OnIntentToDefend(UnitInstance attacker, out bool shouldAttack) {
    // Make a copy in case OnIntentToDefend modifies the list (e.g. Nullify).
    var abilityCopies = m_board.BattleSimulation.GetRecycledList<AbilityBase>();
    abilityCopies.AddRange(m_abilities);
    var attack = true;
    // Works like OnIntentToAttack from the defending side. A false result stops the loop and is
    // returned.
    for (int i = 0; i < abilityCopies.Count && attack; ++i) {
      abilityCopies[i].OnIntentToDefend(attacker, ref attack);
    }
    shouldAttack = attack;
    m_board.BattleSimulation.RecycleList(abilityCopies);
  }

  // Informs the unit there is an intent to activate an ability.
  public void OnIntentToAbility(uint abilityInstanceId, out bool shouldAbility) {
    // Make a copy in case OnIntentToAbility modifies the list (e.g. Nullify).
    var abilityCopies = m_board.BattleSimulation.GetRecycledList<AbilityBase>();
    abilityCopies.AddRange(m_abilities);
    var abilityCast = true;
    // StartCastingActiveAbility calls this after costs are paid. A false result leaves the ability
    // charged-out and not casting.
    for (var i = 0; i < abilityCopies.Count && abilityCast; ++i) {
      abilityCopies[i].OnIntentToAbility(abilityInstanceId, ref abilityCast);
    }
    shouldAbility = abilityCast;
    m_board.BattleSimulation.RecycleList(abilityCopies);
  }


  // Call during combat when attacking.
  public void OnWillAttack(UnitInstance defender) {
    var abilityCopies = m_board.BattleSimulation.GetRecycledList<AbilityBase>();
    abilityCopies.AddRange(m_abilities);
    // Each hook below calls every ability in the snapshot, including one that an earlier call in
    // the same pass removed.
    for (var i = 0; i < abilityCopies.Count; ++i) {
      abilityCopies[i].OnWillAttack(defender);
    }
    m_board.BattleSimulation.RecycleList(abilityCopies);
  }

  // Call during combat when defending.
  public void OnWillDefend(UnitInstance attacker) {
    var abilityCopies = m_board.BattleSimulation.GetRecycledList<AbilityBase>();
    abilityCopies.AddRange(m_abilities);
    for (var i = 0; i < abilityCopies.Count; ++i) {
      abilityCopies[i].OnWillDefend(attacker);
    }
    m_board.BattleSimulation.RecycleList(abilityCopies);
  }

  // Call when attack resulting from defend or active attack.
  public void OnAttackFinish(UnitInstance defender, uint finalDamageDealt, SkirmishParameters skirmishParameters, TimingScore[] scores) {
    var abilityCopies = m_board.BattleSimulation.GetRecycledList<AbilityBase>();
    abilityCopies.AddRange(m_abilities);
    for (var i = 0; i < abilityCopies.Count; ++i) {
      abilityCopies[i].OnAttackFinish(defender, finalDamageDealt, skirmishParameters, scores);
    }
    m_board.BattleSimulation.RecycleList(abilityCopies);
  }

  // Call when defending resulting from defend or active attack.
  public void OnDefendFinish(UnitInstance attacker, uint finalDamageDealt, SkirmishParameters skirmishParameters, TimingScore[] scores) {
    var abilityCopies = m_board.BattleSimulation.GetRecycledList<AbilityBase>();
    abilityCopies.AddRange(m_abilities);
    for (var i = 0; i < abilityCopies.Count; ++i) {
      abilityCopies[i].OnDefendFinish(attacker, finalDamageDealt, skirmishParameters, scores);
    }
    m_board.BattleSimulation.RecycleList(abilityCopies);
  }

  public void OnUnitMoved(UnitInstance unitThatMoved, Vector2i newTile, Vector2i oldTile, bool voluntary) {
    var abilityCopies = m_board.BattleSimulation.GetRecycledList<AbilityBase>();
    abilityCopies.AddRange(m_abilities);
    for (var i = 0; i < abilityCopies.Count; ++i) {
      abilityCopies[i].OnUnitMoved(unitThatMoved, newTile, oldTile, voluntary);
    }
    m_board.BattleSimulation.RecycleList(abilityCopies);
  }

  public void OnUnitSpawned(UnitInstance spawnedUnit) {
    var abilityCopies = m_board.BattleSimulation.GetRecycledList<AbilityBase>();
    abilityCopies.AddRange(m_abilities);
    for (var i = 0; i < abilityCopies.Count; ++i) {
      abilityCopies[i].OnUnitSpawned(spawnedUnit);
    }
    m_board.BattleSimulation.RecycleList(abilityCopies);
  }

  public void OnUnitDying(UnitInstance unit) {
    var abilityCopies = m_board.BattleSimulation.GetRecycledList<AbilityBase>();
    abilityCopies.AddRange(m_abilities);
    for (var i = 0; i < abilityCopies.Count; ++i) {
      abilityCopies[i].OnUnitDying(unit);
    }
    m_board.BattleSimulation.RecycleList(abilityCopies);
  }

  // Call during combat after taking deadly fatal amounts of damage.
  public void OnDeath() {
    var abilityCopies = m_board.BattleSimulation.GetRecycledList<AbilityBase>();
    abilityCopies.AddRange(m_abilities);
    for (var i = 0; i < abilityCopies.Count; ++i) {
      abilityCopies[i].OnDeath();
    }
    m_board.BattleSimulation.RecycleList(abilityCopies);
  }

  public void ModifyOutgoingDamage(ref DamagePacket damagePacket, UnitInstance defender) {
    var abilityCopies = m_board.BattleSimulation.GetRecycledList<AbilityBase>();
    abilityCopies.AddRange(m_abilities);

    if (damagePacket.DamageSource == DamageSource.Attack) {
      // Apply this modifier first so other abilities can still further modify damagePacket.
      damagePacket.Damage = (uint)((Fx)damagePacket.Damage * m_statsCard.AttackMultiplier);
    }

    for (var i = 0; i < abilityCopies.Count; ++i) {
      abilityCopies[i].ModifyOutgoingDamage(ref damagePacket, defender);
    }
    m_board.BattleSimulation.RecycleList(abilityCopies);
  }

  public void ModifyIncomingDamage(ref DamagePacket damagePacket, UnitInstance attacker) {
    var abilityCopies = m_board.BattleSimulation.GetRecycledList<AbilityBase>();
    abilityCopies.AddRange(m_abilities);
    for (var i = 0; i < abilityCopies.Count; ++i) {
      // Runs after ReceiveDamagePacket's type scaling and before absorbs. Abilities apply in list
      // order, so auras modify last.
      abilityCopies[i].ModifyIncomingDamage(ref damagePacket, attacker);
    }
    m_board.BattleSimulation.RecycleList(abilityCopies);
  }

  // Get the unit that this unit will target for its next attack, factoring in unit override effects.
  public UnitInstance FindAttackTarget(BattleBoard boardWithDefenders) {
    var abilityCopies = m_board.BattleSimulation.GetRecycledList<AbilityBase>();
    abilityCopies.AddRange(m_abilities);
    // Starts from the straight-ahead target, which may be null. Each ability may replace it, and
    // the last change wins.
    var unitToAttack = FindFirstAttackTargetStraightAhead(boardWithDefenders);
    for (var i = 0; i < abilityCopies.Count; ++i) {
      abilityCopies[i].TryModifyAttackTarget(unitToAttack, out unitToAttack);
    }
    m_board.BattleSimulation.RecycleList(abilityCopies);
    return unitToAttack;
  }
  #endregion // Events
}
