/*
 * Lists the local player's visitors and friends as selectable helper cards, then opens team
 * selection or a reactivation popup when one is tapped. On the first LateUpdate it starts
 * CreateFriends, which requests helper data for all ids, builds one list item per valid entry,
 * sorts the items by the current filter and lays them out with PlaceFriendItems. Only items near
 * the visible scroll window stay parented to the content with their card image loaded, and
 * ScrollValueChanged swaps items in and out as the view moves. m_transitioningIn, cleared by
 * OnTransitionInFinished, lets item creation wait for the intro transition. m_slideIn lets an
 * intro that found no items slide them in once they are placed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class FriendSelectScreen : GenericMenuFilterScreen 
{
    /// <summary>
    /// Loading indicator, shown from Initialize until PlaceFriendItems lays out the list.
    /// </summary>
    [SerializeField]
    private GameObject m_loadingRequestsObject;

    /// <summary>
    /// Dungeon selection passed on to team selection; it is null when Initialize received
    /// parameters of another type.
    /// </summary>
    private FriendSelectParameters m_friendSelectParameters;
    /// <summary>
    /// One entry per created list item, in display order once sorted; the scroll and layout code
    /// reach each item through its VisualObject.
    /// </summary>
    private List<SortableUnit> m_friendItems;

    /// <summary>
    /// Makes LateUpdate start loading only once.
    /// </summary>
    private bool m_addFriends = true;
    /// <summary>
    /// Set when the intro runs before any item exists, so PlaceFriendItems slides the new items in
    /// itself.
    /// </summary>
    private bool m_slideIn = false;

    /// <summary>
    /// While true, CreateFriends holds off building items after a slow request;
    /// OnTransitionInFinished clears it.
    /// </summary>
    private bool m_transitioningIn = true;

    /// <summary>
    /// Sort options offered by this screen's filter modal in place of the default set.
    /// </summary>
    private static List<FilterModal.FilterType> s_friendFilters = new List<FilterModal.FilterType>(new FilterModal.FilterType[]{FilterModal.FilterType.Active,
        FilterModal.FilterType.Element,
        FilterModal.FilterType.Level});

    /// <summary>
    /// Starts on the Active filter with an empty item list, and hooks scrolling so that item
    /// visibility follows the view.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        m_currFilter = FilterModal.FilterType.Active;
        m_friendItems = new List<SortableUnit>();
        m_transitioningIn = true;

        m_scrollRect.onValueChanged.AddListener(ScrollValueChanged);
    }

    /// <summary>
    /// Shows the loading indicator until the list is placed, and keeps the dungeon selection for
    /// OnFriendClicked.
    /// </summary>
    public override void Initialize(StateParameters parameters)
    {
        base.Initialize(parameters);
        if(m_loadingRequestsObject != null)
        {
            m_loadingRequestsObject.SetActive(true);
        }
        m_friendSelectParameters = parameters as FriendSelectParameters;
    }
    
    /// <summary>
    /// Tests each item's anchored y, set by PlaceFriendItems, against a window one item height
    /// larger than the viewport on each side. Example: content scrolled to 400, viewport 800 tall,
    /// item 150 tall: an item whose offset -y lies in 250 to 1350 counts as on screen. Only items
    /// whose state changes are touched, so repeated calls leave steady items alone.
    /// </summary>
    private void ScrollValueChanged(Vector2 position)
    {
        // Unload all cards that have gone off the screen and load all cards that have gone onto screen
        RectTransform contentTransform = ContentTransform;
        float scrollRectHeight = (m_scrollRect.transform as RectTransform).rect.height;
        foreach (SortableUnit unit in m_friendItems)
        {
            FriendListItemController flic = unit.VisualObject as FriendListItemController;
            RectTransform flicTransform = flic.transform as RectTransform;
            float position_y = flicTransform.anchoredPosition.y;
            float flicHeight = flicTransform.sizeDelta.y;
            // Check if it's active or inactive 
            bool objAlreadyActive = flic.gameObject.activeSelf;
            bool objOffScreen = (-position_y < (contentTransform.anchoredPosition.y - flicHeight) || -position_y > (contentTransform.anchoredPosition.y + scrollRectHeight + flicHeight));
            // Off-screen items leave the content and drop their card image; SetParent with false
            // keeps their anchored position, so later checks still see where they belong.
            if (objAlreadyActive && objOffScreen)
            {
                // move off content and disable
                flicTransform.SetParent(transform, false);
                flic.gameObject.SetActive(false);
                flic.UnitCardController.UnloadImage();
            }
            else if (!objAlreadyActive && !objOffScreen)
            {
                // move on content and enable
                flicTransform.SetParent(contentTransform, false);
                flic.gameObject.SetActive(true);
                flic.enabled = true;
                
                // Reloading the image and the animator trigger restores what the item lost when it
                // was hidden.
                flic.UnitCardController.LoadImage(true, m_shellRoot);
                flic.UpdateAnimatorTrigger();
            }

            position_y -= flicHeight;
        }
    }

    /// <summary>
    /// Loads once, in the first LateUpdate; the coroutine runs on m_shellRoot rather than on this
    /// component.
    /// </summary>
    private void LateUpdate()
    {
        if(m_addFriends)
        {
            m_addFriends = false;
            PlayerDataDB db = GameMaster.Instance.LocalPlayerData;
            List<string> friends = db.Friends;
            List<string> visitors = db.Visitors;
            m_shellRoot.StartCoroutine(CreateFriends(visitors, friends));
        }
    }

    /// <summary>
    /// Requests helper data for visitors and friends in one call and builds items from the result.
    /// Visitors come first, and at most GameConstants.VisitorCount valid ones are used; friends
    /// have no cap. An entry is skipped when it has no helper data, no unit meta id, or an id the
    /// data library does not know. On failure a new coroutine starts with the same lists and this
    /// one ends, so retries go on until a request succeeds.
    /// </summary>
    private IEnumerator CreateFriends(List<string> visitors, List<string> friends)
    {
        List<string> allIds = new List<string>(visitors.Count + friends.Count);
        allIds.AddRange(visitors);
        allIds.AddRange(friends);
        TGetHelper getHelper = new TGetHelper(allIds.ToArray(), null, null);

        YahooNetworkManager yahooNetworkManager = GameMaster.Instance.NetworkManager;
        Debug.Log("send helper request");
        // Request duration is measured in game time and gates the wait below.
        float startTime = Time.time;
        yield return yahooNetworkManager.SendRequest(getHelper);
        float requestTime = Time.time - startTime;
        Debug.Log("finished helper request, requestTime: " + requestTime + ", deltaTime: " + Time.deltaTime);
        // The wait applies only while the intro is still running and the request took longer than
        // a frame plus 0.01 s. Example: request 0.5 s, frame 0.016 s, so 0.5 >= 0.026 and items
        // wait for OnTransitionInFinished; an answer within the same frame measures 0 and skips
        // the wait.
        if (getHelper.Success)
        {
            // if transitioning in, we should wait to create friends so transition is smoother
            while(m_transitioningIn && requestTime >= Time.deltaTime + 0.01f)
            {
                // The condition is checked again each frame, with that frame's deltaTime.
                yield return null;
            }

            // Counts only visitors that produced an item, so skipped entries do not use up the
            // cap.
            int visitorCount = 0;
            // create visitors
            foreach (string visitorId in visitors)
            {
                HelperUnitDataDB helperData = TGetHelper.GetHelperDataFromPlayerId(visitorId);

                if (helperData == null || helperData.BasicUnitData == null || string.IsNullOrEmpty(helperData.BasicUnitData.UnitMetaId))
                {
                    Debug.LogWarning("no valid basicunitdata for visitor " + visitorId);
                    continue;
                }

                UnitMetaData umd = DataLibrary.Instance.GetUnitMeta(helperData.BasicUnitData.UnitMetaId);
                if (umd == null)
                {
                    Debug.LogWarning("invalid unitmetaid for visitor " + visitorId);
                    continue;
                }

                CreateFriend(visitorId, helperData, true);
                visitorCount++;

                // Once the cap is met, the remaining visitors get no item.
                if (visitorCount >= GameConstants.VisitorCount)
                {
                    break;
                }
            }

            // create friends
            foreach (string friendId in friends)
            {
                HelperUnitDataDB helperData = TGetHelper.GetHelperDataFromPlayerId(friendId);
                if (helperData == null || helperData.BasicUnitData == null || string.IsNullOrEmpty(helperData.BasicUnitData.UnitMetaId))
                {
                    Debug.LogWarning("no valid basicunitdata for friend " + friendId);
                    continue;
                }

                // the server doesn't actually check for validity, so it may send us an invalid id
                UnitMetaData umd = DataLibrary.Instance.GetUnitMeta(helperData.BasicUnitData.UnitMetaId);
                if (umd == null)
                {
                    Debug.LogWarning("invalid unitmetaid for friend " + friendId);
                    continue;
                }
                
                CreateFriend(friendId, helperData, false);
            }

            // Stress test: pad the list with copies of the existing friends
            if (DataLibrary.STRESS_TEST_ENABLED && friends.Count > 0) {
                // Pads the list to 100 items by cycling through the friends. Example: 30 friends
                // add 70 copies, taking indices 0 to 69 modulo 30.
                int stressTestCount = 100;
                int actualFriendsCount = friends.Count;
                if (actualFriendsCount < stressTestCount) {
                    for (int i = 0; i < (stressTestCount - actualFriendsCount); ++i) {
                        string friendId = friends[i % actualFriendsCount];
                        HelperUnitDataDB helperData = TGetHelper.GetHelperDataFromPlayerId(friendId);
                        CreateFriend(friendId, helperData, false);
                    }
                }
            }

            // sort friends
            m_friendItems = FilterModal.FilterUnits(m_currFilter, m_friendItems);

            Debug.Log("place friend items");
            // Items are placed one canvas reference width to the right, the x the outro slides
            // them to; PlaceFriendItems slides them to 0 when m_slideIn is set.
            PlaceFriendItems(m_shellRoot.CanvasReferenceWidth);
        }
        else
        {
            // Error getting helpers... retry
            Debug.Log("error loading friends... retry");
            // The current coroutine ends after this line; the new one repeats the request from the
            // start.
            m_shellRoot.StartCoroutine(CreateFriends(visitors, friends));
        }
    }

    /// <summary>
    /// Builds one list item, tags it as a visitor or an active friend, routes its clicks to
    /// OnFriendClicked and adds its transform to the base menu list, whose count
    /// DoTransitionAnimationMain checks.
    /// </summary>
    private void CreateFriend(string friendId, HelperUnitDataDB helperData, bool isVisitor)
    {
        string prefabName = "FriendListItem";
        FriendListItemController flic = null;
        flic = CreateNewFriendListItem(prefabName);
        if (isVisitor)
        {
            flic.State = FriendListItemController.FriendState.Visitor;
        }
        else
        {
            flic.State = FriendListItemController.FriendState.Active;
        }
        flic.HelperData = helperData;
        flic.OnClick += OnFriendClicked;
        m_menuItemTransforms.Add(flic.transform as RectTransform);
    }
    
    /// <summary>
    /// Takes a pooled or new instance from the prefab factory and appends its SortableUnit to
    /// m_friendItems, so items keep creation order (visitors, then friends) until they are sorted.
    /// </summary>
    protected FriendListItemController CreateNewFriendListItem(string prefabName)
    {
        PrefabFactory prefabFactory = GameMaster.Instance.PrefabFactory;
        GameObject gameObj = prefabFactory.GetOrCreatePrefab(prefabName);
        FriendListItemController fic = gameObj.GetComponent<FriendListItemController>();
        fic.enabled = true;

        // We just created and got a new FLIC, so add it to our list.
        m_friendItems.Add(fic.SortableUnit);

        return fic;
    }

    /// <summary>
    /// Stacks items from y = 0 downward, each one its own height below the previous, and sets the
    /// content height to the total. Example: three items 150 tall sit at 0, -150 and -300, and the
    /// content becomes 450 tall. Visibility uses the same window test as ScrollValueChanged.
    /// </summary>
    private void PlaceFriendItems(float xOffset)
    {
        if(m_loadingRequestsObject != null)
        {
            m_loadingRequestsObject.SetActive(false);
        }

        RectTransform contentTransform = ContentTransform;
        float scrollRectHeight = (m_scrollRect.transform as RectTransform).rect.height;
        Debug.Log("scrollRectHeight: " + scrollRectHeight);
        float position_y = 0f;
        foreach(SortableUnit unit in m_friendItems)
        {
            FriendListItemController flic = unit.VisualObject as FriendListItemController;
            RectTransform flicTransform = flic.transform as RectTransform;
            float flicHeight = flicTransform.sizeDelta.y;
            if (-position_y < (contentTransform.anchoredPosition.y - flicHeight) || -position_y > (contentTransform.anchoredPosition.y + scrollRectHeight + flicHeight))
            {
                flic.gameObject.SetActive(false);
                flicTransform.SetParent(transform, false);
                flic.UnitCardController.UnloadImage();
            }
            else
            {
                flic.gameObject.SetActive(true);
                flicTransform.SetParent(contentTransform, false);
                flic.UnitCardController.LoadImage(true, m_shellRoot);
            }
            flicTransform.anchoredPosition = new Vector2(xOffset, position_y);

            position_y -= flicHeight;
        }

        // -position_y is now the summed item height, which sets how far the scroll view can move.
        contentTransform.sizeDelta = new Vector2(contentTransform.sizeDelta.x, -position_y);

        // All cards share this one list, each with its own index; the list grows as the loop runs,
        // so after the loop it holds every card.
        List<SortableUnit> changeCardList = new List<SortableUnit>();

        for (int i = 0; i < m_friendItems.Count; i++)
        {
            FriendListItemController flic = m_friendItems[i].VisualObject as FriendListItemController;
            UnitCardController ucc = flic.UnitCardController;
            changeCardList.Add(ucc.SortableUnit);
            ucc.SetChangeCardDelegate(ChangeCard, changeCardList, i);
        }

        // Consumes the flag set by an intro that ran before any item existed.
        if (m_slideIn)
        {
            MenuItemTransitions.SlideItems(m_shellRoot, m_friendItems, m_contentTransform.anchoredPosition.y, 0f);
            m_slideIn = false;
        }
        m_updateScrolling = true;
    }

    /// <summary>
    /// Receives the card-change callbacks registered in PlaceFriendItems; it performs no action.
    /// </summary>
    private void ChangeCard(List<SortableUnit> changeCardList, int index)
    {
    }

    /// <summary>
    /// Calls the base transition from an ordinary method, because base access inside an iterator
    /// body produces unverifiable code.
    /// </summary>
    private IEnumerator BaseTransitionHelper(string transitionName)
    {
        return base.DoTransitionAnimationMain(transitionName);
    }

    /// <summary>
    /// Starts the item slides before handing over to the base transition. Intros slide items to x =
    /// 0, or set m_slideIn when none exist yet; outros slide items to the canvas reference width.
    /// </summary>
    protected override IEnumerator DoTransitionAnimationMain(string transitionName)
    {
        if (transitionName == "DoIntroNew" || transitionName == "DoIntroRestore")
        {
            if (m_menuItemTransforms.Count == 0)
            {
                m_slideIn = true;
            }
            else
            {
                m_slidingDestX = 0; // inverse
                MenuItemTransitions.SlideItems(m_shellRoot, m_friendItems, m_contentTransform.anchoredPosition.y, m_slidingDestX);
                foreach (SortableUnit su in m_friendItems)
                {
                    FriendListItemController flic = su.VisualObject as FriendListItemController;
                    flic.UpdateAnimatorTrigger();
                }
            }
            m_alreadySlidingItems = true;
        }
        else if (transitionName == "DoOutroDelete" || transitionName == "DoOutroHide")
        {
            m_slidingDestX = m_shellRoot.CanvasReferenceWidth;  // inverse
            MenuItemTransitions.SlideItems(this, m_friendItems, m_contentTransform.anchoredPosition.y, m_slidingDestX);
            m_alreadySlidingItems = true;
        }

        yield return StartCoroutine(BaseTransitionHelper(transitionName));
    }

    /// <summary>
    /// Shows the friend-select tutorial popup once, then clears m_transitioningIn so a waiting
    /// CreateFriends can build its items.
    /// </summary>
    public override void OnTransitionInFinished()
    {
        base.OnTransitionInFinished();

        // play tutorial popup if neccesary
        TutorialManager tutorialManager = GameMaster.Instance.TutorialManager;
        string tutorialId = "friendSelect";
        if (!tutorialManager.HasSeenTutorial(tutorialId))
        {
            TutorialPopupParameters tpp = new TutorialPopupParameters();
            tpp.tutorialId = tutorialId;
            StateBehavior.RunState("tutorialPopup", tpp);
        }

        m_transitioningIn = false;
    }

    /// <summary>
    /// Available helpers lead to team selection with the stored dungeon selection and the helper's
    /// id; unavailable ones open the reactivation popup with the item's state and activity details.
    /// The first path needs Initialize to have received FriendSelectParameters.
    /// </summary>
    private void OnFriendClicked(FriendListItemController item)
    {
        bool status = item.Available();
        if (status)
        {
            TeamSelectParameters tsp = new TeamSelectParameters();
            tsp.dungeonStory = m_friendSelectParameters.dungeonStory;
            tsp.dungeonAct = m_friendSelectParameters.dungeonAct;
            tsp.dungeonChapter = m_friendSelectParameters.dungeonChapter;
            tsp.helperId = item.HelperData.PlayerId;
            tsp.helperIsVisitor = (item.State == FriendListItemController.FriendState.Visitor);
            StateBehavior.RunState("teamSelect", tsp);
        }

        else
        {
            ReactivateHelperPopupParameters rhpp = new ReactivateHelperPopupParameters();
            rhpp.state = item.State;
            rhpp.timeSinceActive = item.TimeSinceActive;
            rhpp.unitData = item.InventoryUnitData;
            rhpp.friendName = item.FriendNameText;
            rhpp.friendId = item.HelperData.PlayerId;
            StateBehavior.RunState("reactivateHelper", rhpp);
        }
    }

    /// <summary>
    /// ButtonSort toggles the filter modal with this screen's filter set and current items; other
    /// keys go to the base handler.
    /// </summary>
    public override void ActionKey(string key)
    {
        if (key == "ButtonSort")
        {

            Debug.Log("buttonfilter clicked: " + (m_filterParent));
            if (m_filterModal == null)
            {
                m_filterModal = FilterModal.CreateFilterModal(m_filterParent,
                                            s_friendFilters,
                                            m_friendItems,
                                            FilterClicked,
                                            m_currFilter);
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

    // Sort the friends list
    public void FilterClicked(FilterModal.FilterType filterType, List<SortableUnit> sortedUnits)
    {
        // Takes the modal's sorted list as the new display order and lays it out again at x = 0,
        // since the list is already on screen; an empty list skips the layout but still closes the
        // modal.
        m_currFilter = filterType;
        m_friendItems = sortedUnits;

        if(m_friendItems.Count > 0)
        {
            PlaceFriendItems(0);
        }

        RemoveFilterModal();
    }

    /// <summary>
    /// Returns every item to the prefab pool before the base cleanup, and empties the list so later
    /// scroll or layout calls see no recycled items.
    /// </summary>
    protected override void Cleanup()
    {
        foreach (SortableUnit su in m_friendItems)
        {
            FriendListItemController  fic = su.VisualObject as FriendListItemController;
            fic.Cleanup();
            GameMaster.Instance.PrefabFactory.RecyclePrefab(fic.gameObject);
        }

        m_friendItems.Clear();
        base.Cleanup();
    }
}

/// <summary>
/// Dungeon selection carried from the previous screen through to team selection.
/// </summary>
public class FriendSelectParameters : StateParameters
{
    public DungeonStory dungeonStory;
    public DungeonChapter dungeonChapter;
    public DungeonAct dungeonAct;
}
