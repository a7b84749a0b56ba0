/*
 * Builds and runs the story select menu. Initialize turns the sorted story data into one
 * StoryActItemController per listed story, using the player's progress and the active event
 * modifiers to decide which stories appear, which are locked and which show a new icon. Items are
 * stacked downward in the scroll content. From the first Update on, only items near the viewport
 * stay active and parented to the content, and this is recomputed on every scroll. After the intro
 * transition the screen gathers pending work, and Update starts at most one piece of it per frame
 * while this screen is on top.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class StorySelectScreen : StoryActController 
{
	/// <summary>
	/// Found and filled only when the state data has a FilterHeader key.
	/// </summary>
	public TextMeshProUGUI filterHeader;
	
	/// <summary>
	/// Act to open together with m_goToStory; -1 means none.
	/// </summary>
	private int m_goToAct = -1;
	private List<RectTransform> m_menuItemTransforms;

	// Story items
	private List<StoryActItemController> m_storyItems;
	
	// Label of the special stories toggle button
	private TextMeshProUGUI m_toggleLabel;
	
	// Capacity check
	private bool m_showOverCapacity = false;
	/// <summary>
	/// Set after the intro when a new patch is available; Update then shows a popup and returns to
	/// the startup state.
	/// </summary>
	private bool m_goToStartupForNewPatch = false;
	/// <summary>
	/// Set when the player's end-of-day time has passed; Update then shows a popup and runs the
	/// startup state.
	/// </summary>
	private bool m_doDailyLogin = false;
	
	/// <summary>
	/// Pending rewards read from the DataStore; a non-null value makes Update show the rewards
	/// popup once.
	/// </summary>
	private Dictionary<string, object> m_showDailyLoginRewards = null;
	
	private Dictionary<string, object> m_showHelperRewards = null;
	private uint m_showHelperPoints = 0;
	
	private StorySelectScreenParameters m_sssp;
	private string m_goToStory = null;
	
	private bool m_specialOnly;
	
	/// <summary>
	/// Makes the first Update run PlaceItems a single time, after all items exist.
	/// </summary>
	private bool m_placeItems = true;
	
	protected override void Awake() 
	{
		base.Awake();
		
		m_showTutorial = null;
		
		m_showOverCapacity = false;
		
		m_menuItemTransforms = new List<RectTransform>();
		m_storyItems = new List<StoryActItemController>();

		// Listen for the scroll views
		m_scrollRect.onValueChanged.AddListener(ScrollValueChanged);
	}
	
	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);

		// The event schedule is queried in player-local time, which is server time shifted by the
		// offset in minutes. For example, 12:00 server time with an offset of -300 gives 07:00.
		int tzo = GameMaster.Instance.LocalPlayerData.Times.TimeZoneOffsetMinutes;
		System.DateTime serverTimeNow = GameMaster.Instance.NetworkManager.CurrentServerTime;
		System.DateTime playerTimeNow = serverTimeNow.AddMinutes(tzo);
		List<EventsSchedule.Event> activeEvents = DataLibrary.Instance.EventsSchedule.GetAllActiveEvents(playerTimeNow);
		// Union of the modifiers of all active events; an event-only story is listed only while
		// its story id is among them.
		HashSet<string> activeModifiers = new HashSet<string>();
		foreach(EventsSchedule.Event e in activeEvents)
			activeModifiers.UnionWith(e.Modifiers);
		
		if(parameters.StateJsonData.ContainsKey("FilterHeader"))
		{
			filterHeader = this.transform.FindChild("Header/FilterHeader").GetComponent<TextMeshProUGUI>();
			filterHeader.text = Localization.Instance.Get(parameters.StateJsonData["FilterHeader"] as string);
		}
		// Find toggle button label
		Transform specialButtonTransform = this.transform.FindChild("Header/ButtonSpecial/Text");
		if(specialButtonTransform != null)
		{
			m_toggleLabel = specialButtonTransform.GetComponent<TextMeshProUGUI>();
		}
		
		if(parameters.StateJsonData.ContainsKey("toggleText"))
		{
			m_toggleLabel.text = Localization.Instance.Get(parameters.StateJsonData["toggleText"] as string);
		}
		
		// When true the list shows only special stories, otherwise only non-special ones; true
		// also suppresses the coming soon entry.
		m_specialOnly = JSONUtil.GetBoolFromJSON(parameters.StateJsonData, "specialOnly", false);
		
		List<DungeonStory> allDungeonStories = DataLibrary.Instance.GetAllDungeonStories();
		// Ascending SortOrder, which is also the top-to-bottom order on screen.
		allDungeonStories.Sort((DungeonStory ds1, DungeonStory ds2) => { return ds1.SortOrder - ds2.SortOrder; });
		// Pads the list to 50 entries with copies made by exporting and re-importing stories,
		// cycling through the originals. With 3 stories, 47 copies follow in the order 0, 1, 2, 0
		// and so on.
		if(DataLibrary.STRESS_TEST_ENABLED)
		{
			if(allDungeonStories.Count > 0)
			{
				const int COUNT = 50;
				int origCount = allDungeonStories.Count;
				if(origCount < COUNT)
				{
					for(int i = 0; i < COUNT - origCount; i++)
					{
						allDungeonStories.Add(DungeonStory.ImportFromJsonObject(allDungeonStories[i%origCount].ExportToJsonObject()));
					}
				}
			}
		}
		
		ProgressionDataDB progressionData = GameMaster.Instance.LocalPlayerData.ProgressionData;
		
		// Stories whose prerequisites are all cleared but which are not cleared themselves.
		List<DungeonStory> unlockedDungeonStories = new List<DungeonStory>();
		for(int i = 0; i < allDungeonStories.Count; i++)
		{
			string storyId = allDungeonStories[i].StoryId;
			CompletionDataDB completion = progressionData.GetStoryCompletion(storyId);
			if(IsStoryUnlocked(storyId))
			{
				if(completion == null || !completion.Cleared)
				{
					unlockedDungeonStories.Add(allDungeonStories[i]);
				}
			}
		}
		
		// Locked stories that list at least one unlocked, uncleared story as a prerequisite; these
		// appear as locked entries. The break keeps each story from being added twice.
		List<DungeonStory> nextDungeonStories = new List<DungeonStory>();
		for(int i = 0; i < allDungeonStories.Count; i++)
		{
			DungeonStory potentialNextDungeonStory = allDungeonStories[i];
			if(!IsStoryUnlocked(potentialNextDungeonStory.StoryId))
			{
				for(int j = 0; j < unlockedDungeonStories.Count; j++)
				{
					if(potentialNextDungeonStory.Prereqs != null && potentialNextDungeonStory.Prereqs.Contains(unlockedDungeonStories[j].StoryId))
					{
						nextDungeonStories.Add(potentialNextDungeonStory);
						break;
					}
				}
			}
		}
		
		string prefabName = "StoryActItem";
		// With no upcoming story, a locked, non-interactable coming soon entry is created first,
		// so it sits at the top of the list.
		if(nextDungeonStories.Count == 0 && !m_specialOnly)
		{
			StoryActItemController comingSoonItem = CreateNewItem(prefabName);
			comingSoonItem.NewIconEnabled = false;
			comingSoonItem.TitleText = Localization.Instance.Get("strComingSoon_Story");
			comingSoonItem.gameObject.name = "ComingSoon";
			comingSoonItem.LockedIconEnabled = true;
			comingSoonItem.HeaderButton.interactable = false;
			m_menuItemTransforms.Add(comingSoonItem.transform as RectTransform);
		}
		
		foreach(DungeonStory ds in allDungeonStories)
		{
			// Skips stories of the other special kind, demo-locked or hidden stories, and
			// event-only stories whose id is not an active modifier.
			if(ds.IsSpecial != m_specialOnly || 
			ds.DemoLock ||
			ds.Hidden || (ds.EventOnly && !activeModifiers.Contains(ds.StoryId))
			)
				continue;
			
			// ALL_CHAPTERS_ENABLED treats every story as unlocked.
			bool unlocked = DataLibrary.ALL_CHAPTERS_ENABLED || IsStoryUnlocked(ds.StoryId);
			if(!unlocked && !nextDungeonStories.Contains(ds))
				continue;
			
			StoryActItemController sif = CreateNewItem(prefabName);
			CompletionDataDB completion = progressionData.GetStoryCompletion(ds.StoryId);
			// The new icon marks unlocked stories the player has not cleared.
			sif.NewIconEnabled = unlocked && (completion == null || !completion.Cleared);
			sif.TitleText = Localization.Instance.Get(ds.StrName);
			sif.gameObject.name = ds.StoryId;
			sif.LockedIconEnabled = !unlocked;
			
			sif.EventStatusText = string.IsNullOrEmpty(ds.StrDescription) ? string.Empty : Localization.Instance.Get(ds.StrDescription);
			
			// Hook up button
			string storyId = ds.StoryId;
			
			sif.HeaderButton.interactable = unlocked;
			
			string menuIconTexture = ds.MenuIcon;
			Sprite sprite = ResourceObjects.Load(menuIconTexture);
			if(sprite != null)
				sif.MenuIcon = sprite;
			
			// The handler captures this item's storyId and runs the act select state for that
			// story.
			sif.OnClick += (StoryActItemController saiv) => { string action = "normalActSelect"; ActSelectParameters actSelectParameters = new ActSelectParameters(); actSelectParameters.storyId = storyId; StateBehavior.RunState(action, actSelectParameters); };
			
			m_menuItemTransforms.Add(sif.transform as RectTransform);
		}
		
		// Held until OnTransitionInFinished reads the go-to story and act; the as cast yields null
		// for other parameter types.
		m_sssp = parameters as StorySelectScreenParameters;
		Debug.Log("parameters: " + parameters + ", m_sssp: " + m_sssp);
		
		if(m_shellRoot.TutorialActive())
		{
			m_noBack = true;
		}
	}
	
	/// <summary>
	/// Runs on every scroll. An item counts as off-screen when its top offset lies more than one
	/// item height above the scrolled viewport or more than one item height below its bottom edge.
	/// Off-screen items move under the screen itself and are deactivated, and items coming back
	/// return to the content and are activated. Example: with a viewport of 600, items 120 high and
	/// content scrolled to 300, items whose top offset is 180 to 1020 stay active.
	/// </summary>
	private void ScrollValueChanged(Vector2 position)
	{
	RectTransform c = this.m_contentTransform;
	float viewportSize = (m_scrollRect.transform as RectTransform).rect.height;
			
	foreach(StoryActItemController ssi in m_storyItems)
	{
		RectTransform x = ssi.transform as RectTransform;
		float pos = x.anchoredPosition.y;
		float myx = x.sizeDelta.y;
		
		bool currentlyInstantiated = x.gameObject.activeSelf;
		
		bool currentlyUninstatiated = (-pos < c.anchoredPosition.y - myx) || (-pos > c.anchoredPosition.y + viewportSize + myx);
		
		if(currentlyInstantiated && currentlyUninstatiated)
		{
			// worldPositionStays false keeps the item's anchored position, so it returns to the
			// same slot when parented to the content again.
			x.SetParent(transform, false);
			x.gameObject.SetActive(false);
		}
		else if(!currentlyInstantiated && !currentlyUninstatiated)
		{
			x.SetParent(c, false);
			x.gameObject.SetActive(true);
		}
		
		pos -= myx;
	}
	}
	
	/// <summary>
	/// Takes an item from the prefab factory and stacks it below the previous items. Its y is minus
	/// the current content height, and then the content grows by the item's height. Example: with
	/// items 120 high, the first sits at 0 and the second at -120, and the content becomes 240. The
	/// x starts at the canvas reference width, off to the right, so the intro can slide it in.
	/// </summary>
	private StoryActItemController CreateNewItem(string prefabName)
	{
		GameObject obj = GameMaster.Instance.PrefabFactory.GetOrCreatePrefab(prefabName);
		StoryActItemController ssi = obj.GetComponent<StoryActItemController>();
		RectTransform mytransform = ssi.transform as RectTransform;
		RectTransform mycontenttransform = m_contentTransform;
		mytransform.SetParent(this.transform, false);
		mytransform.anchoredPosition = new Vector2(m_shellRoot.CanvasReferenceWidth, -mycontenttransform.sizeDelta.y);

		mycontenttransform.sizeDelta = new Vector2(mycontenttransform.sizeDelta.x, mycontenttransform.sizeDelta.y + mytransform.sizeDelta.y);
		
		m_storyItems.Add(ssi);
		return ssi;
	}
	
	/// <summary>
	/// A story is unlocked when every prerequisite has a cleared completion record. A story with no
	/// prerequisites, an unknown id or missing player data counts as unlocked.
	/// </summary>
	private bool IsStoryUnlocked(string storyId)
	{
		PlayerDataDB localPlayerData = GameMaster.Instance.LocalPlayerData;
		DungeonStory story = DataLibrary.Instance.GetDungeonStory(storyId);
		if(story != null && localPlayerData != null)
		{
			List<string> prereqs = story.Prereqs;
			if(prereqs != null)
			{
				foreach(string prereq in prereqs)
				{
					CompletionDataDB cdb = localPlayerData.ProgressionData.GetStoryCompletion(prereq);
					if(cdb == null || !cdb.Cleared)
						return false;
				}
			}
		}
		return true;
	}
	
	/// <summary>
	/// Applies the same visibility rule as ScrollValueChanged to every item, without checking the
	/// current state first.
	/// </summary>
	private void PlaceItems()
	{
		foreach(StoryActItemController ssi in m_storyItems)
		{
			RectTransform y = ssi.transform as RectTransform;
			RectTransform c = m_contentTransform;
			float viewportSize = (m_scrollRect.transform as RectTransform).rect.height;
			float pos = y.anchoredPosition.y;
			float myx = y.sizeDelta.y;
			if(-pos < c.anchoredPosition.y - myx || -pos > c.anchoredPosition.y + viewportSize + myx)
			{
				ssi.gameObject.SetActive(false);
				y.SetParent(transform, false);
			}
			else
			{
				ssi.gameObject.SetActive(true);
				y.SetParent(m_contentTransform, false);
			}
		}
	}
	
	protected override void Update() 
	{
		base.Update();
		
		if(m_placeItems)
		{
			m_placeItems = false;
			PlaceItems();
		}
		
		// Only the top screen acts here, and the else-if chain starts at most one pending action
		// per frame, in this order of priority.
		if(m_shellRoot.TopScreen == this)
		{
			if(m_showOverCapacity)
			{
				m_showOverCapacity = false;
				
				CapacityReachedPopupParameters crpp = new CapacityReachedPopupParameters();
				// The callback re-checks capacity and re-arms this flag, so the popup comes back
				// while the inventory is still over capacity.
				crpp.expandFinishCallback = CheckOverCapacity;
				StateBehavior.RunState("capacityReachedPopup", crpp);
			}
			else if(m_goToStory != null)
			{
				string action = "normalActSelect";
				ActSelectParameters actSelectParameters = new ActSelectParameters();
				actSelectParameters.storyId = m_goToStory;
				actSelectParameters.actId = m_goToAct;
				// Cleared before the state runs so the jump happens only once.
				m_goToStory = null;
				m_goToAct = -1;
				StateBehavior.RunState(action, actSelectParameters);
			}
			else if(m_goToStartupForNewPatch)
			{
				m_goToStartupForNewPatch = false;
				StartCoroutine(ShowNewPatchPopup());
			}
			else if(m_showDailyLoginRewards != null)
			{
				DataStore ds = DataStore.Instance;

				RewardsDataDB cDbToShow = new RewardsDataDB();
				cDbToShow.ImportFromJSON(m_showDailyLoginRewards);
				
				// Helper coins come from the separate helper rewards entry and stay 0 when it is
				// absent.
				long helperCoins = 0L;
				{
					if(m_showHelperRewards != null)
					{
						RewardsDataDB hDbToShow = new RewardsDataDB();
						hDbToShow.ImportFromJSON(m_showHelperRewards);
						helperCoins = hDbToShow.Coins;
					}
				}
				
				GenericConfirmPopupParameters gcpp = new GenericConfirmPopupParameters();
				gcpp.TitleText = Localization.Instance.Get("strDailyLoginRewardTitle");
				gcpp.BodyText = Localization.Instance.Get("strDailyLoginRewardDescription", 
					"coins", ""+cDbToShow.Coins, 
					"points", ""+m_showHelperPoints, 
					"helperCoins", ""+helperCoins);
				StateBehavior.RunState("infoPopup", gcpp);
				
				// Removing the stored keys and syncing to disk keeps the rewards popup from
				// showing again on a later visit.
				ds.RemoveKey("dailyLoginRewardsToShow");
				ds.RemoveKey("helperRewardsToShow");
				ds.RemoveKey("helperPointsToShow");
				ds.SynchToDisk();

				m_showDailyLoginRewards = null;
				m_showHelperRewards = null;
				m_showHelperPoints = 0;
			}
			else if(m_doDailyLogin)
			{
				m_doDailyLogin = false;
				StartCoroutine(DoDailyLogin());
			}
		}
	}
	
	/// <summary>
	/// Waits until the player dismisses the OK popup, then returns to the startup state.
	/// </summary>
	private IEnumerator ShowNewPatchPopup()
	{
		SimplePopupOutput popupResult = new SimplePopupOutput();
		yield return StartCoroutine(SimplePopup.CreateAndShowOkPopup(Localization.Instance.Get("strNewPatchAvailableTitle"), Localization.Instance.Get("strNewPatchAvailableBody"), popupResult));
		
		StateBehavior.RunState("startup");
	}
	
	/// <summary>
	/// Same flow as ShowNewPatchPopup, with the daily login texts.
	/// </summary>
	private IEnumerator DoDailyLogin()
	{
		SimplePopupOutput popupResult = new SimplePopupOutput();
		yield return StartCoroutine(SimplePopup.CreateAndShowOkPopup(Localization.Instance.Get("strNewDailyLoginTitle"), Localization.Instance.Get("strNewDailyLoginBody"), popupResult));
		
		StateBehavior.RunState("startup");
	}
	
	/// <summary>
	/// Used as the capacity popup callback and as a check after the intro; the bool argument is not
	/// read.
	/// </summary>
	private void CheckOverCapacity(bool ignore)
	{
		PlayerDataDB pdb = GameMaster.Instance.LocalPlayerData;
		if(pdb.OverInventoryCapacity())
		{
			m_showOverCapacity = true;
		}
	}
	
	/// <summary>
	/// Wraps the base transition coroutine so the override below can run it through StartCoroutine.
	/// </summary>
	private IEnumerator BaseTransitionHelper(string transitionName)
	{
		return base.DoTransitionAnimationMain(transitionName);
	}
	
	/// <summary>
	/// Intro transitions slide the menu items to x = 0, and outros slide them to the canvas width,
	/// off to the right, while the base animation runs. After an outro, FinishSlide pins the items
	/// at their final x.
	/// </summary>
	protected override IEnumerator DoTransitionAnimationMain(string transitionName)
	{
		float destX = 0;
		if(transitionName == "DoIntroNew" || transitionName == "DoIntroRestore")
		{
			MenuItemTransitions.SlideItems(this, m_menuItemTransforms, m_contentTransform.anchoredPosition.y, destX);
		}
		else if(transitionName == "DoOutroDelete" || transitionName == "DoOutroHide")
		{
			destX = m_shellRoot.CanvasReferenceWidth;
			MenuItemTransitions.SlideItems(this, m_menuItemTransforms, m_contentTransform.anchoredPosition.y, destX);
		}
		
		yield return StartCoroutine(BaseTransitionHelper(transitionName));

		if(transitionName == "DoOutroDelete" || transitionName == "DoOutroHide")
		{
			MenuItemTransitions.FinishSlide(m_menuItemTransforms, destX);
		}
	}
	
	public override void ActionKey(string key)
	{
		base.ActionKey(key);
	}
	
	/// <summary>
	/// Collects the pending actions that Update runs while this screen is on top. The go-to story
	/// and act are read from the parameters once, and the parameters are then dropped so a later
	/// transition does not repeat the jump.
	/// </summary>
	public override void OnTransitionInFinished()
	{
		base.OnTransitionInFinished();
		
		CheckOverCapacity(true);
		
		if(m_sssp != null)
		{
			m_goToStory = m_sssp.GoToStory;
			m_goToAct = m_sssp.GoToAct;
			m_sssp = null;
		}
		
		if(YahooNetworkManager.IsNewPatchVersionAvailable)
		{
			m_goToStartupForNewPatch = true;
		}
		
		{
			m_showDailyLoginRewards = DataStore.Instance.Get<Dictionary<string, object>>("dailyLoginRewardsToShow", null);
			m_showHelperRewards = DataStore.Instance.Get<Dictionary<string, object>>("helperRewardsToShow", null);
			m_showHelperPoints = DataStore.Instance.Get<uint>("helperPointsToShow", 0);
			
			// A daily login is due once server time has passed the player's next end-of-day time.
			if(GameMaster.Instance.LocalPlayerData.Times.NextEndOfDayTime < GameMaster.Instance.NetworkManager.CurrentServerTime)
			{	
				m_doDailyLogin = true;
			}
		}
	}
	
	public override void OnTransitionOutFinished(bool shouldDelete)
	{
		Debug.Log("finish sliding items");
		// Pins the items at the off-screen position before the base class finishes the transition.
		MenuItemTransitions.FinishSlide(m_menuItemTransforms, m_shellRoot.CanvasReferenceWidth);
		base.OnTransitionOutFinished(shouldDelete);
	}
	
	/// <summary>
	/// Cleans and recycles every story item before the base cleanup runs.
	/// </summary>
	protected override void Cleanup() 
	{
		foreach(StoryActItemController ssi in m_storyItems)
		{
			ssi.Cleanup();
			GameMaster.Instance.PrefabFactory.RecyclePrefab(ssi.gameObject);
		}
		m_storyItems.Clear();

		base.Cleanup();
	}
}
