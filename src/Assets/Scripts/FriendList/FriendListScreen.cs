/*
 * Shows the local player's friends as a vertically scrolling list of pooled items, keeping only
 * the rows near the viewport active and loaded. Initialize shows a loading indicator and starts
 * CreateFriends on the shell root. CreateFriends fetches helper data for every friend id, builds
 * one item per friend, sorts them by the current filter and hands off to PlaceFriendItems, which
 * stacks the rows and sizes the scroll content. m_friendItems is the ordered list shared by
 * layout, scrolling, the filter modal, transitions, removal and Cleanup. Clicking a row opens a
 * popup that can call RemoveFriend, which drops the row locally, lays the list out again and sends
 * the removal request.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class FriendListScreen : GenericMenuFilterScreen
{
	#region Protected and Private Variables
		[SerializeField] private TMPro.TextMeshProUGUI m_friendLimitText = null;
		/// <summary>
		/// Ordered list of the rows' sortable units. Layout order, scroll visibility and slide
		/// transitions all follow this order, and filtering replaces it with a newly sorted list.
		/// </summary>
		private List<SortableUnit> m_friendItems	= null;
		/// <summary>
		/// Set when an intro transition starts before any rows exist. PlaceFriendItems then runs
		/// the slide itself and clears the flag.
		/// </summary>
		private bool m_slideIn = false;
		/// <summary>
		/// Stays true from Awake until OnTransitionInFinished. CreateFriends may hold back building
		/// rows while it is set.
		/// </summary>
		private bool m_transitioningIn = true;

		/// <summary>
		/// Sort options offered by the filter modal that ActionKey opens.
		/// </summary>
		private static List<FilterModal.FilterType> s_friendFilters = new List<FilterModal.FilterType>() 
		{
			FilterModal.FilterType.Active,
			FilterModal.FilterType.Element,
			FilterModal.FilterType.Power,
			FilterModal.FilterType.Level,
			FilterModal.FilterType.Rarity
		};
	#endregion

	#region Protected and Private Methods
		// ============================================================================================================
		protected override void Awake()
		// ============================================================================================================
		{
			base.Awake();

			// Rows are first sorted by activity until the user picks another filter.
			m_currFilter = FilterModal.FilterType.Active;

			m_friendItems = new List<SortableUnit>();

			// Cleared only by OnTransitionInFinished.
			m_transitioningIn = true;

			// Each scroll event reruns the visibility test in ScrollValueChanged, so rows load and
			// unload as they enter or leave the viewport.
			m_scrollRect.onValueChanged.AddListener(ScrollValueChanged);
		}

		// ============================================================================================================
		public override void Initialize(StateParameters parameters)
		// ============================================================================================================
		{
			base.Initialize(parameters);

			if(m_loadingItemsParent != null)
			{
				m_loadingItemsParent.SetActive(true);

				if(m_loadingItemsText != null)
				{
					m_loadingItemsText.text = Localization.Instance.Get("strFriendListLoadingFriends");
				}
			}

			PlayerDataDB localPlayerData = GameMaster.Instance.LocalPlayerData;

			List<string> friends = localPlayerData.Friends;

			// With stress testing on, the friend list is padded up to 100 entries by cycling
			// through the existing ids. For example, 3 friends gain 97 more entries: friends[0],
			// friends[1], friends[2], friends[0] and so on. The index i%size stays within the
			// original entries. An empty list is skipped, which also keeps the modulo from
			// dividing by zero.
			if(DataLibrary.STRESS_TEST_ENABLED && friends.Count > 0)
			{
				int targetCount = 100;
				int size = friends.Count;

				if(size < targetCount)
				{
					for(int i=0; i<targetCount-size; i++)
					{
						string s = friends[i%size];
						friends.Add(s);
					}
				}
			}

			// Shows the count and limit right away. PlaceFriendItems writes this text again once
			// the rows exist.
			m_friendLimitText.text = string.Format(Localization.Instance.Get("strFriendListLimitText"), friends.Count, localPlayerData.MaxFriendSpace);
            // The coroutine runs on the shell root, so its lifetime follows that object rather
            // than this screen.
            m_shellRoot.StartCoroutine(CreateFriends(friends));
		}

		// ============================================================================================================
		private void ScrollValueChanged(Vector2 position)
		// ============================================================================================================
		{
			// Row tops sit at y = 0, -h, -2h and so on, so -yPos is a row's distance below the
			// content top. A row counts as visible when that distance falls within one row height
			// of the viewport window [scroll offset, scroll offset + viewport height]. Example:
			// rows 100 high, a 500 viewport and offset 0 keep rows at distances -100 to 600
			// active.
			RectTransform contentRect = ContentTransform;
			float scrollHeight = (m_scrollRect.transform as RectTransform).rect.height;

			foreach(SortableUnit unit in m_friendItems)
			{
				FriendListItemController unitItem = unit.VisualObject as FriendListItemController;

				RectTransform itemRect = unitItem.transform as RectTransform;
				float yPos = itemRect.anchoredPosition.y;
				float height = itemRect.sizeDelta.y;

				bool active = unitItem.gameObject.activeSelf;
				bool shouldBeActive = !((-yPos) < (contentRect.anchoredPosition.y-height) || (-yPos) > (contentRect.anchoredPosition.y + scrollHeight + height));

				// Hidden rows are moved out of the content rect and their images are unloaded.
				// Rows that come back into view are parented back into the content, and their
				// image and animator state are restored.
				if(active && !shouldBeActive)
				{
					// turn off this item
					unitItem.transform.SetParent(this.transform, false);
					unitItem.gameObject.SetActive(false);
					unitItem.UnitCardController.UnloadImage();
				}
				else if(!active && shouldBeActive)
				{
					// create this thing
					unitItem.transform.SetParent(contentRect, false);
					unitItem.gameObject.SetActive(true);
					unitItem.enabled = true;
					unitItem.UnitCardController.LoadImage(true, m_shellRoot);
					unitItem.UpdateAnimatorTrigger();
				}

				yPos -= height;
			}
		}

		// ============================================================================================================
		private IEnumerator CreateFriends(List<string> friends)
		// ============================================================================================================
		{
			// get all the helpers for these players
			TGetHelper getHelper = new TGetHelper(friends.ToArray(), null, null);
			YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
			UnityEngine.Debug.Log("send helper request");
			float startTime = UnityEngine.Time.time;
			// Waits for the network request for all friends' helper data. The elapsed time is
			// measured so the code below can tell whether the reply took longer than a frame.
			yield return networkManager.SendRequest(getHelper);
			float requestTime = UnityEngine.Time.time - startTime;
			UnityEngine.Debug.Log("finished helper request, requestTime: " + requestTime + ", deltaTime: " + UnityEngine.Time.deltaTime);

			if(getHelper.Success)
			{
				// delay the creation of the list item if we're transitioning in too...
				// the delay gives the layout elements a chance to update
				while(m_transitioningIn && requestTime >= UnityEngine.Time.deltaTime+0.01f)
				{
					yield return null;
				}

				foreach(string friendId in friends)
				{
					// Looks up each friend's helper data by player id through a static call on
					// TGetHelper, after the request above has succeeded.
					HelperUnitDataDB helperData = TGetHelper.GetHelperDataFromPlayerId(friendId);
					CreateFriend(friendId, helperData);
				}

				// update m_friendItems
				m_friendItems = FilterModal.FilterUnits(m_currFilter, m_friendItems);

				UnityEngine.Debug.Log("place friend items");
				// The first layout places rows at the canvas width rather than 0. Any pending
				// slide then moves them to x = 0.
				PlaceFriendItems(m_shellRoot.CanvasReferenceWidth);
			}
			else
			{
				UnityEngine.Debug.Log("error loading friends... retry");
				// On failure, the coroutine starts itself again with the same id list and no delay
				// or retry limit.
				m_shellRoot.StartCoroutine(CreateFriends(friends));
			}
		}

		// ============================================================================================================
		private void CreateFriend(string friendId, HelperUnitDataDB helperData)
		// ============================================================================================================
		{
			string friendItemName = "FriendListItem";

			FriendListItemController newItem = null;

			newItem = CreateNewFriendListItem(friendItemName);

			newItem.State = FriendListItemController.FriendState.Active;
			newItem.HelperData = helperData;

			newItem.OnClick += OnFriendClicked;

			// Adds the row to the menu transforms, whose count decides in
			// DoTransitionAnimationMain whether a slide has to be deferred.
			m_menuItemTransforms.Add(newItem.transform as RectTransform);
		}

		// ============================================================================================================
		protected FriendListItemController CreateNewFriendListItem(string prefabName)
		// ============================================================================================================
		{
			// Gets a pooled or new instance of the named prefab and registers its sortable unit at
			// the end of m_friendItems. Rows from this call are returned to the pool through
			// RemoveFriend or Cleanup.
			GameObject newItem = GameMaster.Instance.PrefabFactory.GetOrCreatePrefab(prefabName);

			FriendListItemController newItemController = newItem.GetComponent<FriendListItemController>();
			newItemController.enabled = true;
			m_friendItems.Add(newItemController.SortableUnit);

			return newItemController;
		}

		// ============================================================================================================
		private void PlaceFriendItems(float offsetX)
		// ============================================================================================================
		{
			// Stacks every row top to bottom in m_friendItems order at x = offsetX. It applies the
			// same visibility window as ScrollValueChanged, sizes the content to the total row
			// height and refreshes the empty-state and limit texts. It also wires the card
			// delegates and runs any deferred slide-in.
			if(m_loadingItemsParent != null)
			{
				m_loadingItemsParent.SetActive(false);
			}

			// specify the height of the content (scroll) rect
			RectTransform contentRect = ContentTransform;
			float scrollHeight = (m_scrollRect.transform as RectTransform).rect.height;

			Debug.Log("scrollRectHeight: " + scrollHeight);

			float startY = 0;

			foreach(SortableUnit unit in m_friendItems)
			{
				FriendListItemController unitItem = unit.VisualObject as FriendListItemController;

				RectTransform itemRect = unitItem.transform as RectTransform;
				float height = itemRect.sizeDelta.y;

				// make it active if it's within the scrolling range... otherwise deactivate it
				if(-startY < (contentRect.anchoredPosition.y-height) || -startY > (contentRect.anchoredPosition.y + scrollHeight + height))
				{
					unitItem.gameObject.SetActive(false);
					unitItem.transform.SetParent(this.transform, false);
					unitItem.UnitCardController.UnloadImage();
				}
				else
				{
					unitItem.gameObject.SetActive(true);
					unitItem.transform.SetParent(contentRect, false);
					unitItem.UnitCardController.LoadImage(true, m_shellRoot);
				}

				// Positions are set for every row, including inactive ones, so later scrolls can
				// test their y values.
				itemRect.anchoredPosition = new Vector2(offsetX, startY);

				startY -= height;
			}

			// The content height equals the sum of all row heights. For example, 12 rows 100 high
			// give a content height of 1200.
			contentRect.sizeDelta = new Vector2(contentRect.sizeDelta.x, -startY);

			Debug.Log("friend items count: " + m_friendItems.Count + ", " + m_noItemsParent);
			if(m_friendItems.Count == 0)
			{
				m_noItemsParent.SetActive(true);

				m_noItemsText.text = Localization.Instance.Get("strFriendListNoFriends");
			}
			else
			{
				m_noItemsParent.SetActive(false);
			}

			m_friendLimitText.text = string.Format(Localization.Instance.Get("strFriendListLimitText"), m_friendItems.Count, GameMaster.Instance.LocalPlayerData.MaxFriendSpace);


			// The same list object goes to every card along with that card's index. It grows
			// during the loop, so once the loop ends each card's list holds every card's sortable
			// unit in display order.
			List<SortableUnit> changeCardList = new List<SortableUnit>();

			for(int i = 0; i < m_friendItems.Count; i++)
			{
				FriendListItemController friendListItemController = m_friendItems[i].VisualObject as FriendListItemController;
				UnitCardController unitCardController = friendListItemController.UnitCardController;

				changeCardList.Add(unitCardController.SortableUnit);

				unitCardController.SetChangeCardDelegate(ChangeCard, changeCardList, i);
			}

			// Runs the slide deferred by an intro that began before the rows existed.
			if(m_slideIn)
			{
				MenuItemTransitions.SlideItems(this, m_friendItems, m_contentTransform.anchoredPosition.y, 0f);
				m_slideIn = false;
			}

			m_updateScrolling = true;
		}

		// ============================================================================================================
		private void ChangeCard(List<SortableUnit> changeCardList, int index)
		// ============================================================================================================
		{

		}

		// ============================================================================================================
		private IEnumerator BaseTransitionHelper(string transitionName)
		// ============================================================================================================
		{
			// Returns the base class's transition enumerator so the override below can yield on
			// it.
			return base.DoTransitionAnimationMain(transitionName);
		}

		// ============================================================================================================
		protected override IEnumerator DoTransitionAnimationMain(string transitionName)
		// ============================================================================================================
		{
			// Intro transitions slide rows in to x = 0, and outro transitions slide them out to
			// the canvas width. When no rows exist yet, the intro only sets m_slideIn and
			// PlaceFriendItems slides them later. In both cases the base transition runs
			// afterwards.
			if(transitionName == "DoIntroNew" || transitionName == "DoIntroRestore")
			{
				if(m_menuItemTransforms.Count == 0)
				{
					m_slideIn = true;
				}
				else
				{
					m_slidingDestX = 0;
					MenuItemTransitions.SlideItems(this, m_friendItems, m_contentTransform.anchoredPosition.y, m_slidingDestX);
				}
				m_alreadySlidingItems = true;
			}
			else if(transitionName == "DoOutroDelete" || transitionName == "DoOutroHide")
			{
				m_slidingDestX = m_shellRoot.CanvasReferenceWidth;
				MenuItemTransitions.SlideItems(this, m_friendItems, m_contentTransform.anchoredPosition.y, m_slidingDestX);
				m_alreadySlidingItems = true;
			}

			yield return StartCoroutine(BaseTransitionHelper(transitionName));
		}

		// ============================================================================================================
		private void OnFriendClicked(FriendListItemController item)
		// ============================================================================================================
		{
			HelperOptionsPopupParameters parameters = new HelperOptionsPopupParameters();
			parameters.friendListItem = item;
			parameters.removeFriendDelegate = RemoveFriend;

            // Friends who are available or cooling down get the active popup, and all other
            // friends get the inactive one. Both popups receive RemoveFriend as the delegate.
            if (item.Available() || item.State == FriendListItemController.FriendState.Cooldown)
            {
                StateBehavior.RunState("friendActivePopup", parameters);
            }
            else
            {
                StateBehavior.RunState("friendInactivePopup", parameters);
            }

		}

		// ============================================================================================================
		private void RemoveFriend(FriendListItemController item)
		// ============================================================================================================
		{
			// The player id is read before Cleanup and recycling, since the row may be reused
			// afterwards. The row is removed locally without waiting for the request to finish.
			StartCoroutine(SendRemoveFriend(item.HelperData.PlayerId));

			m_menuItemTransforms.Remove(item.transform as RectTransform);
			m_friendItems.Remove(item.SortableUnit);
			item.Cleanup();
			GameMaster.Instance.PrefabFactory.RecyclePrefab(item.gameObject);

			// Re-lays out the remaining rows at x = 0, closing the gap left by the removed row.
			PlaceFriendItems(0);
		}

		// ============================================================================================================
		private IEnumerator SendRemoveFriend(string playerId)
		// ============================================================================================================
		{
			TRemoveFriend removeFriend = new TRemoveFriend(playerId);

			YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
			yield return networkManager.SendRequest(removeFriend);

			// The server reply only produces a warning log on failure. The row already removed
			// locally is not restored.
			if(removeFriend.Success)
			{

			}
			else
			{
				Debug.LogWarning("remove friend call failed: " + removeFriend.FailReason);
			}
		}
		#endregion

		#region Public and Internal Methods

		/// <summary>
		// Button filter click
		/// </summary>
		// ============================================================================================================
		public override void ActionKey(string key)
		// ============================================================================================================
		{
			// The sort button toggles the filter modal, opening it on the current rows and filter
			// or closing it if it is already open. All other keys go to the base class.
			if(key == "ButtonSort")
			{
				if(m_filterModal == null)
				{
					m_filterModal = FilterModal.CreateFilterModal(m_filterParent, s_friendFilters, m_friendItems, FilterClicked, m_currFilter);
				}
				else
				{
					RemoveFilterModal();
				}
			}
			else
			{
				base.ActionKey(key);
			}
		}

		// ============================================================================================================
		public void FilterClicked(FilterModal.FilterType filterType, List<SortableUnit> sortedUnits)
		// ============================================================================================================
		{
			// Takes the modal's sorted list as the new row order, lays out again at x = 0 and
			// closes the modal.
			m_currFilter = filterType;
			m_friendItems = sortedUnits;

			PlaceFriendItems(0);

			RemoveFilterModal();
		}

		// ============================================================================================================
		public override void OnTransitionInFinished()
		// ============================================================================================================
        {
			base.OnTransitionInFinished();
			m_transitioningIn = false;
        }

		// ============================================================================================================
		protected override void Cleanup()
		// ============================================================================================================
		{
			// Every row's handlers and card are cleaned up and its object is returned to the
			// prefab pool before the list is emptied and the base cleanup runs.
			foreach(SortableUnit unit in m_friendItems)
			{
				FriendListItemController unitItem = unit.VisualObject as FriendListItemController;
				unitItem.Cleanup();
				GameMaster.Instance.PrefabFactory.RecyclePrefab(unitItem.gameObject);
			}
			m_friendItems.Clear();

			base.Cleanup();
		}
		#endregion
}
