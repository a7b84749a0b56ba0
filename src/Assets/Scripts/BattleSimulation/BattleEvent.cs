/*
 * A single mutable record describes one battle event. Its Type tag decides which of a small set of
 * shared slots carry meaning. Each Init method sets the tag and the slots that type uses, then
 * returns the same instance so construction and initialization can chain. The per-type getters
 * read those same slots back under type-specific names. Init methods never clear slots they do not
 * use, so an instance reused without Cleanup keeps values from its previous event. Clone copies
 * the two lists but shares every other reference payload.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleEvent {

	// Types
	public enum Type {
		/// <summary>
		/// None is value 0 and is the tag that Cleanup restores, so a freshly built or cleaned
		/// event reports no type until an Init method runs.
		/// </summary>
		None = 0,
		CommandError,
		FeedbackMessage,
		Reset,
		NewActiveTask,
		NewActiveBoard,
		UnitSpawned,
		RealTimeStarted,
		UnitMovedAlongPath,
		UnitReady,
		UnitAbilityCharged,
		UnitAbilityCastStarted,
		UnitAbilityCastEnded,
		UnitAbilityActivated,
		UnitAbilityEffect,
		UnitAttackStarted,
		UnitComboUpdated,
		UnitAttackEnded,
		UnitTookDamage,
		UnitHealed,
		UnitHealthChanged,
		UnitTransformed,
		UnitElementChanged,
		UnitBuffChanged,
		UnitDied,
		Finished,
	}

	// Instance Variables
	private Type m_eventType;
	/// <summary>
	/// Set only through ParentTaskId. No Init method or Cleanup path reads it other than to reset
	/// it to 0.
	/// </summary>
	private uint m_parentTaskId;
	/// <summary>
	/// The attribution pair is never written by an Init method; it is set through the properties
	/// and compared only in MatchesAttribution.
	/// </summary>
	private string m_stringAttribution0;
	private int m_intAttribution0;
	/// <summary>
	/// Generic payload slots shared across event types. m_uintValue0 holds a task id, board index,
	/// ability instance id, old streak or new health depending on the tag, so a value is meaningful
	/// only through the getter that matches EventType.
	/// </summary>
	private string m_stringValue0;
	private bool m_boolValue0;
	private uint m_uintValue0;
	private uint m_uintValue1;
	private uint m_uintValue2;
	/// <summary>
	/// m_unitIdValue0 holds the subject unit for most types, the attacker for attack events and the
	/// killer for UnitDied. m_unitIdValue1 is used only for the defender.
	/// </summary>
	private uint m_unitIdValue0;
	private uint m_unitIdValue1;
	private UnitMetaData m_unitMetaDataValue0;
	private UnitMetaData m_unitMetaDataValue1;
	private TimingScore m_timingScoreValue0;
	private List<UnitMoveEvent> m_movePathValue0;
	private List<uint> m_unitIds;
	private AbstractVisualTask m_visualTask;
	private SkirmishParameters m_skirmishParameters;
	/// <summary>
	/// Also reused by UnitElementChanged, which writes only the packet's DamageType field.
	/// </summary>
	private DamagePacket m_damagePacket;

	// Constructor
	public BattleEvent() {
		// Running Cleanup here gives a new instance exactly the state of a cleaned one, including
		// the Miss timing score.
		Cleanup();
	}

	// Cloning
	public BattleEvent Clone() {
		// The object initializer can set private fields because it runs inside the class. Only the
		// path and unit-id lists are copied into new List instances, so editing the clone's lists
		// leaves the source intact. List elements and the metadata, visual task and skirmish
		// references still point at the same objects.
		return new BattleEvent() {
			m_eventType = this.m_eventType,
			m_parentTaskId = this.m_parentTaskId,
			m_stringAttribution0 = this.m_stringAttribution0,
			m_intAttribution0 = this.m_intAttribution0,
			m_stringValue0 = this.m_stringValue0,
			m_boolValue0 = this.m_boolValue0,
			m_uintValue0 = this.m_uintValue0,
			m_uintValue1 = this.m_uintValue1,
			m_uintValue2 = this.m_uintValue2,
			m_unitIdValue0 = this.m_unitIdValue0,
			m_unitIdValue1 = this.m_unitIdValue1,
			m_unitMetaDataValue0 = this.m_unitMetaDataValue0,
			m_unitMetaDataValue1 = this.m_unitMetaDataValue1,
			m_timingScoreValue0 = this.m_timingScoreValue0,
			m_movePathValue0 = (this.m_movePathValue0 != null) ? new List<UnitMoveEvent>(this.m_movePathValue0) : null,
			m_unitIds = (this.m_unitIds != null) ? new List<uint>(this.m_unitIds) : null,
			m_visualTask = this.m_visualTask,
			m_skirmishParameters = this.m_skirmishParameters,
			m_damagePacket = this.m_damagePacket,
		};
	}

	// Cleanup
	public void Cleanup() {
		// Cleanup is the only method that resets every slot, because each Init overwrites just its
		// own. An event taken from reuse should pass through here before a new Init, or getters
		// such as PrimaryUnitId can return the previous event's data.
		m_eventType = Type.None;
		m_parentTaskId = 0;
		m_stringAttribution0 = null;
		m_intAttribution0 = 0;
		m_stringValue0 = null;
		m_boolValue0 = false;
		m_uintValue0 = 0;
		m_uintValue1 = 0;
		m_uintValue2 = 0;
		m_unitIdValue0 = 0;
		m_unitIdValue1 = 0;
		m_unitMetaDataValue0 = null;
		m_unitMetaDataValue1 = null;
		m_timingScoreValue0 = TimingScore.Miss;
		m_movePathValue0 = null;
		m_unitIds = null;
		m_visualTask = null;
		m_skirmishParameters = null;
		m_damagePacket = default(DamagePacket);
	}

	// Matches Attribution
	public bool MatchesAttribution(string strAttribution, int intAttribution) {
		// A null or empty string and an int of -1 act as wildcards for their half of the match.
		// For example, (null, 3) matches any event whose AttributionInt0 is 3, ("x", -1) matches
		// only events attributed to "x", and (null, -1) matches every event.
		return
			((string.IsNullOrEmpty(strAttribution) || strAttribution == m_stringAttribution0) &&
			 (intAttribution == -1 || intAttribution == m_intAttribution0));
	}

	// Event Type
	public Type EventType {
		// Read-only; the tag changes only through an Init method or Cleanup.
		get { return m_eventType; }
	}

	// Parent Task Id
	public uint ParentTaskId {
		get { return m_parentTaskId; }
		set { m_parentTaskId = value; }
	}

	// Attribution String 0
	public string AttributionString0 {
		get { return m_stringAttribution0; }
		set { m_stringAttribution0 = value; }
	}

	// Attribution Int 0
	public int AttributionInt0 {
		get { return m_intAttribution0; }
		set { m_intAttribution0 = value; }
	}

	// Primary Unit Id
	public uint PrimaryUnitId {
		// Returns m_unitIdValue0 whatever the tag. For UnitDied that is the killer, and for types
		// that set no unit it is 0 after Cleanup or a leftover value.
		get { return m_unitIdValue0; }
	}

	// Command Error
	public BattleEvent InitCommandError(string error) {
		m_eventType = Type.CommandError;
		m_stringValue0 = error;
		return this;
	}
	public string CommandError_Error {
		get { return m_stringValue0; }
	}

	// Feedback Message
	public BattleEvent InitFeedbackMessage(string strMessage) {
		m_eventType = Type.FeedbackMessage;
		m_stringValue0 = strMessage;
		return this;
	}
	public string FeedbackMessage_StrMessage {
		get { return m_stringValue0; }
	}

	// OUTCOMING

	// Reset
	public BattleEvent InitReset() {
		m_eventType = Type.Reset;
		return this;
	}

	// New Active Task
	public BattleEvent InitNewActiveTask(uint newActiveTaskId) {
		// NewActiveTask and NewActiveBoard both use m_uintValue0, so only EventType tells a task
		// id from a board index.
		m_eventType = Type.NewActiveTask;
		m_uintValue0 = newActiveTaskId;
		return this;
	}
	public uint NewActiveTask_NewActiveTaskId {
		get { return m_uintValue0; }
	}

	// New Active Board
	public BattleEvent InitNewActiveBoard(uint newActiveBoardIndex) {
		m_eventType = Type.NewActiveBoard;
		m_uintValue0 = newActiveBoardIndex;
		return this;
	}
	public uint NewActiveBoard_NewActiveBoardIndex {
		get { return m_uintValue0; }
	}

	// Unit Spawned
	public BattleEvent InitUnitSpawned(uint unitId) {
		m_eventType = Type.UnitSpawned;
		m_unitIdValue0 = unitId;
		return this;
	}
	public uint UnitSpawned_UnitId {
		get { return m_unitIdValue0; }
	}

	// Real Time Started
	public BattleEvent InitRealTimeStarted(bool revived) {
		m_eventType = Type.RealTimeStarted;
		m_boolValue0 = revived;
		return this;
	}
	public bool RealTimeStarted_Revived {
		get { return m_boolValue0; }
	}

	// Unit Moved Along Path
	public BattleEvent InitUnitMovedAlongPath(uint unitId, List<UnitMoveEvent> path) {
		m_eventType = Type.UnitMovedAlongPath;
		m_unitIdValue0 = unitId;
		// The caller's path is copied, so later changes to that list do not alter the event. A
		// null path makes the List constructor throw.
		m_movePathValue0 = new List<UnitMoveEvent>(path);
		return this;
	}
	public uint UnitMovedAlongPath_UnitId {
		get { return m_unitIdValue0; }
	}
	/// <summary>
	/// Returns the event's own list, not a copy, so changes made through it alter this event.
	/// </summary>
	public List<UnitMoveEvent> UnitMovedAlongPath_Path {
		get { return m_movePathValue0; }
	}

	// Unit Ready
	public BattleEvent InitUnitReady(uint unitId) {
		m_eventType = Type.UnitReady;
		m_unitIdValue0 = unitId;
		return this;
	}
	public uint UnitReady_UnitId {
		get { return m_unitIdValue0; }
	}

	// Unit Ability Charged
	public BattleEvent InitUnitAbilityCharged(uint unitId, uint abilityInstanceId) {
		m_eventType = Type.UnitAbilityCharged;
		m_unitIdValue0 = unitId;
		m_uintValue0 = abilityInstanceId;
		return this;
	}
	public uint UnitAbilityCharged_UnitId {
		get { return m_unitIdValue0; }
	}
	public uint UnitAbilityCharged_AbilityInstanceId {
		get { return m_uintValue0; }
	}

	// Unit Ability Cast Started
	public BattleEvent InitUnitAbilityCastStarted(uint unitId, uint abilityInstanceId) {
		m_eventType = Type.UnitAbilityCastStarted;
		m_unitIdValue0 = unitId;
		m_uintValue0 = abilityInstanceId;
		return this;
	}
	public uint UnitAbilityCastStarted_UnitId {
		get { return m_unitIdValue0; }
	}
	public uint UnitAbilityCastStarted_AbilityInstanceId {
		get { return m_uintValue0; }
	}

	// Unit Ability Cast Ended
	public BattleEvent InitUnitAbilityCastEnded(uint unitId, uint abilityInstanceId) {
		m_eventType = Type.UnitAbilityCastEnded;
		m_unitIdValue0 = unitId;
		m_uintValue0 = abilityInstanceId;
		return this;
	}
	public uint UnitAbilityCastEnded_UnitId {
		get { return m_unitIdValue0; }
	}
	public uint UnitAbilityCastEnded_AbilityInstanceId {
		get { return m_uintValue0; }
	}

	// Unit Ability Activated
	public BattleEvent InitUnitAbilityActivated(uint unitId, uint abilityInstanceId) {
		m_eventType = Type.UnitAbilityActivated;
		m_unitIdValue0 = unitId;
		m_uintValue0 = abilityInstanceId;
		return this;
	}
	public uint UnitAbilityActivated_UnitId {
		get { return m_unitIdValue0; }
	}
	public uint UnitAbilityActivated_AbilityInstanceId {
		get { return m_uintValue0; }
	}

	// Unit Ability Effect
	public BattleEvent InitUnitAbilityEffect(uint unitId, uint abilityInstanceId, AbstractVisualTask visualTask) {
		m_eventType = Type.UnitAbilityEffect;
		m_unitIdValue0 = unitId;
		m_uintValue0 = abilityInstanceId;
		// Stored by reference; the event does not own or copy the visual task.
		m_visualTask = visualTask;
		return this;
	}
	public uint UnitAbilityEffect_UnitId {
		get { return m_unitIdValue0; }
	}
	public uint UnitAbilityEffect_AbilityInstanceId {
		get { return m_uintValue0; }
	}
	public AbstractVisualTask UnitAbilityEffect_VisualTask {
		get { return m_visualTask; }
	}

	// Unit Attack Started
	public BattleEvent InitUnitAttackStarted(uint attackerId, uint defenderId, SkirmishParameters skirmishParams) {
		// Attack started and attack ended fill identical slots, and only the tag distinguishes
		// them.
		m_eventType = Type.UnitAttackStarted;
		m_unitIdValue0 = attackerId;
		m_unitIdValue1 = defenderId;
		m_skirmishParameters = skirmishParams;
		return this;
	}
	public uint UnitAttackStarted_AttackerId {
		get { return m_unitIdValue0; }
	}
	public uint UnitAttackStarted_DefenderId {
		get { return m_unitIdValue1; }
	}
	public SkirmishParameters UnitAttackStarted_SkirmishParameters {
		get { return m_skirmishParameters; }
	}

	// Unit Combo Updated
	public BattleEvent InitUnitComboUpdated(TimingScore timingScore, uint oldStreak, uint newStreak) {
		m_eventType = Type.UnitComboUpdated;
		// The old streak goes in m_uintValue0 and the new one in m_uintValue1, so the getters can
		// report the change, for example from 4 to 0 when the streak breaks.
		m_timingScoreValue0 = timingScore;
		m_uintValue0 = oldStreak;
		m_uintValue1 = newStreak;
		return this;
	}
	public TimingScore UnitComboUpdated_TimingScore {
		get { return m_timingScoreValue0; }
	}
	public uint UnitComboUpdated_OldStreak {
		get { return m_uintValue0; }
	}
	public uint UnitComboUpdated_NewStreak {
		get { return m_uintValue1; }
	}

	// Unit Attack Ended
	public BattleEvent InitUnitAttackEnded(uint attackerId, uint defenderId, SkirmishParameters skirmishParams) {
		m_eventType = Type.UnitAttackEnded;
		m_unitIdValue0 = attackerId;
		m_unitIdValue1 = defenderId;
		m_skirmishParameters = skirmishParams;
		return this;
	}
	public uint UnitAttackEnded_AttackerId {
		get { return m_unitIdValue0; }
	}
	public uint UnitAttackEnded_DefenderId {
		get { return m_unitIdValue1; }
	}
	public SkirmishParameters UnitAttackEnded_SkirmishParameters {
		get { return m_skirmishParameters; }
	}

	// Unit Took Damage
	public BattleEvent InitUnitTookDamage(uint unitId, DamagePacket damagePacket) {
		m_eventType = Type.UnitTookDamage;
		m_unitIdValue0 = unitId;
		m_damagePacket = damagePacket;
		return this;
	}
	public uint UnitTookDamage_UnitId {
		get { return m_unitIdValue0; }
	}
	public DamagePacket UnitTookDamage_DamagePacket {
		get { return m_damagePacket; }
	}

	// Unit Healed
	public BattleEvent InitUnitHealed(uint unitId, uint newHealth, uint healing) {
		m_eventType = Type.UnitHealed;
		m_unitIdValue0 = unitId;
		m_uintValue0 = newHealth;
		m_uintValue1 = healing;
		return this;
	}
	public uint UnitHealed_UnitId {
		get { return m_unitIdValue0; }
	}
	public uint UnitHealed_NewHealth {
		get { return m_uintValue0; }
	}
	public uint UnitHealed_Healing {
		get { return m_uintValue1; }
	}

	// Unit Health Changed
	public BattleEvent InitUnitHealthChanged(uint unitId, uint newHealth, uint newArmor, uint newBarrier) {
		// The only type that uses all three uint slots: health, armor and barrier, in that order.
		m_eventType = Type.UnitHealthChanged;
		m_unitIdValue0 = unitId;
		m_uintValue0 = newHealth;
		m_uintValue1 = newArmor;
		m_uintValue2 = newBarrier;
		return this;
	}
	public uint UnitHealthChanged_UnitId {
		get { return m_unitIdValue0; }
	}
	public uint UnitHealthChanged_NewHealth {
		get { return m_uintValue0; }
	}
	public uint UnitHealthChanged_NewArmor {
		get { return m_uintValue1; }
	}
	public uint UnitHealthChanged_NewBarrier {
		get { return m_uintValue2; }
	}

	// Unit Transformed
	public BattleEvent InitUnitTransformed(uint unitId, UnitMetaData oldMetaData, UnitMetaData newMetaData) {
		m_eventType = Type.UnitTransformed;
		m_unitIdValue0 = unitId;
		m_unitMetaDataValue0 = oldMetaData;
		m_unitMetaDataValue1 = newMetaData;
		return this;
	}
	public uint UnitTransformed_UnitId {
		get { return m_unitIdValue0; }
	}
	public UnitMetaData UnitTransformed_OldMetaData {
		get { return m_unitMetaDataValue0; }
	}
	public UnitMetaData UnitTransformed_NewMetaData {
		get { return m_unitMetaDataValue1; }
	}

	// Unit Element Changed
	public BattleEvent InitUnitElementChanged(uint unitId, DamageType newElement) {
		m_eventType = Type.UnitElementChanged;
		m_unitIdValue0 = unitId;
		// The element is kept in the damage packet's DamageType, and the packet's other fields
		// keep whatever they held before.
		m_damagePacket.DamageType = newElement;
		return this;
	}
	public uint UnitElementChanged_UnitId {
		get { return m_unitIdValue0; }
	}
	public DamageType UnitElementChanged_NewElement {
		get { return m_damagePacket.DamageType; }
	}

	// Unit Buff Changed
	public BattleEvent InitUnitBuffChanged(uint unitId, bool hasBuff) {
		m_eventType = Type.UnitBuffChanged;
		m_unitIdValue0 = unitId;
		m_boolValue0 = hasBuff;
		return this;
	}
	public uint UnitBuffChanged_UnitId {
		get { return m_unitIdValue0; }
	}
	public bool UnitBuffChanged_HasBuff {
		get { return m_boolValue0; }
	}

	// Unit Died
	public BattleEvent InitUnitsDied(List<uint> unitIds, uint killerUnitId) {
		m_eventType = Type.UnitDied;
		// The id list is copied, and the killer goes into m_unitIdValue0, so PrimaryUnitId reports
		// the killer rather than a dead unit.
		m_unitIds = new List<uint>(unitIds);
		m_unitIdValue0 = killerUnitId;
		return this;
	}
	public List<uint> UnitDied_UnitIds {
		get { return m_unitIds; }
	}
	public uint UnitDied_KillerUnitId {
		get { return m_unitIdValue0; }
	}

	// Finished
	public BattleEvent InitFinished(bool playerVictory) {
		m_eventType = Type.Finished;
		// m_boolValue0 is shared with RealTimeStarted and UnitBuffChanged, and its meaning depends
		// on the tag.
		m_boolValue0 = playerVictory;
		return this;
	}
	public bool Finished_PlayerVictory {
		get { return m_boolValue0; }
	}
}
