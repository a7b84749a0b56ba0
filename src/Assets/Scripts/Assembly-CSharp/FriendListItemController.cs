/*
 * Shows one friend's helper entry: name, level, a unit card and a status drawn from four states.
 * Assigning HelperData derives the unit data, labels and state from the helper record and the
 * local player's helper cooldowns. The State setter switches the matching visuals and queues an
 * animator trigger that LateUpdate sends, and TimeSinceActive fills the cooldown or inactive text.
 * The card's SortableUnit points back to this controller so ActiveComparer can sort entries by
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FriendListItemController : MonoBehaviour {
	public enum FriendState {
		Visitor,
		Active,
		Cooldown,
		Inactive
	}

	public delegate void EventDelegate(FriendListItemController item);

	/// <summary>
	/// Orders by the enum's declared order, Visitor, Active, Cooldown, Inactive; equal states fall
	/// back to m_sortedIndex as set by FilterModal.FilterUnits, and nulls go last. Every non-null
	/// unit's VisualObject must be a FriendListItemController or the cast throws.
	/// </summary>
	public class ActiveComparer : IComparer<SortableUnit> {
		public int Compare(SortableUnit first, SortableUnit second) {
			if (first != null && second != null) {
				FriendState firstState	= ((FriendListItemController)first.VisualObject).State;
				FriendState secondState	= ((FriendListItemController)second.VisualObject).State;
				int initStateDiff		= firstState.CompareTo(secondState);
				if (initStateDiff == 0) {
					// unit is same state so sort it in the order that it originally was
					initStateDiff		= first.m_sortedIndex.CompareTo(second.m_sortedIndex);
				}
				return initStateDiff;
			} else if (first == null && second == null) {
				return 0;
			} else if (first != null) {
				return -1;
			}
			return 1;
		}
	}

	[SerializeField] private TextMeshProUGUI	m_friendNameText;
	[SerializeField] private TextMeshProUGUI	m_friendLevelText;
	[SerializeField] private TextMeshProUGUI	m_activeStatusText;
	[SerializeField] private TextMeshProUGUI	m_inactiveStatusText;
	[SerializeField] private TextMeshProUGUI	m_cooldownStatusText;
	[SerializeField] private TextMeshProUGUI	m_visitorStatusText;
	[SerializeField] private RectTransform		m_baseActive;
	[SerializeField] private RectTransform		m_baseInactive;
	[SerializeField] private RectTransform		m_baseVisitor;
	[SerializeField] private RectTransform		m_cooldownImageTransform;
	[SerializeField] private GameObject			m_activeBorder;
	[SerializeField] private GameObject			m_inactiveBorder;
	[SerializeField] private GameObject			m_visitorBorder;
	[SerializeField] private TextMeshProUGUI	m_activeText;
	[SerializeField] private TextMeshProUGUI	m_requestSentText;
	[SerializeField] private OkraButton			m_button;
	[SerializeField] private UnitCardController	m_unit;
	[SerializeField] private RectTransform		m_requestHelpBase;
	[SerializeField] private TextMeshProUGUI	m_requestHelpDescription;
	[SerializeField] private Animator			m_animator;

	private HelperUnitDataDB	m_helperData;
	private FriendState			m_friendState			= FriendState.Active;
	/// <summary>
	/// Seconds left in the cooldown while in Cooldown, otherwise seconds since the friend's last
	/// activity.
	/// </summary>
	private float				m_timeSinceActive;

	public event EventDelegate OnClick;

	/// <summary>
	/// Set when m_trigger should be sent to the animator on the next LateUpdate.
	/// </summary>
	private bool				m_updateTrigger;
	private string				m_trigger				= "endSwapFriendLevel";

	public SortableUnit SortableUnit {
		get {
			return m_unit.SortableUnit;
		}
		set {
			// Back-link needed by ActiveComparer's cast.
			value.VisualObject			= this;
			m_unit.SortableUnit			= value;
		}
	}

	/// <summary>
	/// Set this to propagate all needed data
	/// </summary>
	public HelperUnitDataDB HelperData {
		get {
			return m_helperData;
		}
		set {
			m_helperData				= value;
			if (value != null) {
				// A helper with no unit id gets no unit data on the card.
				if (!string.IsNullOrEmpty(value.BasicUnitData.UnitMetaId)) {
					InventoryUnitData	= new InventoryUnitDataDB(value.BasicUnitData);
				} else {
					InventoryUnitData	= null;
				}
				FriendNameText			= value.DisplayName;
				FriendLevelText			= string.Format(Localization.Instance.Get("strFriendLevel"), value.PlayerLevel);

				PlayerDataDB playerData = GameMaster.Instance.LocalPlayerData;

				DateTime availableTime = DateTime.UtcNow;
				// TryGetValue replaces the current time with the stored availability time; if that
				// time is 90 seconds from now, m_timeSinceActive becomes 90 and the state
				// Cooldown. A helper that is unavailable but has no stored entry falls to the else
				// branch.
				if (!playerData.Times.IsHelperAvailable(value.PlayerId, availableTime) && playerData.Times.HelperAvailibilities.TryGetValue(value.PlayerId, out availableTime)) {
					TimeSpan cooldownTime	= availableTime.Subtract(DateTime.UtcNow);
					m_timeSinceActive		= (float)cooldownTime.TotalSeconds;
					State					= FriendState.Cooldown;
				} else {
					// Elapsed time is measured against the server clock, not the device clock.
					DateTime currTime		= GameMaster.Instance.NetworkManager.CurrentServerTime;
					TimeSpan pastTime		= currTime.Subtract(value.LastActivityTime);
					m_timeSinceActive		= (float)pastTime.TotalSeconds;
					// The test reads the state left by an earlier assignment or Cleanup: coming
					// from Visitor or Cooldown the entry goes straight to Active with no activity
					// check.
					if (m_friendState == FriendState.Visitor || m_friendState == FriendState.Cooldown) {
						State				= FriendState.Active;
					} else {
						if (!GameConstants.IsPlayerConsideredActive(currTime, value.LastActivityTime, value.TimeZoneOffsetMinutes)) {
							State			= FriendState.Inactive;
							RequestHelpDescription	= string.Format(Localization.Instance.Get("strFriendRequestDescription"), Localization.Instance.Get("strFriendDescIdle"));
						} else {
							State			= FriendState.Active;
						}
					}
				}
				// Re-run so the status text matches the final state and time.
				TimeSinceActive				= m_timeSinceActive;
			}
		}
	}
	
	/// <summary>
	/// Get/Set the visible text name of this friend's information
	/// </summary>
	public string FriendNameText {
		get {
			return m_friendNameText.text;
		}
		set {
			m_friendNameText.text = value;
		}
	}
	
	/// <summary>
	/// Get/Set the visible level of this friend
	/// </summary>
	public string FriendLevelText {
		get {
			return m_friendLevelText.text;
		}
		set {
			m_friendLevelText.text = value;
		}
	}

	public string ActiveText {
		get {
			return m_activeText.text;
		}
		set {
			m_activeText.text = value;
		}
	}

	public string RequestHelpDescription {
		get {
			if (m_requestHelpDescription == null) {
				return string.Empty;
			}
			return m_requestHelpDescription.text;
		}
		set {
			if (m_requestHelpDescription != null) {
				m_requestHelpDescription.text	= value;
			}
		}
	}

	/// <summary>
	/// Get/Set this friend's active state as it will appear visibly
	/// </summary>
	public FriendState State {
		get {
			return m_friendState;
		}
		set {
			// Every element is first set for the new state; the switch below then adjusts level
			// text, button graphic and animator trigger.
			m_friendState = value;
			m_cooldownImageTransform.gameObject.SetActive(false);
			m_friendLevelText.gameObject.SetActive(	m_friendState == FriendState.Active || m_friendState == FriendState.Visitor);
			m_baseActive.gameObject.SetActive(		m_friendState == FriendState.Active);
			m_activeBorder.gameObject.SetActive(	m_friendState == FriendState.Active);
			if (m_activeStatusText != null) {
				m_activeStatusText.gameObject.SetActive(	m_friendState == FriendState.Active);
			}
			m_baseInactive.gameObject.SetActive(	m_friendState == FriendState.Inactive || m_friendState == FriendState.Cooldown);
			m_inactiveBorder.gameObject.SetActive(	m_friendState == FriendState.Inactive);
			m_inactiveStatusText.gameObject.SetActive(m_friendState == FriendState.Inactive);
			if (m_baseVisitor != null) {
				m_baseVisitor.gameObject.SetActive(	m_friendState == FriendState.Visitor);
				m_visitorBorder.gameObject.SetActive(	m_friendState == FriendState.Visitor);
				m_visitorStatusText.gameObject.SetActive(	m_friendState == FriendState.Visitor);
			}
			m_friendLevelText.gameObject.SetActive(	false);
			if (m_cooldownImageTransform != null) {
				m_cooldownImageTransform.gameObject.SetActive(	m_friendState == FriendState.Cooldown);
				m_cooldownStatusText.gameObject.SetActive(m_friendState == FriendState.Cooldown);
			}
			if (m_activeText != null) {
				m_activeText.gameObject.SetActive(false);
			}
			if (m_requestSentText != null) {
				m_requestSentText.gameObject.SetActive(false);
			}
			if (m_requestHelpBase != null) {
				m_requestHelpBase.gameObject.SetActive(false);
			}

			// hide friend level for everyone
			m_friendLevelText.gameObject.SetActive(false);

			// Cooldown and Inactive keep the end trigger; Active and Visitor use the start
			// trigger.
			string triggerName					= "endSwapFriendLevel";
			switch (m_friendState) {
				case FriendState.Active:
					// show friend level for active friends
					m_friendLevelText.gameObject.SetActive(true);
					if (m_button != null) {
						m_button.targetGraphic		= m_baseActive.GetComponent<Image>();
					}
					triggerName					= "startSwapFriendLevel";
					break;
				case FriendState.Visitor:
					// show friend level for visitors
					m_friendLevelText.gameObject.SetActive(true);
					if (m_button != null) {
						m_button.targetGraphic		= m_baseVisitor.GetComponent<Image>();
					}
					triggerName					= "startSwapFriendLevel";

					break;
				case FriendState.Cooldown:
					m_activeText.gameObject.SetActive(true);
					if (m_button != null) {
						m_button.targetGraphic		= m_baseInactive.GetComponent<Image>();
					}
					break;
				case FriendState.Inactive:
					m_baseActive.gameObject.SetActive(false);
					if (m_requestHelpBase != null) {
						m_requestHelpBase.gameObject.SetActive(true);
					}
					if (m_button != null) {
						m_button.targetGraphic		= m_baseInactive.GetComponent<Image>();
					}
					break;
			}
			
			m_trigger					= triggerName;
			// The trigger is only queued here; LateUpdate sends it.
			m_updateTrigger				= true;
			TimeSinceActive				= m_timeSinceActive;
		}
	}

	/// <summary>
	/// Get/Set this friend's unit information - entire display data!
	/// </summary>
	public InventoryUnitDataDB InventoryUnitData {
		get {
			return m_unit.InventoryUnitData;
		}
		set {
			// Sets the back-link before the card receives the new data.
			m_unit.SortableUnit.VisualObject	= this;
			m_unit.SetInventoryUnitData(value, false);
		}
	}

	public UnitCardController UnitCardController {
		get {
			return m_unit;
		}
	}

	public float TimeSinceActive {
		get {
			return m_timeSinceActive;
		} set {
			m_timeSinceActive	= value;
			// Only Cooldown and Inactive have a time label; the value is stored for every state.
			switch (m_friendState) {
				case FriendState.Active:
					break;
				case FriendState.Visitor:
					break;
				case FriendState.Cooldown:
					ActiveText = GameUtil.ConvertTime(Localization.Instance.Get("strFriendCooldownLeft"), m_timeSinceActive, false);
					break;
				case FriendState.Inactive:
					m_inactiveStatusText.text	= GameUtil.ConvertTime(Localization.Instance.Get("strFriendInactive"), m_timeSinceActive, false);
					break;
			}
		}
	}

	public void UpdateAnimatorTrigger() {
		m_updateTrigger	= true;
	}

	/// <summary>
	/// Sends a queued trigger, and also re-enables the animator and resends the current trigger on
	/// any frame it is found disabled.
	/// </summary>
	private void LateUpdate() {
		if (m_updateTrigger) {
			m_updateTrigger			= false;
			if (m_animator != null) {
				m_animator.enabled	= true;
				m_animator.SetTrigger(m_trigger);
			}
		}

		if (m_animator != null && !m_animator.enabled) {
			m_animator.enabled	= true;
			m_animator.SetTrigger(m_trigger);
		}
	}

	/// <summary>
	/// Only Active and Visitor entries count as available.
	/// </summary>
	public bool Available() {
		return m_friendState == FriendState.Active || m_friendState == FriendState.Visitor;
	}

	public void OnClicked() {
		if (OnClick != null) OnClick(this);
	}

	private void Start() {
		// Links the card's sortable unit back to this controller for ActiveComparer.
		m_unit.SortableUnit.VisualObject			= this;
	}

	public void Cleanup() {
		OnClick					= null;
		// Resets the field without running the State setter, so the visuals stay as they were
		// until the next assignment, and the next HelperData assignment starts from Active.
		m_friendState			= FriendState.Active;
		if (m_unit != null) {
			m_unit.Cleanup();
			// The back-link is set again after the card's own Cleanup.
			m_unit.SortableUnit.VisualObject	= this;
		}
	}
}
