/*
 * Shows the local player's incoming friend invites as a scrolling list and sends accept or reject
 * answers to the server. Initialize starts two coroutines on the shell root. One marks unseen
 * invites as viewed. The other fetches helper data for every sender, builds one list item per
 * invite and lays them out with PlaceFriendItems. Only items near the viewport are kept parented
 * and loaded, both at layout time and on every scroll. Answers go through AnswerInvite, which
 * waits on m_waitForPopupTransition so that no request starts while a popup that opened it is
 * still closing.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class FriendRequestScreen : GenericMenuFilterScreen {

	[SerializeField] private GameObject m_noRequestsObject;
    [SerializeField] private GameObject m_loadingRequestsObject;

	[SerializeField] private OkraButton m_acceptAllButton;
	[SerializeField] private OkraButton m_rejectAllButton;
	[SerializeField] private OkraButton m_filterButton;


	/// <summary>
	/// Display order of the list items; filtering replaces this list, and AnswerInvite and Cleanup
	/// remove from it.
	/// </summary>
	private List<SortableUnit> m_friendItems;
	/// <summary>
	/// Set when the intro transition runs before any item exists, so the slide-in is deferred until
	/// PlaceFriendItems.
	/// </summary>
	private bool m_slideIn;

	// Filter Types
	private static List<FilterModal.FilterType> s_friendFilters = new List<FilterModal.FilterType>()
	{
		FilterModal.FilterType.Level,
		FilterModal.FilterType.Element
	};
    /// <summary>
    /// Raised when a popup opens and cleared by ConfirmPopupFinished; AnswerInvite polls it each
    /// frame before sending.
    /// </summary>
    private bool m_waitForPopupTransition;

    protected override void Awake() 
	{
		base.Awake();

		m_currFilter = FilterModal.FilterType.Level;
		
		m_friendItems = new List<SortableUnit>();
		m_scrollRect.onValueChanged.AddListener(ScrollValueChanged);
	}

	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);

        if (m_noRequestsObject != null) {
            m_noRequestsObject.SetActive(false);
        }

        if (m_loadingRequestsObject != null) {
            m_loadingRequestsObject.SetActive(true);
        }

		PlayerDataDB playerData = GameMaster.Instance.LocalPlayerData;
		List<MessageDataDB> invites = playerData.GetMessages(MessageTypes.FRIEND_INVITE);

		// Both coroutines read the same message list; only CreateInvites goes on to build and lay
		// out items.
		m_shellRoot.StartCoroutine(SetMessagesSeen(invites));
		m_shellRoot.StartCoroutine(CreateInvites(invites));
	}

	/// <summary>
	/// An item is hidden when its top lies more than one item height above the viewport, or more
	/// than one item height below it. Example: content scrolled to 300, viewport 800, item height
	/// 100. An item at y -100 gives 100 &lt; 200, so it is hidden. An item at y -1250 gives 1250
	/// &gt; 1200, so it is hidden too. Hidden items are reparented under the screen and their image
	/// is unloaded; items coming back into range are reparented into the content and reload their
	/// image.
	/// </summary>
	void ScrollValueChanged(Vector2 position) {
		
		RectTransform contentRect = ContentTransform;
		
		float parentHeight = (m_scrollRect.transform as RectTransform).rect.height;
		foreach (var sortableUnit in m_friendItems) {
			FriendRequestListItem friendItem = sortableUnit.VisualObject as FriendRequestListItem;
			RectTransform itemTransform = friendItem.transform as RectTransform;
			float itemYPos = itemTransform.anchoredPosition.y;
			float itemHeight = itemTransform.sizeDelta.y;

			bool active = friendItem.gameObject.activeSelf;
			bool needsInActive = (-itemYPos < contentRect.anchoredPosition.y - itemHeight 
				                  || -itemYPos > contentRect.anchoredPosition.y + parentHeight + itemHeight);

			if (active && needsInActive) {
				itemTransform.SetParent(this.transform, false);
				friendItem.gameObject.SetActive(false);
				friendItem.UnitCardController.UnloadImage();

			} else if (!active && !needsInActive) {
				itemTransform.SetParent(contentRect, false);
				friendItem.gameObject.SetActive(true);
				friendItem.enabled = true;
				friendItem.UnitCardController.LoadImage(true, m_shellRoot);
			}

			itemYPos -= itemHeight;
		}
	}

	/// <summary>
	/// Only unviewed invites are sent to the server; with none, no request is made. Local flags
	/// change only after the request succeeds, so a failed request leaves the invites unseen.
	/// </summary>
	IEnumerator SetMessagesSeen(List<MessageDataDB> messages) {
		List<string> unseenInvites = new List<string>();
		foreach (var invite in messages) {
			if (!invite.HasBeenViewed) {
				unseenInvites.Add(invite.MessageId);
			}
		}

		if (unseenInvites.Count == 0) {
			yield break;
		}

		TManageMessages transaction = new TManageMessages(unseenInvites, null);

		YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
		yield return networkManager.SendRequest(transaction);

		if (transaction.Success) {
			// this assumes that the messages get an id updated when needed
			foreach (var invite in messages) {
				if (!invite.HasBeenViewed) {
					invite.HasBeenViewed = true;
				}
			}
		}
	}

	IEnumerator CreateInvites(List<MessageDataDB> invites) {

		// Sender ids are de-duplicated so that one helper request covers every invite, even when a
		// player sent several.
		List<string> playerIds = new List<string>();
		foreach (var invite in invites) {
			string playerId = invite.SendingPlayerId;
			if (!playerIds.Contains(playerId)) {
				playerIds.Add(playerId);
			}
		}

		// need to get the friends helper data to display
		TGetHelper getHelper = new TGetHelper(playerIds.ToArray(), null, null);

		YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
		yield return networkManager.SendRequest(getHelper);

		// Each invite, duplicates included, gets its own item, with helper data looked up by
		// sender id after the request finishes.
		foreach (var invite in invites) {
			HelperUnitDataDB helperData = TGetHelper.GetHelperDataFromPlayerId(invite.SendingPlayerId);
			Debug.Log("create invite for: " + invite.SendingPlayerId + ", with helperdata: " + helperData);
			CreateInvite(invite, helperData);
		}


        // Pads the list to 50 items by reusing real invites in turn (3 invites give 47 extras at
        // indices i % 3). With no invites, a blank message is made for each extra.
        if (DataLibrary.STRESS_TEST_ENABLED) {
            int stressTestCount = 50;
            int actualInvitesCount = invites.Count;
            if (actualInvitesCount < stressTestCount) {
                for (int i = 0; i < (stressTestCount - actualInvitesCount); i++) {
                    MessageDataDB invite = null;
                    if (actualInvitesCount == 0) {
                        invite = new MessageDataDB();
                        invite.SendingPlayerId = "a";
                    }
                    else {
                        invite = invites[i % actualInvitesCount];
                    }
                    HelperUnitDataDB helperData = TGetHelper.GetHelperDataFromPlayerId(invite.SendingPlayerId);
                    CreateInvite(invite, helperData);
                }
            }
        }
        // The first layout uses the canvas reference width as the x offset; later re-layouts use
        // 0.
        PlaceFriendItems(m_shellRoot.CanvasReferenceWidth);
        yield return null;
	}

	/// <summary>
	/// The transform is also added to m_menuItemTransforms, whose count DoTransitionAnimationMain
	/// uses to tell whether items exist yet.
	/// </summary>
	void CreateInvite(MessageDataDB invite, HelperUnitDataDB helperData) {
		// set the listing
		string prefabName = "FriendRequestListItem";

		FriendRequestListItem newItem = null;
		newItem = CreateNewFriendRequestListItem(prefabName);
		m_menuItemTransforms.Add(newItem.transform as RectTransform);

		// run the initialization on it
		newItem.Invite = invite;
		newItem.HelperData = helperData;
		newItem.OnClick += OnFriendClicked;
		newItem.OnAccept += OnAcceptFriendRequest;
		newItem.OnReject += OnRejectFriendRequest;
	}

	
	// Create a new friend request list item
	protected FriendRequestListItem CreateNewFriendRequestListItem(string prefabName) {
		// The object may come from the prefab factory's recycled pool, so enabled is set
		// explicitly. Its SortableUnit is appended to m_friendItems, which fixes its place in the
		// layout.
		GameObject itemGO = GameMaster.Instance.PrefabFactory.GetOrCreatePrefab(prefabName);
		FriendRequestListItem item = itemGO.GetComponent<FriendRequestListItem>();
		item.enabled = true;
		m_friendItems.Add (item.SortableUnit);
		return item;
	}

	/// <summary>
	/// Items are stacked downward from y 0, each placed at the running y and then moved down by its
	/// height. Three items of height 100 sit at 0, -100 and -200, and the content height becomes
	/// 300. The same visibility test as ScrollValueChanged decides which items are parented and
	/// loaded. With no items, the empty-state object is shown and the filter and bulk buttons are
	/// disabled.
	/// </summary>
	private void PlaceFriendItems(float xOffset) {
		
		RectTransform contentRect = ContentTransform;
		float parentHeight = (m_scrollRect.transform as RectTransform).rect.height;
        Debug.Log("scrollRectHeight: " + parentHeight);
		float currY = 0f;

        if (m_loadingRequestsObject != null) {
            m_loadingRequestsObject.SetActive(false);
        }

		bool noRequests = m_friendItems.Count == 0;
		m_noRequestsObject.SetActive(noRequests);
		m_filterButton.interactable = !noRequests;
		m_acceptAllButton.interactable = !noRequests;
		m_rejectAllButton.interactable = !noRequests;
		
		foreach (var sortableUnit in m_friendItems) {
			FriendRequestListItem friendItem = sortableUnit.VisualObject as FriendRequestListItem;
			RectTransform itemTransform = friendItem.transform as RectTransform;
			float itemHeight = itemTransform.sizeDelta.y;

			bool needsInActive = (-currY < contentRect.anchoredPosition.y - itemHeight 
								  || -currY > contentRect.anchoredPosition.y + parentHeight + itemHeight);
			if (needsInActive) {
				friendItem.gameObject.SetActive(false);
				itemTransform.SetParent(this.transform, false);
				friendItem.UnitCardController.UnloadImage();

			} else {
				friendItem.gameObject.SetActive(true);
				itemTransform.SetParent(contentRect, false);
				friendItem.UnitCardController.LoadImage(true, m_shellRoot);
			}
			
			// set the position
			itemTransform.anchoredPosition = new Vector2(xOffset, currY);
			
			// update curr height
			currY -= itemHeight;
		}
		
		// set the content window height
		contentRect.sizeDelta = new Vector2(contentRect.sizeDelta.x, -currY);

        // Each card gets the shared list and its own index for card changes.
        List<SortableUnit> visibleFriends = new List<SortableUnit>();
        for (int i = 0; i < m_friendItems.Count; i++) {
            FriendRequestListItem item = m_friendItems[i].VisualObject as FriendRequestListItem;
            UnitCardController card = item.UnitCardController;
            visibleFriends.Add(card.SortableUnit);
            card.SetChangeCardDelegate(ChangeCard, visibleFriends, i);
        }
        
        // Runs the slide-in that DoTransitionAnimationMain put off because no items existed when
        // the intro played.
        if (m_slideIn)
        {
            // slide them in
            MenuItemTransitions.SlideItems(this,
                                           m_friendItems, 
										   m_contentTransform.anchoredPosition.y, 
                                           0f);
            m_slideIn = false;
        }
        
        m_updateScrolling = true;
    }

    private void ChangeCard(List<SortableUnit> changeCardList, int index){
    }

	/// <summary>
	/// Not an iterator itself, so base is accessed outside the iterator body of
	/// DoTransitionAnimationMain.
	/// </summary>
	IEnumerator BaseTransitionHelper(string transitionName) 
	{
		return base.DoTransitionAnimationMain(transitionName);
	}
	
	protected override IEnumerator DoTransitionAnimationMain(string transitionName)
	{
		// Intro transitions slide items to x 0 and outro transitions slide them to the canvas
		// width. The base transition runs after either.
		if(transitionName == "DoIntroNew" || transitionName == "DoIntroRestore")
		{
			// Items are created only after the helper request returns, so the intro can play
			// before any exist.
			if (m_menuItemTransforms.Count == 0)
			{
				// no units so gotta wait until after they're created to
				// move them into position
				m_slideIn = true;
			}
			else
			{
				// slide them in
				MenuItemTransitions.SlideItems(this,
				                               m_friendItems, 
											   m_contentTransform.anchoredPosition.y, 
				                               0f);
			}
			m_alreadySlidingItems = true;
		}
		else if(transitionName == "DoOutroDelete" || transitionName == "DoOutroHide")
		{
			// slide them out
			MenuItemTransitions.SlideItems(this,
			                               m_friendItems, 
										   m_contentTransform.anchoredPosition.y, 
			                               m_shellRoot.CanvasReferenceWidth);
			m_alreadySlidingItems = true;
		}
		
		yield return StartCoroutine(BaseTransitionHelper(transitionName));	
	}

	/// <summary>
	/// The flag is raised so that an answer chosen in the popup waits in AnswerInvite until
	/// ConfirmPopupFinished runs at the end of the popup's outro.
	/// </summary>
	void OnFriendClicked(FriendRequestListItem item) {
		FriendRequestSinglePopupParameters actionPopupParams = new FriendRequestSinglePopupParameters();
		actionPopupParams.listItem = item;
        Debug.Log("listItem " + item + " iud " + item.InventoryUnitData);
		actionPopupParams.acceptDelegate = OnAcceptFriendRequest;
		actionPopupParams.rejectDelegate = OnRejectFriendRequest;
		actionPopupParams.transitionOutFinishedDelegate = ConfirmPopupFinished;
		
		StateBehavior.RunState("friendRequestSinglePopup", actionPopupParams);
        m_waitForPopupTransition = true;
	}

	void OnAcceptFriendRequest(FriendRequestListItem item) {
        PlayerDataDB playerData = GameMaster.Instance.LocalPlayerData;
        // When the friend list is already at capacity, no request is sent and the full-list popup
        // is shown instead.
        if (playerData.FriendCount() >= (long)playerData.MaxFriendSpace) {
            StateBehavior.RunState("friendListFullPopup");
        } else {
            m_shellRoot.StartCoroutine(AnswerInvite(item, null, true));
        }
	}

	void OnRejectFriendRequest(FriendRequestListItem item) {
		m_shellRoot.StartCoroutine(AnswerInvite(item, null, false));
	}

	/// <summary>
	/// Exactly one of friendItem or friendItems is expected. A single item sends its sender id
	/// alone, and a list sends all sender ids in one request. A non-cancellable loading popup stays
	/// up for at least half a second and until the request ends, and is then removed as the top
	/// state. On success, every id the server did not fail is added as a friend when accepting,
	/// unless the server says player data was already updated. Its message is also removed and its
	/// item recycled before a re-layout at x 0. An overall failure changes nothing.
	/// </summary>
	IEnumerator AnswerInvite(FriendRequestListItem friendItem, List<FriendRequestListItem> friendItems, bool accept) {

        // Lets the popup that started this answer finish its outro before the loading popup is
        // pushed.
        while (m_waitForPopupTransition) {
            yield return null;
        }

        if (friendItem == null && friendItems == null) {
			Debug.Log("can't answer no invites");
			yield break;
		}

		LoadingServerPopupParameters lspp = new LoadingServerPopupParameters();
		lspp.allowCancel = false;

		TAnswerInvite answerInvite;
		if (friendItem != null) {
			answerInvite = new TAnswerInvite(friendItem.Invite.SendingPlayerId, null, accept);
			if (accept) {
				lspp.loadingBody = Localization.Instance.Get("strLoadingAcceptInvite");
			} else {
				lspp.loadingBody = Localization.Instance.Get("strLoadingRejectInvite");
			}
		} else {
			List<string> inviteIds = new List<string>(friendItems.Count);
			foreach (var frli in friendItems) {
				inviteIds.Add(frli.Invite.SendingPlayerId);
			}
			answerInvite = new TAnswerInvite(null, inviteIds, accept);
			if (accept) {
				lspp.loadingBody = Localization.Instance.Get("strLoadingAcceptInvites");
			} else {
				lspp.loadingBody = Localization.Instance.Get("strLoadingRejectInvites");
			}
		}

		StateBehavior.RunState("loadingServerPopup", lspp);
		
		YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
		// The request starts before the wait, so the half second overlaps the network time rather
		// than adding to it.
		Coroutine netRequest = networkManager.SendRequest(answerInvite);
		
		yield return new WaitForSeconds(0.5f);
		
		yield return netRequest;

		StateBehavior.RemoveTopState();

		if (answerInvite.Success) {
			PlayerDataDB pd = GameMaster.Instance.LocalPlayerData;
			if (friendItem != null) {
				// A failed single answer opens a popup and raises the wait flag, which
				// ConfirmPopupFinished clears when that popup finishes.
				if (!answerInvite.IdFailed(friendItem.Invite.SendingPlayerId)) {
					if (!answerInvite.UpdatedPlayerData && accept) {
						pd.AddFriend(friendItem.Invite.SendingPlayerId);
					}
					pd.RemoveMessage(friendItem.Invite);

					m_friendItems.Remove(friendItem.SortableUnit);
					friendItem.Cleanup();
					GameMaster.Instance.PrefabFactory.RecyclePrefab(friendItem.gameObject);
				} else {
					// friend list is full
					if (answerInvite.ErrorCode == OkraErrorCode.OtherPlayerFriendsListFull) {
						PlayerFriendListFullParameters pfpp = new PlayerFriendListFullParameters();
						pfpp.friendRequest = friendItem;
						// Lets the other-player-full popup reject the invite, which goes back
						// through AnswerInvite.
						pfpp.removeDelegate = OnRejectFriendRequest;
						pfpp.transitionOutFinishedDelegate = ConfirmPopupFinished;
						StateBehavior.RunState("playerFriendListFullPopup", pfpp);
					} else {
						ErrorPopupParameters epp = new ErrorPopupParameters();
						epp.title = Localization.Instance.Get("strErrorFriendRequestAcceptFailTitle");
						epp.failReason = string.Format(Localization.Instance.Get("strErrorFriendRequestAcceptFailBody"), 
						                        	   answerInvite.ErrorCodeString);
						epp.retryFunction = ConfirmPopupFinished;
						StateBehavior.RunState("errorPopup", epp);
					}
					m_waitForPopupTransition = true;
				}
			} else {
				// In bulk mode, failed ids are only logged and their items stay in the list.
				foreach (var frli in friendItems) {
					string playerId = frli.Invite.SendingPlayerId;
					if (answerInvite.IdFailed(playerId)) {
						Debug.Log("player invite failed: " + playerId);
					} else {
						if (!answerInvite.UpdatedPlayerData && accept) {
							pd.AddFriend(frli.Invite.SendingPlayerId);
						}
						pd.RemoveMessage(frli.Invite);
						
						m_friendItems.Remove(frli.SortableUnit);
						frli.Cleanup();
						GameMaster.Instance.PrefabFactory.RecyclePrefab(frli.gameObject);
					}
				}
			}

			PlaceFriendItems (0f);
		}
	}
	
	public override void ActionKey (string key)
	{
		// The filter button toggles the modal, which sorts m_friendItems and reports back through
		// FilterClicked.
		if (key == "ButtonFilter") {
			if(m_filterModal == null) {
				Debug.Log("add filter modal to " + m_filterParent);
				m_filterModal = FilterModal.CreateFilterModal(m_filterParent, 
                                                              s_friendFilters,
                                                              m_friendItems, 
						                                      FilterClicked,
                                                              m_currFilter);
			} else {
				RemoveFilterModal();
			}
        } else if (key == "AcceptAllButton") {
            PlayerDataDB playerData = GameMaster.Instance.LocalPlayerData;
            // This checks only that the list is not already full; any ids the server refuses are
            // handled one by one in AnswerInvite.
            if (playerData.FriendCount() >= (long)playerData.MaxFriendSpace) {
                StateBehavior.RunState("friendListFullPopup");
            } else { 
                GenericConfirmPopupParameters acceptGenericPopupParams = new GenericConfirmPopupParameters();
                acceptGenericPopupParams.confirmDelegate = AcceptAll;
                acceptGenericPopupParams.transitionOutFinishedDelegate = ConfirmPopupFinished;
                StateBehavior.RunState("acceptAllPopup", acceptGenericPopupParams);
            }
        } else if (key == "RejectAllButton") {
			GenericConfirmPopupParameters rejectGenericPopupParams = new GenericConfirmPopupParameters();
			rejectGenericPopupParams.confirmDelegate = RejectAll;
			rejectGenericPopupParams.transitionOutFinishedDelegate = ConfirmPopupFinished;
			StateBehavior.RunState("rejectAllPopup", rejectGenericPopupParams);
		} else {
			base.ActionKey(key);
        }
	}

    private void ConfirmPopupFinished(bool ignore) {
        m_waitForPopupTransition = false;
    }

	/// <summary>
	/// The items are copied into a new list because AnswerInvite removes entries from m_friendItems
	/// while it walks the list it was given. Nothing happens when the popup is dismissed without
	/// confirming.
	/// </summary>
	private void AcceptAll(bool confirm) {
		if (confirm) {
			Debug.Log("AcceptAll");
			List<FriendRequestListItem> friendItems = new List<FriendRequestListItem>(m_friendItems.Count);
			foreach (var sortableUnit in m_friendItems) {
				FriendRequestListItem friendItem = sortableUnit.VisualObject as FriendRequestListItem;
				friendItems.Add(friendItem);
			}
            // Held until the confirm popup's outro calls ConfirmPopupFinished.
            m_waitForPopupTransition = true;
			m_shellRoot.StartCoroutine(AnswerInvite(null, friendItems, true));
		}
	}

	/// <summary>
	/// Same as AcceptAll but answers every listed invite with a rejection.
	/// </summary>
	private void RejectAll(bool confirm) {
		if (confirm) {
			Debug.Log("RejectAll");
			List<FriendRequestListItem> friendItems = new List<FriendRequestListItem>(m_friendItems.Count);
			foreach (var sortableUnit in m_friendItems) {
				FriendRequestListItem friendItem = sortableUnit.VisualObject as FriendRequestListItem;
				friendItems.Add(friendItem);
			}
            m_waitForPopupTransition = true;
			m_shellRoot.StartCoroutine(AnswerInvite(null, friendItems, false));
		}
	}

	/// <summary>
	/// The modal's sorted list becomes the new display order.
	/// </summary>
	public void FilterClicked(FilterModal.FilterType filterType, List<SortableUnit> sortedUnits) {
		m_currFilter = filterType;
		m_friendItems = sortedUnits;
		PlaceFriendItems(0f);
		RemoveFilterModal();
	}

	/// <summary>
	/// Every item is recycled back to the prefab factory before the base cleanup runs.
	/// </summary>
	protected override void Cleanup ()
	{
		// recycle the menu items
		foreach (var sortableUnit in m_friendItems) {
			FriendRequestListItem friendItem = sortableUnit.VisualObject as FriendRequestListItem;
			friendItem.Cleanup();
			GameMaster.Instance.PrefabFactory.RecyclePrefab(friendItem.gameObject);
		}
		m_friendItems.Clear();

		base.Cleanup ();
	}
}
