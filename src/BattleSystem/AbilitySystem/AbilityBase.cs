/*
 * Base for every battle ability. It holds the ability's identity, its owning unit and
 * metadata-driven timer and use state, plus virtual hooks that subclasses override. Activate wraps
 * the coroutine from MainAbilityAction in a battle task and pushes it onto the simulation,
 * optionally inside an announcement task. The damage helpers build a packet, let the owning unit
 * modify it, scale it by the owner's hit streak and hand it to the target. InitWithMetaData must
 * run before most accessors are used, because they read the metadata directly, and most helpers
 * also need the unit set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class AbilityBase
{
	//
	//	References
	//
	protected uint m_abilityInstanceId = 0;			// Ability instance ID
	protected uint m_sourceAbilityInstanceId = 0;	// Ability instance ID, here to track precedence for bonuses
	protected uint m_sourceUnitInstanceId = 0;		// Unit Instance Id, source unit ID for ability, track precedence
	/// <summary>
	/// Unit this ability is attached to. Activation, damage, visuals and ability creation all reach
	/// the battle simulation through it.
	/// </summary>
	protected UnitInstance m_unitInstance = null;
	
	protected AbilityMetaData m_metaData = null;

	//
	//	Timed/Counted abilities
	//
	protected bool m_isTimed = false;					// Is ability a timed ability?
	/// <summary>
	/// Only meaningful while m_isTimed is true; seeded from metadata Duration.
	/// </summary>
	protected Fx m_remainingDuration = 0;				// Remaining time when ability is a timed ability

	protected bool m_hasLimitedUses = false;			// Is ability usage limited?
	/// <summary>
	/// Only meaningful while m_hasLimitedUses is true; seeded from metadata MaxUses.
	/// </summary>
	protected int m_remainingUses = 0;					// Remaining Uses if limited

	//
	//	Cast/Charge Mechanic
	//
	protected Fx m_chargeTimer = 0;

	protected bool m_isCasting = false;					// Flag check if ability is Casting
	/// <summary>
	/// Charge and cast timers count toward 1. IsChargeReady and IsCastReady treat a value of at
	/// least 1 as ready.
	/// </summary>
	protected Fx m_castTimer = 0;
	
	//
	//	Ability Activation / Stacking
	//
	protected AbilityActivationRule m_activationRule;   // Make sure conditions are met to activate
	protected AbilityStackingRule m_stackingRule;  // Rule for handling multiple copies of an ability
	
	// ===========================================================================
	//	Lifecycle
	// ===========================================================================
	public AbilityBase()
	{
		// Restates the field initializers. The activation and stacking rules stay at their enum
		// defaults until InitWithMetaData runs.
		m_abilityInstanceId = 0;
		m_sourceAbilityInstanceId = 0;
		m_sourceUnitInstanceId = 0;
		m_unitInstance = null;
		
		m_metaData = null;
		
		m_isTimed = false;
		m_remainingDuration = 0;

		m_hasLimitedUses = false;
		m_remainingUses = 0;

		m_chargeTimer = 0;
		
		m_isCasting = false;
		m_castTimer = 0;
	}

	/// <summary>
	/// Copies the timing, use limits and activation rule from metadata. An override that skips the
	/// base call leaves m_metaData null, and many accessors read it.
	/// </summary>
	public virtual void InitWithMetaData( AbilityMetaData abilityMetaData )
	{
		m_metaData = abilityMetaData;
		
		m_isTimed = abilityMetaData.IsTimed;
		m_remainingDuration = abilityMetaData.Duration;
		
		m_hasLimitedUses = abilityMetaData.HasLimitedUses;
		m_remainingUses = abilityMetaData.MaxUses;
		
		m_activationRule = abilityMetaData.ActivationRule;
		// Stacking is not read from metadata. Every ability starts as Independent until
		// StackingRule is set.
		m_stackingRule = AbilityStackingRule.Independent;
	}
	
	/// <summary>
	/// The intensity hooks do nothing here and GetIntensity returns 0, so an intensity given to a
	/// subclass that does not override them is dropped.
	/// </summary>
	public virtual void AutoInitIntensity( UnitInstance caster, UnitInstance target, int stacks )
	{
		// NOP
	}
	
	public virtual void SetIntensity( Fx intensity )
	{
		// NOP
	}
	
	public virtual Fx GetIntensity()
	{
		return 0;
	}

	// ===========================================================================
	//	Accessors
	// ===========================================================================
	public uint AbilityInstanceId		{ get { return m_abilityInstanceId; } set { m_abilityInstanceId = value; } }
	public uint SourceAbilityInstanceId	{ get { return m_sourceAbilityInstanceId; } set { m_sourceAbilityInstanceId = value; } }
	public uint SourceUnitInstanceId	{ get { return m_sourceUnitInstanceId; } set { m_sourceUnitInstanceId = value; } }
	public UnitInstance UnitInstance	{ get { return m_unitInstance; } set { m_unitInstance = value; } }
	public AbilityMetaData MetaData		{ get { return m_metaData; } }
	/// <summary>
	/// Reaches the script helpers through the unit's board, so it needs a unit that sits on a
	/// board.
	/// </summary>
	public AceScripter AceScripter		{ get { return m_unitInstance.Board.BattleSimulation.ScriptHelpers; } }

	public uint ActionPointCost			{ get { return m_metaData.ActionPointCost; } }
	
	public AbilityActivationRule ActivationRule
	{
		get { return m_activationRule; }
		set { m_activationRule = value; }
	}
	
	public AbilityStackingRule StackingRule
	{
		get { return m_stackingRule; }
		set { m_stackingRule = value; }
	}
	
	public bool IsTimed
	{
		get { return m_isTimed; }
		set{ m_isTimed = value; }
	}
	
	public Fx RemainingDuration
	{
		get { return m_remainingDuration; }
		set{ m_remainingDuration = value; }
	}
	
	public bool HasLimitedUses
	{
		get { return m_hasLimitedUses; }
		set{ m_hasLimitedUses = value; }
	}
	
	public int RemainingUses
	{
		get { return m_remainingUses; }
		set{ m_remainingUses = value; }
	}

	/// <summary>
	/// Charge and cast apply only when the metadata time is positive; a ChargeTime or CastTime of
	/// zero reports false.
	/// </summary>
	public bool HasChargeTime	{ get{ return m_metaData.ChargeTime > 0; } }
	public Fx ChargeTimer		{ get { return m_chargeTimer; } set { m_chargeTimer = value; } }
	public bool HasCastTime		{ get{ return m_metaData.CastTime > 0; } }
	public Fx CastTimer			{ get { return m_castTimer; } set { m_castTimer = value; } }
	/// <summary>
	/// True whenever uses are unlimited, whatever m_remainingUses holds. With limits, at least one
	/// use must remain.
	/// </summary>
	public bool HasEnoughUsesToCast	{ get { return !m_hasLimitedUses || m_remainingUses > 0; } }

	public bool IsChargeReady	{ get { return m_chargeTimer >= 1; } }
	/// <summary>
	/// Cast readiness also needs m_isCasting, so a full cast timer on its own is not enough.
	/// </summary>
	public bool IsCastReady		{ get { return m_isCasting && m_castTimer >= 1; } }
	public bool IsCasting { get { return m_isCasting; } set { m_isCasting = value; } }

	//
	//	Basic info
	//

	public string StrDisplayName			{ get { return m_metaData.StrDisplayName; } }
	public string StrInBattleDescription	{ get { return m_metaData.StrInBattleDescription; } }
	public string IconSprite				{ get { return m_metaData.IconSprite; } }
	
	public virtual string GenerateContextualDescription()
	{
		// Looks up the metadata description key in the localization table; an override can build
		// the text from live values instead.
		return Localization.Instance.Get(StrInBattleDescription);
	}

	//
	//	Convenience
	//

	public bool HasActive { get { return m_metaData.HasActive; } }
	public bool HasPassive { get { return m_metaData.HasPassive; } }
	public bool HasAttackOverride { get { return m_metaData.HasAttackOverride; } }
	public bool HasPreattack { get { return m_metaData.HasPreattack; } }
	public bool HasPeriodic { get { return m_metaData.HasPeriodic; } }
	public virtual bool IsAuraEffect { get { return false; } }

	public bool ShowMeterForEnemies { get { return m_metaData.ShowMeterForEnemy; } }
	// ===========================================================================
	//	Main Functionality
	// ===========================================================================
	public virtual void Activate()
	{
		// Calling MainAbilityAction only creates its coroutine; the body runs later, when the
		// pushed task runs. AnnounceOnFire decides whether the task is wrapped in an activation
		// announcement.
		PushAbilityTriggeredDelegate( MainAbilityAction(), m_metaData.AnnounceOnFire );
	}
	
	protected void PushAbilityTriggeredTask( AbstractBattleTask abilityTask, bool announce )
	{
		// A null task pushes nothing. With announce, the task is pushed inside
		// BattleTaskAbilityActivated, carrying this unit's id and this ability; otherwise it is
		// pushed as is.
		if (abilityTask != null)
		{
			if (announce)
			{
				m_unitInstance.Board.BattleSimulation.PushTask(
					new BattleTaskAbilityActivated( m_unitInstance.Id, this, abilityTask )
				) ;
			}
			else
			{
				m_unitInstance.Board.BattleSimulation.PushTask( abilityTask );
			}
		}
	}
	
	protected void PushAbilityTriggeredDelegate( IEnumerator abilityCoroutine, bool announce )
	{
		if (abilityCoroutine != null)
		{
			PushAbilityTriggeredTask( new BattleTaskAbilityDelegate( abilityCoroutine ), announce );
		}
	}

	protected virtual IEnumerator MainAbilityAction()
	{
		// The default coroutine ends at once, so activating a base ability still pushes a task
		// that does nothing.
		yield break;
	}
	
	protected BattleBoard OpposingBoard
	{
		get { return this.AceScripter.GetOpposingBoard(m_unitInstance); }
	}

	// ===========================================================================
	//	Helpers
	// ===========================================================================
	public void SendVisualTask( AbstractVisualTask visualTask )
	{
		// The visual task is fired tagged with this unit's id and this ability's instance id.
		m_unitInstance.Board.BattleSimulation.FireUnitAbilityEffect( m_unitInstance.Id, AbilityInstanceId, visualTask );
	}
	
	/// <summary>
	/// Factory-made abilities record this ability and its unit as their source. The generic form
	/// below casts with as, which gives null when the created ability is not a T.
	/// </summary>
	protected AbilityBase CreateAbility( string abilityId )
	{
		AbilityBase ability = m_unitInstance.BattleSimulation.AbilityFactory.CreateBattleAbility( abilityId );
		ability.SourceAbilityInstanceId = AbilityInstanceId;
		ability.SourceUnitInstanceId = this.UnitInstance.Id;
		return ability;
	}
	
	protected T CreateAbility<T>( string abilityId ) where T : AbilityBase
	{
		AbilityBase ability = m_unitInstance.BattleSimulation.AbilityFactory.CreateBattleAbility( abilityId );
		ability.SourceAbilityInstanceId = AbilityInstanceId;
		ability.SourceUnitInstanceId = this.UnitInstance.Id;
		return ability as T;
	}
	
	protected uint SendAbilityDamageToEnemy( uint damage, DamageType damageType, UnitInstance enemyUnit )
	{
		// Ability-sourced damage scales by hit streak unless told otherwise.
		return SendAbilityDamageToEnemy( damage, damageType, enemyUnit, true );
	}
	protected uint SendAbilityDamageToEnemy( uint damage, DamageType damageType, UnitInstance enemyUnit, bool scaleByStreak )
	{
		return SendDamageToEnemy( damage, damageType, DamageSource.Ability, enemyUnit, scaleByStreak, null, -1 );
	}
	
	protected uint SendAttackOverrideDamageToEnemy( uint damage, DamageType damageType, UnitInstance enemyUnit )
	{
		return SendAttackOverrideDamageToEnemy( damage, damageType, enemyUnit, true );
	}
	protected uint SendAttackOverrideDamageToEnemy( uint damage, DamageType damageType, UnitInstance enemyUnit, bool scaleByStreak )
	{
		// Attack-override damage takes the same path as ability damage but is tagged
		// DamageSource.Attack.
		return SendDamageToEnemy( damage, damageType, DamageSource.Attack, enemyUnit, scaleByStreak, null, -1 );
	}
	
	public uint SendDamageToEnemy( uint damage, DamageType damageType, DamageSource damageSource, UnitInstance enemyUnit, bool scaleByStreak, string stringAttribution, int intAttribution )
	{
		if (enemyUnit == null)
		{
			// best to check if we have a valid enemy unit before calling and do applicable stuff before hand, but as a safe guard
			Debug.LogError( "DUDE whats your problem, enemyUnit is NULL. HOW DO YOU KILL THAT WHICH HAS NO LIFE" );
			return 0;
		}

		// The streak tier is filled in only for player units with scaleByStreak; any other case
		// stores -1.
		int tier = BattleConstants.CalculateTierForHitStreak(m_unitInstance.Owner.HitStreak);
		DamagePacket dp = new DamagePacket()
		{
			Damage = damage,
			DamageType = damageType,
			StreakTier = scaleByStreak && m_unitInstance.IsPlayerUnit ? tier : -1,
			DamageSource = damageSource,
			StringAttribution = stringAttribution,
			IntAttribution = intAttribution,
		};
		// The owning unit adjusts the packet before streak scaling, so its changes are scaled as
		// well.
		m_unitInstance.ModifyOutgoingDamage( ref dp, enemyUnit );

		// Then perform the multiplier on dp.Damage
		if (scaleByStreak)
		{
			// Damage is multiplied by the streak factor, and the product is converted back to
			// uint.
			dp.Damage = (uint)(dp.Damage * GetHitStreakAbilityDamageMultiplier());
		}

		// now send the damage packet straight to receivedamage
		return enemyUnit.ReceiveDamagePacket(dp, m_unitInstance);
	}
	
	protected Fx GetHitStreakAbilityDamageMultiplier()
	{
		// Non-player units use a streak of 0.
		uint currentStreak = m_unitInstance.IsPlayerUnit ? m_unitInstance.Owner.HitStreak : 0;
		// Computes (100 + bonus) / 100 in Fx, where the bonus comes from the streak. For example,
		// a bonus of 25 gives 125 / 100.
		return (Fx)(100 + BattleConstants.CalculateStreakAbilityMultiplier( currentStreak )) / (Fx)100;
	}

	public virtual SyncHash GetSyncHash()
	{
		// Hashes ids, timers, use counts and the casting flag, but not the unit, metadata or
		// rules. Two abilities with the same ids and counters therefore hash the same. A subclass
		// can override this to add its own state.
		SyncHash sh = new SyncHash(0);
		sh += m_abilityInstanceId;
		sh += m_sourceAbilityInstanceId;
		sh += m_sourceUnitInstanceId;
		
		sh += m_isTimed;
		sh += m_remainingDuration;

		sh += m_hasLimitedUses;
		sh += m_remainingUses;
		
		sh += m_chargeTimer;
		sh += m_isCasting;
		sh += m_castTimer;
		
		return ( sh );
	}
	
	public static string GetLocalizedStringForDamageType( DamageType damageType )
	{
		switch (damageType)
		{
		case DamageType.Fire:
			return Localization.Instance.Get( "constDamageTypeFire" ) ;
		case DamageType.Water:
			return Localization.Instance.Get( "constDamageTypeWater" ) ;
		case DamageType.Nature:
			return Localization.Instance.Get( "constDamageTypeNature" ) ;
		case DamageType.Light:
			return Localization.Instance.Get( "constDamageTypeLight" ) ;
		case DamageType.Dark:
			return Localization.Instance.Get( "constDamageTypeDark" ) ;
		case DamageType.True:
			return Localization.Instance.Get( "constDamageTypeTrue" ) ;
		}
		// Any damage type outside the six listed returns an empty string.
		return string.Empty;
	}
	protected string GetColorTagForDamageType( DamageType damageType )
	{
		switch (damageType)
		{
			case DamageType.Fire:
				return Localization.Instance.Get( "constTextRed" ) ;
			case DamageType.Water:
				return Localization.Instance.Get( "constTextBlue" ) ;
			case DamageType.Nature:
				return Localization.Instance.Get( "constTextGreen" ) ;
			case DamageType.Light:
				return Localization.Instance.Get( "constTextYellow" ) ;
			case DamageType.Dark:
				return Localization.Instance.Get( "constTextPurple" ) ;
			case DamageType.True:
				return Localization.Instance.Get( "constTextSilver" ) ;
		}
		// Any unlisted damage type falls back to the default color key.
		return Localization.Instance.Get( "constTextDefaultColor" );
	}
	
	protected uint GetCurrentTaskId()
	{
		return m_unitInstance.Board.BattleSimulation.CurrentTaskId;
	}

	// Subscription functions here 
	public virtual void OnAdd()
	{ }
	
	public virtual void OnAbilityStack( AbilityBase abilityToStack )
	{ }
	
	public virtual void OnArrive()
	{ }
	
	public virtual void OnRemove()
	{ }
	
	public virtual void OnDeath()
	{ }
	
	/// <summary>
	/// The ref bool parameters let an override change the flag that the caller passed in; the base
	/// leaves it untouched.
	/// </summary>
	public virtual void OnIntentToMove( Vector2i targetTile, ref bool shouldMove )
	{ }

	public virtual void OnIntentToAttack( UnitInstance defender, ref bool shouldAttack )
	{ }
	
	public virtual void OnIntentToDefend( UnitInstance attacker, ref bool shouldAttack )
	{ }
	
	public virtual void OnIntentToAbility( uint abilityInstanceId, ref bool shouldAbility )
	{ }

	public virtual void OnWillAttack( UnitInstance defender )
	{ }
	
	public virtual void OnWillDefend( UnitInstance attacker )
	{ }
	
	public virtual void OnAttackFinish( UnitInstance defender, uint finalDamageDealt, SkirmishParameters skirmishParameters, TimingScore[] scores )
	{ }
	
	public virtual void OnDefendFinish( UnitInstance attacker, uint finalDamageDealt, SkirmishParameters skirmishParameters, TimingScore[] scores )
	{ }
	
	public virtual void OnNewOpposingBoard( uint newOpposingBoardIndex )
	{ }

	public virtual void OnUnitMoved( UnitInstance unitThatMoved, Vector2i newTile, Vector2i oldTile, bool voluntary )
	{ }

	public virtual void OnUnitSpawned( UnitInstance spawnedUnit )
	{ }
	
	public virtual void OnUnitDying( UnitInstance unit )
	{ }
	
	public virtual void OnChildAbilityRemoved( AbilityBase ability )
	{ }
	
	// Other functions
	public virtual void Tick( Fx deltaTimeInSeconds )
	{ }

	public virtual void UpdateStats( UnitStatsCard statsCard )
	{ }
	
	public virtual bool CanActivateAbility()
	{
		// Checks the activation rule against board state. Any passes, and Custom passes with a
		// warning. EnemyAny needs a unit on the opposing board, and EnemySameLane needs an enemy
		// in this unit's lane. AllyAdjacent needs a unit on this board next to this one, and
		// EmptyTile needs a free position on this board. An unlisted rule warns and passes.
		if (m_activationRule == AbilityActivationRule.Any)
		{
			return true;
		}
		
		if (m_activationRule == AbilityActivationRule.Custom)
		{
			Debug.LogWarning( "CanActivateAbility should be overridden when activation rule is custom" );
			return true;
		}
		
		if (m_activationRule == AbilityActivationRule.EnemyAny)
		{
			BattleBoard enemyBoard = AceScripter.GetOpposingBoard( m_unitInstance );
			return enemyBoard.UnitCount > 0;
		}
		if (m_activationRule == AbilityActivationRule.EnemySameLane)
		{
			return AceScripter.ExistsEnemyInSameLane( m_unitInstance );
		}
		if (m_activationRule == AbilityActivationRule.AllyAdjacent)
		{
			List<UnitInstance> adjacentUnits = AceScripter.FilterUnitsAdjacentToTarget( AceScripter.GetUnitsOnBoard( m_unitInstance.Board ), m_unitInstance );
			return adjacentUnits.Count > 0;
		}
		if (m_activationRule == AbilityActivationRule.EmptyTile)
		{
			return AceScripter.GetNumEmptyPositions( m_unitInstance.Board ) > 0;
		}
		
		Debug.LogWarning( "Unhandled activation rule " + m_activationRule );
		return true;
	}

	public virtual bool HasValidAttackTarget( bool currentConsensus )
	{
		// Returns the consensus it was given, leaving the decision unchanged.
		return currentConsensus;
	}

	public virtual bool TryModifyAttackTarget( UnitInstance origTarget, out UnitInstance changedTarget )
	{
		// Reports no change and passes the original target back out.
		changedTarget = origTarget;
		return false;
	}
	
	public virtual void ModifyOutgoingDamage( ref DamagePacket damagePacket, UnitInstance defender )
	{ }

	public virtual void ModifyIncomingDamage( ref DamagePacket damagePacket, UnitInstance attacker )
	{ }

	public virtual uint AbsorbDamage( uint damage, ref DamagePacket originalDamagePacket )
	{
		// The absorb hooks return the damage they receive, so nothing is absorbed unless a
		// subclass overrides them.
		return damage;
	}
	
	public virtual uint AbsorbArmorDamage( uint damage, ref DamagePacket originalDamagePacket )
	{
		return damage;
	}
	
	public virtual uint AbsorbBarrierDamage( uint damage, ref DamagePacket originalDamagePacket )
	{
		return damage;
	}
	
	public virtual Fx ConsumeATBIncr( Fx atbMeterIncr )
	{
		// Returns the ATB increment unchanged, consuming none of it.
		return atbMeterIncr;
	}
}
