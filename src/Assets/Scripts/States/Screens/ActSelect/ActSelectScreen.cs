/*
 * Builds a scrolling list of story acts for one dungeon story, with each act item holding the
 * chapter items the player has unlocked, and manages their layout, scrolling and lazy art loading.
 * Initialize stacks collapsed act items downward from y=0, sizes the content to fit and records
 * which act to scroll to. Expansion events from act items come back to ExpansionChanged, which
 * collapses other expanded items and loads art on first expansion, and to ExpansionChanging, which
 * shifts or re-stacks the items below. LateUpdate and the transitions turn scrolling on or off,
 * jump to the target act and preload one act's art; Cleanup recycles the items and releases epic
 * art.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using TMPro;

public class ActSelectScreen : StoryActController
{
	/// <summary>
	/// Set in Awake so the first LateUpdate works out whether the list can scroll; cleared once
	/// that is done.
	/// </summary>
	protected bool m_updateScroll;

	private DungeonStory m_dungeonStory;

	private List<StoryActItemController> m_actItems;
	/// <summary>
	/// Maps each epic chapter item to its image key; the image is fetched later by LoadEpicSprite
	/// and released in Cleanup.
	/// </summary>
	private Dictionary<ChapterItemController, string> m_epicChapterItems;

	/// <summary>
	/// Act item transforms in creation order, passed to MenuItemTransitions to slide the list in
	/// and out.
	/// </summary>
	private List<RectTransform> m_actItemTransforms;

	public TextMeshProUGUI filterHeader;

	#region Layout Properties

	/// <summary>
	/// The act item currently expanded, or null; kept by ExpansionChanged and used to restore or
	/// close that item during transitions.
	/// </summary>
	private StoryActItemController m_expandedItem;

	/// <summary>
	/// Index into m_actItems of the act requested by the parameters, or -1 for none; reset to -1
	/// once that item's final expansion pass has scrolled to it.
	/// </summary>
	private int m_actToScrollTo = -1;

	#endregion

	/// <summary>
	/// Act items whose background and epic art have already been requested, so each act's art is
	/// requested at most once.
	/// </summary>
	private List<StoryActItemController> m_loadedActs;

	/// <summary>
	/// Collapsed height of the most recently created act item; each item is stacked below the
	/// previous one by this amount.
	/// </summary>
	private float m_collapsedItemHeight;

	/// <summary>
	/// The collections must exist before Initialize fills them.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		m_actItems = new List<StoryActItemController>();

		m_epicChapterItems = new Dictionary<ChapterItemController, string>();

		m_actItemTransforms = new List<RectTransform>();

		m_loadedActs = new List<StoryActItemController>();

		m_updateScroll = true;
	}

	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);

		filterHeader = transform.FindChild("Header/FilterHeader").GetComponent<TextMeshProUGUI>();
		
		// A FilterHeader key replaces the header text with its localized string; a special story
		// overwrites it again further down.
		if(parameters.StateJsonData.ContainsKey("FilterHeader"))
		{
			filterHeader.text = Localization.Instance.Get(parameters.StateJsonData["FilterHeader"] as string);
		}

		string storyId = JSONUtil.GetStringFromJSON(parameters.StateJsonData, "storyId", string.Empty);
		int actIndex = -1;

		// if storyId is empty then the parameters contain the actId and storyId
		if(storyId.Length == 0)
		{
			// On the JSON path actIndex stays -1, so no act is chosen as the scroll target.
			ActSelectParameters actSelectParams = parameters as ActSelectParameters;

			storyId = actSelectParams.storyId;
			actIndex = actSelectParams.actId;
		}

		
		// If the story is not found, the method returns before any items are built or the content
		// is sized.
		m_dungeonStory = DataLibrary.Instance.GetDungeonStory(storyId);

		if(m_dungeonStory == null)
		{
			Debug.LogWarning("warning: dungeon story " + storyId + " is null");
			return; // just bail out early
		}

		if(m_dungeonStory.IsSpecial && filterHeader != null)
		{
			filterHeader.text = Localization.Instance.Get("strStorySelectSpecialBattles");
		}

		// The story's localized name is used as the title only when the state data supplies no
		// title.
		if(!parameters.StateJsonData.ContainsKey("title"))
		{
			SimpleHeaderController headerController = GetComponentInChildren<SimpleHeaderController>();

			if(headerController != null)
			{
				headerController.TitleText = Localization.Instance.Get(m_dungeonStory.StrName);
			}
		}

		List<DungeonAct> acts = m_dungeonStory.Acts;

		// With stress testing on, acts are padded to 10 by cloning existing ones round-robin
		// through JSON export and import: with 3 acts, 7 clones of acts 0,1,2,0,1,2,0 are
		// appended.
		if(DataLibrary.STRESS_TEST_ENABLED && acts.Count > 0)
		{
			int minCount = 10;
			int actCount = acts.Count;

			if(actCount < minCount)
			{
				for(int i = 0; i < minCount - actCount; i++)
				{
					acts.Add(DungeonAct.ImportFromJsonObject(
						acts[i % actCount].ExportToJsonObject()));
				}
			}
		}

		string storyActItemPrefabName = "StoryActItem";
		string chapterItemPrefabName = "ChapterItem";

		GameMaster gm = GameMaster.Instance;

		ProgressionDataDB pdb = gm.LocalPlayerData.ProgressionData;

		// start the items at the top
		float destY = 0.0f;

		// Each act becomes one collapsed item placed at x equal to the canvas reference width, off
		// to the right, so the intro slide can bring it in; destY then moves down by the item's
		// height.
		foreach(DungeonAct act in acts)
		{
			StoryActItemController saic = CreateNewActItem(storyActItemPrefabName);

			// An act counts as unlocked when every existing prerequisite act is cleared, or always
			// when ALL_CHAPTERS_ENABLED is set.
			bool unlocked = DataLibrary.ALL_CHAPTERS_ENABLED || IsActUnlocked(storyId, act.ActIndex);

			// CreateNewActItem has just appended this item, so Count - 1 is its index; clearing
			// actIndex stops any later act from matching.
			if(actIndex == act.ActIndex)
			{
				m_actToScrollTo = m_actItems.Count - 1;
				actIndex = -1;
			}

			string status = string.IsNullOrEmpty(act.StrDescription) ? string.Empty : 
				Localization.Instance.Get(act.StrDescription);

			CompletionDataDB completionData = pdb.GetActCompletion(act.ActId);

			// The new icon shows on unlocked acts that the player has not cleared, including acts
			// with no completion record.
			saic.NewIconEnabled = unlocked && (completionData == null || !completionData.Cleared);
			saic.TitleText = Localization.Instance.Get(act.StrName);
			saic.Expandable = true;

			// Routes this item's expansion events back to this screen's layout handlers.
			saic.OnExpansionChanged += new StoryActItemController.OnExpansionChangedDelegate(ExpansionChanged);
			saic.OnExpansionChanging += new StoryActItemController.OnExpansionChangingDelegate(ExpansionChanging);

			saic.gameObject.name = act.ActId;

			saic.LockedIconEnabled = !unlocked;
			saic.HeaderButton.interactable = unlocked;
			saic.EventStatusText = status;
			saic.ExpandedEventStatusText = status;
			string expandedBgTextureName = act.Image;
			saic.ExpandedBgTextureName = expandedBgTextureName;

			string iconImageName = act.MenuIcon;
			Sprite iconImage = ResourceObjects.Load(iconImageName);
			if(iconImage != null)
			{
				saic.MenuIcon = iconImage;
			}

			// The lore button's closure keeps this act.
			DungeonAct localAct = act;
			saic.LoreButton.onClick.AddListener(() =>
			{
				LorePopupParameters loreParams = new LorePopupParameters();
				loreParams.dungeonStory = m_dungeonStory;
				loreParams.dungeonAct = localAct;

				StateBehavior.RunState("lorePopup", loreParams);
			});


			RectTransform saicTransform = saic.transform as RectTransform;
			saicTransform.SetParent(m_contentTransform, false);
			saicTransform.anchoredPosition = new Vector2(m_shellRoot.CanvasReferenceWidth, destY);

			m_collapsedItemHeight = saicTransform.sizeDelta.y;

			destY -= m_collapsedItemHeight;

			// if not passed the demo, no need to load chapter data.
			if(!act.DemoLock)
			{
				List<DungeonChapter> chapters = act.Chapters;

				// Stress padding inserts clones just before the last chapter, so the epic chapter
				// stays last; with 4 chapters, 6 clones of chapters 0,1,2,0,1,2 are each inserted
				// at index 3.
				if(DataLibrary.STRESS_TEST_ENABLED && chapters.Count > 0)
				{
					int minCount = 10;
					int chapterCount = chapters.Count;

					if(chapterCount < minCount)
					{
						for(int i = 0; i < minCount - chapterCount; i++)
						{
							chapters.Insert(chapterCount - 1, DungeonChapter.ImportFromJsonObject(
								chapters[i % (chapterCount-1)].ExportToJsonObject()));
						}
					}
				}

				for(int z = 0; z < chapters.Count; z++)
				{
					DungeonChapter chapter = chapters[z];

					bool chapterUnlocked = DataLibrary.ALL_CHAPTERS_ENABLED || IsChapterUnlocked(storyId, act.ActIndex, chapter.ChapterIndex);

					// Locked chapters get no item, so an act lists only the chapters the player
					// can enter.
					if(!chapterUnlocked)
					{
						continue;
					}

					ChapterItemController cic = CreateNewChapterItem(chapterItemPrefabName);

					CompletionDataDB chapterCompletionData = pdb.GetChapterCompletion(chapter.ChapterId);

					// chapter icon is only available when unlocked and is not cleared
					cic.Completed = !(chapterUnlocked && (chapterCompletionData == null || !chapterCompletionData.Cleared));

					// Only the last chapter in the list is treated as epic; if that chapter is
					// locked, the act shows no epic item.
					bool isLastChapter = z == chapters.Count - 1;

					// based on capter or epic spec, apply correct image.
					string imageKey = chapter.Image;

					if(isLastChapter) // this is an epic chapter, load the reward icon
					{
						// Epic art is not loaded here: the key is stored and fetched
						// asynchronously by LoadEpicSprite when the act is first expanded or
						// preloaded.
						m_epicChapterItems.Add(cic, imageKey);
					}
					else // this is a normal chapter, load the chapter image
					{
						cic.PreviewSprite = ResourceObjects.Load(imageKey);
					}

					cic.Mode = isLastChapter ? ChapterItemController.DisplayMode.Epic : ChapterItemController.DisplayMode.Normal;
					cic.BattlesText = string.Empty + chapter.Battles.Count;
					cic.EnergyCostText = string.Empty + chapter.EnergyCost;

					cic.gameObject.name = chapter.StrName;

					saic.AddChapter(cic, isLastChapter);

					DungeonChapter localChapter = chapter;
					// Clicking a chapter runs the energy check in GoToChapter for this act and
					// chapter.
					cic.OnClick += (item) => GoToChapter(localAct, localChapter);
				}
			}

			m_actItemTransforms.Add(saic.transform as RectTransform);
		}

		Debug.Log("End Initialize: " + m_actItems.Count);

		// initialize the position of the content
		m_contentTransform.sizeDelta = new Vector2(m_contentTransform.sizeDelta.x, -destY);

		// The visitor refresh coroutine is started on the shell root after the list is built.
		m_shellRoot.StartCoroutine(RefreshVisitors());
	}

	// fire off a Command action to refresh the visitors
	IEnumerator RefreshVisitors()
	{
		TRefreshVisitors refreshVisitors = new TRefreshVisitors();
        
        YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;    
        // The coroutine ends when the request yields back; the response is not read here.
        yield return networkManager.SendRequest(refreshVisitors);
    }

    /// <summary>
    /// Returns false as soon as any existing prerequisite act lacks a cleared completion record. A
    /// missing player, story, act, prerequisite list or prerequisite act counts as unlocked. For
    /// example, prerequisites [0,1] with act 0 cleared and act 1 not cleared give false.
    /// </summary>
    private bool IsActUnlocked(string storyId, int actIndex)
    {
        PlayerDataDB player = GameMaster.Instance.LocalPlayerData;
        DungeonStory ds = DataLibrary.Instance.GetDungeonStory(storyId);

        if(ds != null && player != null)
        {
            DungeonAct act = ds.GetAct(actIndex);

            if(act != null)
            {
                List<int> prereqs = act.Prereqs;

                if(prereqs != null)
                {
                    foreach(int prereq in prereqs)
                    {
                        DungeonAct prereqAct = ds.GetAct(prereq);

                        if(prereqAct != null)
                        {
                            CompletionDataDB actData = player.ProgressionData.GetActCompletion(prereqAct.ActId);

                            if(actData == null || !actData.Cleared)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Uses the same rule one level down: prerequisites are chapter indices within the same act,
    /// and anything that cannot be found counts as unlocked.
    /// </summary>
    private bool IsChapterUnlocked(string storyId,  int actIndex, int chapterIndex)
    {
        PlayerDataDB player = GameMaster.Instance.LocalPlayerData;
        DungeonStory ds = DataLibrary.Instance.GetDungeonStory(storyId);

        if(ds != null && player != null)
        {
            DungeonAct act = ds.GetAct(actIndex);

            if(act != null)
            {
                DungeonChapter chapter = act.GetChapter(chapterIndex);

                if(chapter != null)
                {
                    List<int> prereqs = chapter.Prereqs;

                    if(prereqs != null)
                    {
                        foreach(int prereq in prereqs)
                        {
                            DungeonChapter prereqChapter = act.GetChapter(prereq);

                            if(prereqChapter != null)
                            {
                                CompletionDataDB chapterData = player.ProgressionData.GetChapterCompletion(prereqChapter.ChapterId);

                                if(chapterData == null || !chapterData.Cleared)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
        }
        return true;
    }

	/// <summary>
	/// Runs once per setting of m_updateScroll and jumps to the target act; m_actToScrollTo stays
	/// set so the final expansion pass can scroll to it again.
	/// </summary>
	private void LateUpdate()
	{
		if(m_updateScroll)
		{
			m_updateScroll = false;

			StartCoroutine(UpdateScroll());

			if(m_actToScrollTo != -1)
			{
				StoryActItemController temp = m_actItems[m_actToScrollTo];
				ScrollToItem(temp.transform as RectTransform, true);
			}
		}
	}

	/// <summary>
	/// Negating the item's y offset gives the content offset, so an item at y -400 puts the content
	/// at y 400. The content keeps its current x, and a negative result is clamped to 0.
	/// </summary>
	void ScrollToItem(RectTransform target, bool immediate)
	{
		Debug.Log("target: " + target.gameObject);

		Vector2 itemCenterPos = target.anchoredPosition;
		Debug.Log("Item Center Pos: " + itemCenterPos);

		// set target pos to the position of the item
		Vector2 targetPos = -itemCenterPos;
		targetPos.x = m_contentTransform.anchoredPosition.x;

		Debug.Log("New Pos: " + targetPos);

		if(targetPos.y < 0)
		{
			targetPos.y = 0;
		}

		if(immediate)
		{
			m_contentTransform.anchoredPosition = targetPos;
		}
	}

	/// <summary>
	/// Only chapter items registered as epic in Initialize have a key; null and other items are
	/// ignored, and a null texture leaves the sprite unchanged.
	/// </summary>
	void LoadEpicSprite(ChapterItemController cic)
	{
		if(cic == null)
		{
			return;
		}

        string imageKey;

        if(m_epicChapterItems.TryGetValue(cic, out imageKey))
        {
            StartCoroutine(ResourceObjects.LoadFromAssetBundleAsync(imageKey, (CardLoader.CardOutput obj) =>
            {
                Debug.Log("callback finished: " + obj.Texture);
                Texture2D texture = obj.Texture;

                if(texture != null)
                {

                    cic.EpicPreviewSprite = texture;
                }
            }));

        }
	}

	/// <summary>
	/// Requests the act's expanded background with the "expandedchapterart_" argument; a null
	/// texture leaves the current background unchanged.
	/// </summary>
	private void LoadChapterSprite(StoryActItemController saic)
	{
		StartCoroutine(ResourceObjects.LoadFromAssetBundleAsync(saic.ExpandedBgTextureName, (CardLoader.CardOutput obj) =>
		                                                        	{
			Texture2D texture = obj.Texture;

			if(texture != null)
			{
				saic.ExpandedBg = texture;
			}
			
		}, "expandedchapterart_"));
	}

	/// <summary>
	/// After one frame, vertical scrolling is enabled only when the content is taller than the
	/// viewport; otherwise the scroll position is reset to 0 and scrolling is disabled.
	/// </summary>
	IEnumerator UpdateScroll()
	{
		yield return null;

		RectTransform scrollRt = m_scrollRect.transform as RectTransform;

		bool allowScroll = m_contentTransform.sizeDelta.y > scrollRt.rect.height;

		if(!allowScroll)
		{
			m_scrollRect.verticalNormalizedPosition = 0;
		}

		m_scrollRect.vertical = allowScroll;
	}

	/// <summary>
	/// Gives the override a way to start the base class animation through StartCoroutine.
	/// </summary>
	IEnumerator BaseTransitionHelper(string transitionName)
	{
		// call this actual type's transition animation to run the correct one.
		return base.DoTransitionAnimationMain(transitionName);
	}

	/// <summary>
	/// Intro transitions slide the items to x=0, and outro transitions slide them back to the
	/// canvas width. The base animation runs in between, and after it finishes, FinishSlide sets
	/// the outro items at their end x.
	/// </summary>
	protected override IEnumerator DoTransitionAnimationMain(string transitionName)
	{

		float destX = 0;

		if(transitionName == "DoIntroNew" || transitionName == "DoIntroRestore")
		{
			MenuItemTransitions.SlideItems(this, m_actItemTransforms, m_contentTransform.anchoredPosition.y, destX);

			if(transitionName == "DoIntroRestore")
			{
				Debug.Log("restore saic");
				if(m_expandedItem != null)
				{
					m_expandedItem.Restored();
				}
			}
			else if(transitionName == "DoIntroNew")
			{
				// Preloads art for the target act, or for act 0 when there is none, unless some
				// act's art was already requested. OnTransitionInFinished does the same, and
				// whichever runs first does the loading because m_loadedActs is then no longer
				// empty.
				if(m_actItems.Count > 0 && m_loadedActs.Count == 0)
				{
					int actToLoad = 0;
					if(m_actToScrollTo != -1)
					{
						actToLoad = m_actToScrollTo;
					}

					Debug.Log("preload art for saic: " + actToLoad);

					StoryActItemController saic = m_actItems[actToLoad];

					LoadChapterSprite(saic);
					LoadEpicSprite(saic.GetEpicChapter());

					m_loadedActs.Add(saic);
				}
			}
		}
		else if(transitionName == "DoOutroDelete" || transitionName == "DoOutroHide")
		{
			destX = m_shellRoot.CanvasReferenceWidth;

			MenuItemTransitions.SlideItems(this, m_actItemTransforms, m_contentTransform.anchoredPosition.y, destX);

			if(transitionName == "DoOutroDelete")
			{
				foreach(StoryActItemController saic in m_actItems)
				{
					if(saic.Expanded)
					{
						// just close the animation, don't do the animation because it is already being animated off-screen
						m_expandedItem.Closing();
					}
				}
			}
		}

		yield return StartCoroutine(BaseTransitionHelper(transitionName));

		if(transitionName == "DoOutroDelete" || transitionName == "DoOutroHide")
		{
			MenuItemTransitions.FinishSlide(m_actItemTransforms, destX);
		}
	}

	/// <summary>
	/// If current energy is below the cost, the out-of-energy popup opens when max energy could
	/// cover the cost; otherwise an info popup opens. For example, cost 12 with current 5 and max
	/// 10 gives the info popup. With enough energy, friend selection runs with the act and chapter.
	/// </summary>
	private void GoToChapter(DungeonAct actData, DungeonChapter chapterData)
	{
		PlayerDataDB player = GameMaster.Instance.LocalPlayerData;

		if(player.GetCurrentEnergy(System.DateTime.UtcNow) < chapterData.EnergyCost)
		{
			// check if it's over max energy
			if(player.MaxEnergy >= chapterData.EnergyCost)
			{
				StateBehavior.RunState("outOfEnergyPopup");
			}
			else
			{
				GenericConfirmPopupParameters gcpp = new GenericConfirmPopupParameters();
				gcpp.TitleText = Localization.Instance.Get("strNotEnoughMaxEnergyTitle");
				gcpp.BodyText = Localization.Instance.Get("strNotEnoughMaxEnergyDescription");
				StateBehavior.RunState("infoPopup", gcpp);
			}
		}
		else
		{
			FriendSelectParameters fsp = new FriendSelectParameters();
			fsp.dungeonStory = m_dungeonStory;
			fsp.dungeonAct = actData;
			fsp.dungeonChapter = chapterData;

			StateBehavior.RunState("friendSelect", fsp);
		}
	}

	public override void OnTransitionInFinished()
	{
		base.OnTransitionInFinished();

		// Requests the same preload as the DoIntroNew branch, if that branch has not already done
		// it.
		if(m_actItems.Count > 0 && m_loadedActs.Count == 0)
		{
			int actToLoad = 0;
			if(m_actToScrollTo != -1)
			{
				actToLoad = m_actToScrollTo;
			}

			StoryActItemController saic = m_actItems[actToLoad];

			LoadChapterSprite(saic);
			LoadEpicSprite(saic.GetEpicChapter());

			m_loadedActs.Add(saic);
		}
	}

    /// <summary>
    /// Collapses every other expanded item unless dontCollapseOther is set. For the changed item,
    /// it clears m_expandedItem when that item has collapsed, or records it when setExpanded is
    /// true and requests its art the first time.
    /// </summary>
    private void ExpansionChanged(StoryActItemController changedItem, bool dontCollapseOther, bool setExpanded)
    {    
        foreach(StoryActItemController otherAct in m_actItems)
        {
            // if the other act is expanded, it isn't the triggered item and the triggered item
            // isn't marked for dontCollapseOther, collapse it.
            if(otherAct.Expanded && otherAct != changedItem && !dontCollapseOther)
            {
                otherAct.Collapse();
            }

            if(otherAct == changedItem)
            {
                if(!otherAct.Expanded && otherAct == m_expandedItem)
                {
                    m_expandedItem = null;
                }
                else if(setExpanded)
                {
                    m_expandedItem = otherAct;

                    if(!m_loadedActs.Contains(otherAct))
                    {
                        LoadChapterSprite(otherAct);
                        LoadEpicSprite(otherAct.GetEpicChapter());

                        m_loadedActs.Add(otherAct);
                    }
                }
            }
        }
    }

	/// <summary>
	/// While the animation runs, each item after the changed one is moved down by heightChange. On
	/// the final change, all items are re-stacked from y=0 by their current heights; for example,
	/// heights 200, 500 and 200 give y positions 0, -200 and -700 and a content height of 900.
	/// </summary>
	private void ExpansionChanging(StoryActItemController changedItem, float heightChange, bool finalChange)
	{
		// adjust the positions of all items underneath this item by the height change amount
		bool shouldChange = false;

		float yPos = 0.0f;

		foreach(StoryActItemController otherAct in m_actItems)
		{
			if(otherAct == changedItem && !finalChange)
			{
				shouldChange = true;
			}
			else if(shouldChange || finalChange)
			{
				// add the height change to currPosition to properly offset it
				RectTransform otherActRectTransform = otherAct.transform as RectTransform;

				if(finalChange)
				{    
					otherActRectTransform.anchoredPosition = new Vector2(otherActRectTransform.anchoredPosition.x, yPos);

					yPos -= otherActRectTransform.sizeDelta.y;
				}
				else
				{
					otherActRectTransform.anchoredPosition = new Vector2(otherActRectTransform.anchoredPosition.x,
					                                                     otherActRectTransform.anchoredPosition.y - heightChange);
				}
			}
		}

		if(finalChange)
		{
			m_contentTransform.sizeDelta = new Vector2(m_contentTransform.sizeDelta.x, -yPos);
			StartCoroutine(UpdateScroll());

			// Once the target act finishes expanding, the list scrolls to it and the target is
			// cleared, so this happens only once.
			if(m_actToScrollTo != -1 && changedItem == m_actItems[m_actToScrollTo])
			{
				ScrollToItem(m_actItems[m_actToScrollTo].transform as RectTransform, true);
				m_actToScrollTo = -1;
			}
		}
	}

	/// <summary>
	/// Takes a pooled or new item from the prefab factory and collapses it. Appending it keeps
	/// m_actItems in act order, which m_actToScrollTo relies on.
	/// </summary>
	private StoryActItemController CreateNewActItem(string prefabName)
	{
		GameObject itemGo = GameMaster.Instance.PrefabFactory.GetOrCreatePrefab(prefabName);

		StoryActItemController saic = itemGo.GetComponent<StoryActItemController>();

		// initially set to be collapsed
		saic.SetCollapsed();

		m_actItems.Add(saic);

		Debug.Log("create new act item: " + m_actItems.Count);

		return saic;
	}

	/// <summary>
	/// Chapter items are not tracked in a list here; each one is handed to its act item through
	/// AddChapter.
	/// </summary>
	private ChapterItemController CreateNewChapterItem(string prefabName)
	{
		GameObject itemGo = GameMaster.Instance.PrefabFactory.GetOrCreatePrefab(prefabName);

		ChapterItemController cic = itemGo.GetComponent<ChapterItemController>();

		return cic;
	}

	/// <summary>
	/// Each act item cleans itself up before being returned to the pool. Every epic image key is
	/// released and load tracking is cleared, then the base cleanup runs before the card loader
	/// drops unused images.
	/// </summary>
	protected override void Cleanup()
	{
		foreach(StoryActItemController saic in m_actItems)
		{
			saic.Cleanup();

			GameMaster.Instance.PrefabFactory.RecyclePrefab(saic.gameObject);
		}

		m_actItems.Clear();

        foreach(KeyValuePair<ChapterItemController, string> kvp in m_epicChapterItems)
        {
            ResourceObjects.ReleaseFromAssetBundle(kvp.Value, null);
        }

        m_epicChapterItems.Clear();

		m_loadedActs.Clear();

		base.Cleanup();

        GameMaster.Instance.CardLoader.CleanupUnusedImages();
	}
}
