/*
 * A list row for a friend request, built around a unit card. It shows the sender's name, level and
 * time since last activity, and passes click, accept and reject taps on to subscribers as events
 * carrying the row itself. Its sortable unit lives on the card and points back to this row through
 * VisualObject, so code that sorts units can find the row. Setting HelperData fills in the card's
 * unit, the name, the level and the activity text in one step. Cleanup prepares the row for
 * pooling by dropping subscribers and resetting the card.
 */
using UnityEngine;
using TMPro;

public class FriendRequestListItem : MonoBehaviour
{
	#region Events
		public event EventDelegate OnClick;
		public event EventDelegate OnAccept;
		public event EventDelegate OnReject;
	#endregion

	#region Protected and Private Variables
		[SerializeField] private TextMeshProUGUI m_friendNameText = null;
		[SerializeField] private TextMeshProUGUI m_friendLevelText = null;
		[SerializeField] private TextMeshProUGUI m_activeText = null;
		[SerializeField] private UnitCardController m_unit = null;

		/// <summary>
		/// Seconds since the player's last activity, as worked out from server time in the
		/// HelperData setter.
		/// </summary>
		private float m_timeSinceActive = 0;

		/// <summary>
		/// The invite message this row stands for. It is only stored and handed back.
		/// </summary>
		MessageDataDB m_invite = null;
		HelperUnitDataDB m_helperData = null;
	#endregion

	#region Protected and Private Methods
	#endregion

	#region Public and Internal Methods
		#region Properties
			// ============================================================================================================
			public SortableUnit SortableUnit 
			// ============================================================================================================
			{
				get
				{ 
					return m_unit.SortableUnit;
				}
				// Stores the unit on the card, then points its VisualObject back at this row so
				// lookups from the unit reach this row.
				set
				{
					m_unit.SortableUnit = value;
					m_unit.SortableUnit.VisualObject = this;
				}
			}

			// ============================================================================================================
			public string FriendNameText 
			// ============================================================================================================
			{
				get
				{ 
					return m_friendNameText.text;
				}
				set
				{
					m_friendNameText.text = value;
				}
			}

			// ============================================================================================================
			public string FriendLevelText 
			// ============================================================================================================
			{
				get
				{ 
					return m_friendLevelText.text;
				}
				set
				{
					m_friendLevelText.text = value;
				}
			}

			// ============================================================================================================
			public string ActiveText
			// ============================================================================================================
			{
				get
				{ 
					return m_activeText.text;
				}
				set
				{
					m_activeText.text = value;
				}
			}

			// ============================================================================================================
			public MessageDataDB Invite
			// ============================================================================================================
			{
				get
				{ 
					return m_invite;
				}
				set
				{
					m_invite = value;
				}
			}

			// ============================================================================================================
			public HelperUnitDataDB HelperData
			// ============================================================================================================
			{
				get
				{ 
					return m_helperData;
				}
				set
				{
					// A null value is stored but leaves the shown texts and card unchanged. A
					// non-null value fills all of them.
					m_helperData = value;

					if(m_helperData != null)
					{
						Debug.Log("helperdata: " + m_helperData + ", " + m_helperData.BasicUnitData.UnitMetaId);
						// The card gets a new inventory unit built from the helper's basic unit
						// data. If the unit id is null or empty, the card's unit is cleared
						// instead.
						if(!string.IsNullOrEmpty(m_helperData.BasicUnitData.UnitMetaId))
						{
							InventoryUnitData = new InventoryUnitDataDB(m_helperData.BasicUnitData);
						}
						else
						{
							InventoryUnitData = null;
						}

						FriendNameText = m_helperData.DisplayName;
						FriendLevelText = string.Format(Localization.Instance.Get("strFriendLevel"), m_helperData.PlayerLevel);

						Debug.Log("currservertime: " + GameMaster.Instance.NetworkManager.CurrentServerTime + ", lastactivitytime: " + m_helperData.LastActivityTime);
						// Elapsed time is the current server time minus the last activity time.
						// For example, 90 seconds gives a TimeSinceActive of 90, which is
						// formatted into the active text.
						System.TimeSpan elapsedTime = GameMaster.Instance.NetworkManager.CurrentServerTime.Subtract(m_helperData.LastActivityTime);
						TimeSinceActive = (float)elapsedTime.TotalSeconds;
					}
				}
			}

			// ============================================================================================================
			public InventoryUnitDataDB InventoryUnitData
			// ============================================================================================================
			{
				get
				{ 
					return m_unit.InventoryUnitData;
				}
				set
				{
					m_unit.InventoryUnitData = value;
				}
			}

			// ============================================================================================================
			public UnitCardController UnitCardController
			// ============================================================================================================
			{
				get
				{ 
					return m_unit;
				}
			}

			// ============================================================================================================
			public float TimeSinceActive
			// ============================================================================================================
			{
				get
				{ 
					return m_timeSinceActive;
				}
				set
				{
					m_timeSinceActive = value;
					// Setting the value also rewrites the active text through the localized time
					// format, so the two stay in step.
					ActiveText = GameUtil.ConvertTime(Localization.Instance.Get("strFriendActiveTime"), m_timeSinceActive, false);
				}
			}
		#endregion

		// ============================================================================================================
		public void OnClicked()
		// ============================================================================================================
		{
			// Each tap handler raises its event with this row only when the event has subscribers.
			if(OnClick != null)
			{
				OnClick(this);
			}
		}

		// ============================================================================================================
		public void OnClickAccept()
		// ============================================================================================================
		{
			if(OnAccept != null)
			{
				OnAccept(this);
			}
		}

		// ============================================================================================================
		public void OnClickReject()
		// ============================================================================================================
		{
			if(OnReject != null)
			{
				OnReject(this);
			}
		}

		// ============================================================================================================
		private void Awake()
		// ============================================================================================================
		{
			// Creates a sortable unit if the card has none. The back link is then set in every
			// case, so the card's unit always points to this row.
			if(m_unit.SortableUnit == null)
			{
				this.SortableUnit = new SortableUnit();
			}

			m_unit.SortableUnit.VisualObject = this;
		}

		// ============================================================================================================
		public void Cleanup()
		// ============================================================================================================
		{
			// Setting the events to null drops every subscriber, so a pooled row cannot call the
			// handlers of the list that used it before.
			OnClick = null;
			OnAccept = null;
			OnReject = null;

			if(m_unit != null)
			{
				// Resets the card and shows its loading texture, then points the card's sortable
				// unit back to this row after the card's own cleanup.
				m_unit.Cleanup();
				m_unit.Portrait.ShowLoadingTexture();
				m_unit.SortableUnit.VisualObject = this;
			}
		}


		// ============================================================================================================
		public delegate void EventDelegate(FriendRequestListItem item);
		// ============================================================================================================
	#endregion
}
