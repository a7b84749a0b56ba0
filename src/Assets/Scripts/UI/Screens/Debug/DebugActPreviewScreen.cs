/*
 * Builds a debug preview of one story act. It takes the first dungeon story and its first act,
 * creates an act header item under m_parent, and adds one chapter item per chapter. The art for
 * these items is chosen from the unit passed in the parameters. Textures from asset bundles load
 * through coroutines on the shell root, so their callbacks can run after Initialize returns.
 * Bundle names of epic chapter portraits are kept so that Cleanup can release them, and Cleanup
 * also recycles the act item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DebugActPreviewScreen : BaseShellScreen
{
	[SerializeField] private RectTransform m_parent;
	/// <summary>
	/// Set by CreateNewActItem; Cleanup recycles it and then sets it back to null.
	/// </summary>
	private StoryActItemController m_actItem;
	private DungeonStory m_dungeonStory;

	/// <summary>
	/// Maps each epic chapter item to the asset bundle name its portrait was loaded under, so
	/// Cleanup can release exactly those bundles.
	/// </summary>
	private Dictionary<ChapterItemController, string> m_epicChapterItems;

	protected override void Awake()
	{
		base.Awake();
		
		// Created once here rather than in Initialize, so entries stay until Cleanup clears them.
		m_epicChapterItems = new Dictionary<ChapterItemController, string>();
	}
	
	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);

		// Expected to carry baseUnit; that unit's meta data decides the act background, the menu
		// icon and the chapter portraits.
		DebugActPreviewParameters dAPP = parameters as DebugActPreviewParameters;

		string dungeonStoryId = "debugtest";
		List<DungeonStory> allDs = DataLibrary.Instance.GetAllDungeonStories();
		m_dungeonStory = allDs[0];
				
		if(m_dungeonStory == null)
		{
			Debug.LogWarning("warning: dungeon story " + dungeonStoryId + " is null");
			return;
		}

		// The localized story name becomes the header title only when the state data does not
		// already supply a title.
		if(!parameters.StateJsonData.ContainsKey("title"))
		{
			SimpleHeaderController shc = GetComponentInChildren<SimpleHeaderController>();
			if(shc != null)
			{
				shc.TitleText = Localization.Instance.Get(m_dungeonStory.StrName);
			}
		}

		List<DungeonAct> dungeonActs = m_dungeonStory.Acts;
		
		string actItemPrefabName = "StoryActItem";
		string chapterItemPrefabName = "ChapterItem";

		DungeonAct dungeonAct = dungeonActs[0];
		StoryActItemController actItem = CreateNewActItem(actItemPrefabName);
		
		bool isActItemEnabled = true;
		
		actItem.TitleText = Localization.Instance.Get(dungeonAct.StrName);
		actItem.Expandable = true;
		actItem.name = dungeonAct.ActId;
		
		// With isActItemEnabled true, the lock icon stays hidden and the header button can be
		// pressed.
		actItem.LockedIconEnabled = !isActItemEnabled;
		actItem.HeaderButton.interactable = isActItemEnabled;
		
		UnitMetaData baseUnit = DataLibrary.Instance.GetUnitMeta ( dAPP.baseUnit.UnitMetaId );
		
		// The background name is the unit's portrait sprite name plus "_act"; the same property is
		// read back below as the bundle name to load.
		string expandedBgTextureName = baseUnit.PortraitSpriteName + "_act";
		actItem.ExpandedBgTextureName = expandedBgTextureName;
		string iconSpriteName = "MenuIcon" + baseUnit.UnitType.ToString();
		Sprite typeIconSprite = ResourceObjects.Load(iconSpriteName) as Sprite;
		if(typeIconSprite != null)
		{
			actItem.MenuIcon = typeIconSprite;
		}
		// Runs on the shell root, so the load is not tied to this component's own coroutines; the
		// texture is applied only if one came back.
		m_shellRoot.StartCoroutine(ResourceObjects.LoadFromAssetBundleAsync(actItem.ExpandedBgTextureName, (CardLoader.CardOutput obj) =>
	    {
			Texture2D tex = obj.Texture;
			if(tex != null)
		    {
				actItem.ExpandedBg = tex;
		    }
	    },
			"expandedchapterart_"));
			
		// Copied into a local so the lore popup lambda captures this act.
		DungeonAct localAct = dungeonAct;		
		actItem.LoreButton.onClick.AddListener(() =>
		                                       {
														LorePopupParameters lppp = new LorePopupParameters();
														lppp.dungeonStory = m_dungeonStory;
														lppp.dungeonAct = localAct;
														StateBehavior.RunState("lorePopup", lppp);
														
		                                       });
		
		RectTransform actItemRect = (RectTransform)actItem.transform;
		// Passing false keeps the item's local layout values instead of preserving its world
		// position when it is reparented.
		actItemRect.SetParent(m_parent, false);

		float y = 0; 
		actItemRect.anchoredPosition = new Vector2(0, y);
		y -= actItemRect.sizeDelta.y;
		
		// populate with chapter links
		List<DungeonChapter> chapters = dungeonAct.Chapters;
		for(int chapterNum = 0; chapterNum < chapters.Count; chapterNum++)
		{
			DungeonChapter chapter = chapters[chapterNum];
			
			bool chapterEnabled = true;

			if(!chapterEnabled)
			{
				continue;
			}
								
			ChapterItemController chapterItem = CreateNewChapterItem(chapterItemPrefabName);
			// Only the last chapter is epic. With three chapters, index 2 is epic and uses the
			// unit portrait name plus "_small", while indices 0 and 1 use "Ch1_" and "Ch2_"
			// followed by the lowercased unit type.
			bool isEpic = (chapterNum == chapters.Count - 1);
			string portraitSpriteName = "Ch" + (chapterNum + 1) + "_" + baseUnit.UnitType.ToString().ToLower();			
			if(isEpic)
			{
				portraitSpriteName = baseUnit.PortraitSpriteName + "_small";
				// Dictionary.Add throws on a duplicate key, so each chapter item instance can be
				// recorded only once before Cleanup clears the dictionary.
				m_epicChapterItems.Add(chapterItem, portraitSpriteName);
				
				// Local copy so the async callback sets the portrait on this iteration's item.
				ChapterItemController localCic = chapterItem;
				m_shellRoot.StartCoroutine(ResourceObjects.LoadFromAssetBundleAsync(portraitSpriteName, (CardLoader.CardOutput obj) =>
			    {
					Debug.Log("callback finished: " + obj.Texture);
					Texture2D tex = obj.Texture;
			        if(tex != null)
			        {
						localCic.EpicPreviewSprite = tex;
			        }
			    }));
			}
			else
			{
				// Non-epic portraits load synchronously from resources and are not added to
				// m_epicChapterItems, so Cleanup does not release them.
				chapterItem.PreviewSprite = ResourceObjects.Load(portraitSpriteName);
			}
			chapterItem.Mode = isEpic ? ChapterItemController.DisplayMode.Epic : ChapterItemController.DisplayMode.Normal;
			chapterItem.BattlesText = string.Empty + chapter.Battles.Count;
			chapterItem.EnergyCostText = string.Empty + chapter.EnergyCost;			
			chapterItem.gameObject.name = chapter.StrName;
			// Chapters are handed to the act item in list order, together with the epic flag.
			actItem.AddChapter(chapterItem, isEpic);
		}
	}

	private StoryActItemController CreateNewActItem(string prefabName)
	{
		// Takes an instance from the prefab factory and collapses it before use; storing it in
		// m_actItem is what lets Cleanup recycle it.
		GameObject actItemPrefab = GameMaster.Instance.PrefabFactory.GetOrCreatePrefab(prefabName);
		StoryActItemController actItem = actItemPrefab.GetComponent<StoryActItemController>();
		actItem.SetCollapsed();
		m_actItem = actItem;
		return actItem;
	}
	
	private ChapterItemController CreateNewChapterItem(string prefabName)
	{
		GameObject itemPrefab = GameMaster.Instance.PrefabFactory.GetOrCreatePrefab(prefabName);
		// Unlike CreateNewActItem, this does not store the chapter item anywhere.
		ChapterItemController chapterItem = itemPrefab.GetComponent<ChapterItemController>();
		
		return chapterItem;
	}
	
	protected override void Cleanup ()
	{
		// Order of teardown: the act item is cleaned and recycled, then the epic bundle portraits
		// are released, then the base cleanup runs, and last the card loader cleans up unused
		// images.
		if(m_actItem != null)
		{
			m_actItem.Cleanup();
			GameMaster.Instance.PrefabFactory.RecyclePrefab(m_actItem.gameObject);
			m_actItem = null;
		}
		
		foreach(KeyValuePair<ChapterItemController, string> pair in m_epicChapterItems)
		{
			ResourceObjects.ReleaseFromAssetBundle(pair.Value, null);
		}
		m_epicChapterItems.Clear();
		
		base.Cleanup();
		
		GameMaster.Instance.CardLoader.CleanupUnusedImages();
		
	}
}
