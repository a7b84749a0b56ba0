/*
 * Builds a paged grid of unit cards inside a content panel. PopulateUnits and PopulateActUnits
 * collect SortableUnit entries, either from the player's inventory map or from unit metas that
 * have an "_act" art bundle, and pass them through FilterModal. They then hand the result to
 * LayoutInventory and mark party membership with UpdateInventory. LayoutInventory sizes pages from
 * one measured card, places the current page's cards at once, and starts DoLayout as a coroutine
 * to handle every other page. The static coroutine handle ensures only one DoLayout runs at a
 * time. SelectInventoryUpdate separately sets the button and selection state used when picking
 * units.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InventoryHelper
{
	/// <summary>
	/// Slide duration in seconds for both pages and cards; DoLayout also uses it as the time budget
	/// after which it stops yielding between rows.
	/// </summary>
	public const float UnitPositionAnimationTime = 0.33f;
	/// <summary>
	/// Shared by every layout call: LayoutInventory stops any DoLayout still held here before
	/// starting a new one, and DoLayout clears it when it finishes.
	/// </summary>
	private static Coroutine s_layoutCoroutine = null;

	/// <summary>
	/// Returns the page count from LayoutInventory. prefabList comes back as the filtered list,
	/// while UpdateInventory runs over the full unfiltered list first. A null unitFilterMetaId
	/// keeps units of every meta id.
	/// </summary>
	public static int PopulateUnits(RectTransform contentPanel, string prefabName, List<InventoryUnitDataDB> partyUnits,
		string unitFilterMetaId, int currPage, out List<SortableUnit> prefabList, FilterModal.FilterType filterType,
		UnitClickedDelegate clickDelegate, UnitDraggedDelegate dragDelegate, bool animate, out int unitsPerPage, MonoBehaviour asyncTarget)
	{
		// Debug for stress testing earlier
		var dictionary = GameMaster.Instance.LocalPlayerData.UnitInventoryMap;
		var keys = dictionary.Keys;
		// With the stress-test flag on and a non-empty inventory, pads the live inventory map with
		// copies of existing units until it holds 2000 entries.
		if( DataLibrary.STRESS_TEST_ENABLED && dictionary.Count > 0)
		{
			int targetCards = 2000;
			int backingArraySize = dictionary.Count;
			uint highestKey = 0;
			foreach( uint curKey in keys )
			{
				// highestKey tracks one past the largest key seen so far, but it is not guaranteed
				// free: keys 3 then 4 give 4 after the first key and leave it at 4, which is
				// already used.
				if (curKey > highestKey)
				{
					Debug.Log("key: "+curKey);
					highestKey = curKey + 1;
				}
			}
			Debug.Log("startKey: "+highestKey);
			List<uint> keysAry = new List<uint>(keys);
			if( backingArraySize < targetCards )
			{
				// Copies cycle through the original keys with i % backingArraySize; with 3 units,
				// 1997 copies are made from units 0, 1, 2, 0, 1 and so on.
				for( int i = 0; i < targetCards - backingArraySize; i++  )
				{
					var newUnit = new InventoryUnitDataDB();
					var existingUnit = dictionary[keysAry[i%backingArraySize]];
					// Round-trips through JSON so the new entry is a separate object carrying the
					// existing unit's fields.
					newUnit.ImportFromJSON(existingUnit.ExportToJSON());
					// Skips keys that are already present, which covers the collision case
					// described above.
					while (dictionary.ContainsKey(highestKey))
					{
						highestKey++;
					}
					Debug.Log("Adding iud["+highestKey+"] with metaid: "+newUnit.UnitMetaId+", already there? "+dictionary.ContainsKey(highestKey));
					dictionary.Add(highestKey, newUnit);
					highestKey++;
				}
			}
			keys = dictionary.Keys;
		}
		// End debug

		prefabList = new List<SortableUnit>();
		// Each unit becomes a SortableUnit with no card yet; cards are created or reused later
		// during layout.
		foreach (uint unitId in keys)
		{
			InventoryUnitDataDB unit = dictionary[unitId];
			if (unitFilterMetaId != null && unit.UnitMetaId != unitFilterMetaId)
			{
				continue;
			}
			SortableUnit unitPrefab = CreateUnit(unit, prefabList, false);
			unitPrefab.m_clickDelegate = clickDelegate;
			unitPrefab.m_dragDelegate = dragDelegate;
		}
		List<SortableUnit> filteredUnits = FilterModal.FilterUnits(filterType, prefabList);
		int pages = LayoutInventory(prefabName, currPage, filteredUnits, contentPanel, animate, out unitsPerPage, asyncTarget);

		int selectedPage;
		// Passing -1 means no party slot is selected, so this only marks party members; the
		// computed selectedPage is discarded.
		UpdateInventory(-1, partyUnits, long.MaxValue, prefabList, unitsPerPage, out selectedPage);
		prefabList = filteredUnits;
		return pages;
	}

	/// <summary>
	/// Returns the number of pages and sets unitsPerPage. An empty list returns 0 with unitsPerPage
	/// left at 0, and the panel is not touched.
	/// </summary>
	public static int LayoutInventory(string prefabName, int currPage, List<SortableUnit> units, RectTransform contentPanel, bool animate, out int unitsPerPage, MonoBehaviour asyncTarget)
	{
		unitsPerPage = 0;
		if (units.Count == 0) { return 0; }
		// A throwaway card is taken from the prefab factory only to read its size, then cleaned up
		// and recycled.
		UnitCardController testCard = CreateUnitCard(prefabName, null, null, false);
		RectTransform testRT = testCard.transform as RectTransform;
		float testCardWidth = testRT.sizeDelta.x;
		float testCardHeight = testRT.sizeDelta.y;
		testCard.Cleanup();
		GameMaster.Instance.PrefabFactory.RecyclePrefab(testCard.gameObject);
		testCard = null;

		float panelWidth = contentPanel.rect.width;
		float panelHeight = contentPanel.rect.height;
		// Counts are truncated to whole cards. For a 1000x600 panel and 180x250 cards this gives 5
		// per row, 2 per column and 10 per page.
		var cardsPerRow = (int)(panelWidth / testCardWidth);
		var cardsPerColumn = (int)(panelHeight / testCardHeight);
		var cardsPerScreen = cardsPerRow * cardsPerColumn;
		unitsPerPage = cardsPerScreen;

		// Leftover space is split evenly into gaps, one more than the card count. In the example,
		// x = (1000-900)/6 ≈ 16.67 and y = -(600-500)/3 ≈ -33.33; y is negative because rows grow
		// downward.
		var cardSpacing = new Vector2((panelWidth - (cardsPerRow * testCardWidth)) / (cardsPerRow + 1), -((panelHeight - (cardsPerColumn * testCardHeight)) / (cardsPerColumn + 1)));

		var shell = LoadableSceneContent.GetLoadedScene<ShellRoot>();
		float pageWidth = shell.CanvasReferenceWidth;
		// Rounds up, so 23 units at 10 per page gives 3 pages.
		var numPages = Mathf.CeilToInt((float)units.Count / cardsPerScreen);
		// Adds stretched page children until there is one per page. Each is placed pageWidth apart
		// relative to currPage, so with currPage 1, page 0 starts at -pageWidth.
		while (contentPanel.childCount < numPages)
		{
			int curCount = contentPanel.childCount;
			var pageObj = new GameObject("page_" + curCount, typeof (RectTransform));
			var newPageRt = pageObj.transform as RectTransform;
			newPageRt.anchorMin = Vector2.zero;
			newPageRt.anchorMax = Vector2.one;
			newPageRt.offsetMin = Vector2.zero;
			newPageRt.offsetMax = Vector2.zero;
			newPageRt.SetParent(contentPanel, false);
			newPageRt.anchoredPosition = new Vector2((curCount - currPage) * pageWidth, 0);
			pageObj.name = "page_" + contentPanel.childCount;
		}
		// Removes surplus pages from the last index down, leaving the first numPages children in
		// place.
		for (int i = contentPanel.childCount - 1; i >= numPages; i--)
		{
			Transform child = contentPanel.GetChild(i);
			GameObject.Destroy(child.gameObject);
		}

		var root = contentPanel.parent as RectTransform;
		var rootRect = root.rect;
		// Clamps to the last page, so a currPage of 4 with 3 pages becomes 2.
		if (currPage >= numPages)
		{
			currPage = numPages - 1;
		}

		// Every page moves to (i - currPage) * pageWidth, which puts the current page at x = 0.
		for (int i = 0; i < numPages; i++)
		{
			var pagePos = new Vector2((i - currPage) * pageWidth, 0);
			RectTransform rt = contentPanel.GetChild(i) as RectTransform;
			Vector2 pageTopLeft = rt.anchoredPosition;

			// These two points are the anchored position shifted left and right by width times
			// pivot.x; with the target they decide whether a page may be on screen.
			Vector2 pageTopRight = pageTopLeft;
			pageTopRight.x -= rt.rect.width * rt.pivot.x;
			Vector2 pageBottomLeft = pageTopLeft;
			pageBottomLeft.x += rt.rect.width * rt.pivot.x;

			// Pages whose target or shifted points fall inside the parent rect slide; all others
			// snap straight to their position.
			if (animate && (rootRect.Contains(pagePos) || rootRect.Contains(pageTopLeft) || rootRect.Contains(pageBottomLeft) || rootRect.Contains(pageTopRight)))
			{
				pageTopLeft = rt.anchoredPosition;
				asyncTarget.StartCoroutine(GameUtil.SlideRectTransform(rt, pageTopLeft, pagePos, UnitPositionAnimationTime, true));
			}
			else
			{
				rt.anchoredPosition = pagePos;
			}
		}

		int page = currPage;
		int index = 0;
		// Column is index % cardsPerRow and row is index / cardsPerRow. In the example, index 7
		// gives column 2, row 1, x = 16.67 + 196.67*2 = 410 and y = -33.33 - 283.33 = -316.67.
		var cardOffset = new Vector2(cardSpacing.x + (testCardWidth + cardSpacing.x) * (index % cardsPerRow), cardSpacing.y - ((testCardHeight - cardSpacing.y) * (index / cardsPerRow)));
		var pageRt = contentPanel.GetChild(page) as RectTransform;
		// Handles only the current page's slice; currPage 1 with 10 per page covers indices 10 to
		// 19, stopping early at the list end.
		for (int i = currPage * cardsPerScreen; i < (currPage + 1) * cardsPerScreen && i < units.Count; i++)
		{
			SortableUnit su = units[i];
			// -1 marks a unit that has never been placed on a page.
			if (su.m_currentPage == -1)
			{
				su.m_currentPage = page;
			}

			UnitCardController view = null;
			// In the animated branch, reparenting keeps the card's world position so the slide
			// starts where it was on screen. A new card is set at its target first, so its slide
			// has zero length.
			if (animate && (su.VisualObject != null && su.VisualObject.gameObject.activeSelf || page == currPage))
			{
				RectTransform rt = null;
				if (su.VisualObject == null)
				{
					view = AddUnitCard(su, prefabName, false);
					rt = view.transform as RectTransform;
					if (rt.parent != pageRt)
					{
						rt.SetParent(pageRt, true);
					}
					Vector2 originalOffset = cardOffset;
					rt.anchoredPosition = originalOffset;
				}
				else
				{
					view = su.VisualObject as UnitCardController;
					rt = view.transform as RectTransform;
					if (rt.parent != pageRt)
					{
						rt.SetParent(pageRt, true);
					}
				}
				view.gameObject.SetActive(true);
				view.StartCoroutine(view.SlideUnit(rt.anchoredPosition, cardOffset, UnitPositionAnimationTime, page == currPage));
			}
			else if (page == currPage)
			{
				RectTransform rt = null;
				if (su.VisualObject == null)
				{
					view = AddUnitCard(su, prefabName, false);
					rt = view.transform as RectTransform;
					Vector2 originalOffset = cardOffset;
					rt.anchoredPosition = originalOffset;
				}
				else if (su.VisualObject != null)
				{
					view = su.VisualObject as UnitCardController;
					rt = view.transform as RectTransform;
				}

				if (view != null)
				{
					if (rt.parent != pageRt)
					{
						rt.SetParent(pageRt, false);
					}
					rt.anchoredPosition = cardOffset;
				}
			}


			view.LoadImage(true, asyncTarget);
			su.m_currentPage = page;

			index++;
			// Advances to the next page after cardsPerScreen cards. The loop is bounded to one
			// page, so this only runs after its last card.
			if (index >= cardsPerScreen)
			{
				index = 0;
				page++;
				if (page < numPages)
				{
					pageRt = contentPanel.GetChild(page) as RectTransform;
				}
			}

			cardOffset = new Vector2(cardSpacing.x + (testCardWidth + cardSpacing.x) * (index % cardsPerRow), cardSpacing.y - ((testCardHeight - cardSpacing.y) * (index / cardsPerRow)));
		}
		// End Paging

		if (s_layoutCoroutine != null)
		{
			asyncTarget.StopCoroutine(s_layoutCoroutine);
		}
		s_layoutCoroutine = asyncTarget.StartCoroutine(DoLayout(prefabName, currPage, units, contentPanel, animate, asyncTarget,
																	cardsPerRow, cardsPerScreen, numPages, cardSpacing,
																	testCardWidth, testCardHeight));

		return numPages;
	}


	/// <summary>
	/// Walks every unit from page 0 with the same page, index and offset arithmetic as
	/// LayoutInventory but skips the current page. Cards on currPage ±1 are kept or created,
	/// positioned, hidden and have images loaded. Cards on farther pages are unloaded, unlinked
	/// from their SortableUnit and recycled to the prefab factory.
	/// </summary>
	private static IEnumerator DoLayout(string prefabName, int currPage, List<SortableUnit> units, RectTransform contentPanel, bool animate, MonoBehaviour asyncTarget,
										int cardsPerRow, int cardsPerScreen, int numPages, Vector2 cardSpacing, float testCardWidth, float testCardHeight)
	{
		float startTime = Time.time;
		Debug.Log("LayoutInventory currPage: "+currPage + ", "+units.Count + " / "+cardsPerScreen +", numpages: "+numPages);
		int page = 0;
		var cardOffset = new Vector2(cardSpacing.x, cardSpacing.y);
		var pageRt = contentPanel.GetChild(page) as RectTransform;
		int index = 0;

		for (int i = 0; i < units.Count; i++)
		{
			bool createdView = false;
			// Current-page units are skipped here, but index and page still advance below so the
			// slot arithmetic stays aligned.
			if (page != currPage)
			{
				SortableUnit su = units[i];
				if (su.m_currentPage == -1)
				{
					su.m_currentPage = page;
				}

				UnitCardController view = null;
				bool movingUnit = false;
				if (page == currPage)
				{
					// Do nothing
				}
				else if (animate && (su.VisualObject != null && su.VisualObject.gameObject.activeSelf || page == currPage))
				{
					RectTransform rt = null;
					if (su.VisualObject == null)
					{
						view = AddUnitCard(su, prefabName, false);
						createdView = true;
						rt = view.transform as RectTransform;
						if (rt.parent != pageRt)
						{
							rt.SetParent(pageRt, true);
						}
						Vector2 originalOffset = cardOffset;
						rt.anchoredPosition = originalOffset;
					}
					else
					{
						view = su.VisualObject as UnitCardController;
						rt = view.transform as RectTransform;
						if (rt.parent != pageRt)
						{
							rt.SetParent(pageRt, true);
						}
					}
					view.gameObject.SetActive(true);
					view.StartCoroutine(view.SlideUnit(rt.anchoredPosition, cardOffset, UnitPositionAnimationTime, page == currPage));
					movingUnit = true;
				}
				else
				{
					RectTransform rt = null;
					if (su.VisualObject == null)
					{
						// New cards are created only for the pages next to the current one.
						if (page == currPage || page == currPage -1 || page == currPage + 1)
						{
							createdView = true;
							view = AddUnitCard(su, prefabName, false);
							rt = view.transform as RectTransform;
							Vector2 originalOffset = cardOffset;
							rt.anchoredPosition = originalOffset;
						}
					}
					else if (su.VisualObject != null)
					{
						view = su.VisualObject as UnitCardController;
						rt = view.transform as RectTransform;
					}

					if (view != null)
					{
						if (rt.parent != pageRt)
						{
							rt.SetParent(pageRt, false);
						}
						rt.anchoredPosition = cardOffset;
						// Cards placed on pages two or more away are released immediately; cards
						// on neighbouring pages stay but are hidden.
						if (page < currPage -1 || page > currPage + 1)
						{
							view.UnloadImage();
							su.VisualObject = null;
							view.Cleanup();
							GameMaster.Instance.PrefabFactory.RecyclePrefab(view.gameObject);
							view = null;

						} else if(page != currPage)
						{
							view.gameObject.SetActive(false);
						}
					}
				}


				if (page == currPage)	// let's leave the current page untouched
				{
					// Do nothing...
				}
				else if (page == currPage - 1 || page == currPage+1)
				{
					// Neighbouring pages get their images loaded so a page swipe shows them ready.
					view.LoadImage(true, asyncTarget);
				}
				else if (!movingUnit)
				{
					if( view != null)
					{
						view.UnloadImage();
						su.VisualObject = null;
						view.Cleanup();
						GameMaster.Instance.PrefabFactory.RecyclePrefab(view.gameObject);
						view = null;
					}
				}
				su.m_currentPage = page;
			}
			index++;
			if (index >= cardsPerScreen)
			{
				index = 0;
				page++;
				if (page < numPages)
				{
					pageRt = contentPanel.GetChild(page) as RectTransform;
				}
			}

			cardOffset = new Vector2(cardSpacing.x + (testCardWidth + cardSpacing.x) * (index % cardsPerRow), cardSpacing.y - ((testCardHeight - cardSpacing.y) * (index / cardsPerRow)));

			// calculate time this function has been running so far
			var overTime = Time.time - startTime >= InventoryHelper.UnitPositionAnimationTime;
			
			// We need to break every so often so the layout doesn't block the whole thread
			if (!overTime && animate && createdView && index % cardsPerRow == 0)
			{
				yield return null;
			}
		}

		s_layoutCoroutine = null;

		yield break;

	}



	/// <summary>
	/// Sets each unit's party state. selectedPage is the page holding the unit in the selected
	/// party slot: list position 22 at 10 per page gives page 2. It is -1 when there is no match or
	/// unitsPerPage is 0.
	/// </summary>
	public static void UpdateInventory(int selectedPartyIndex, List<InventoryUnitDataDB> partyUnits, long maxCost,
		List<SortableUnit> inventoryUnits, int unitsPerPage, out int selectedPage)
	{
		InventoryUnitDataDB selectedUnit = null;
		// A selection counts only when the index is inside partyUnits and that slot is not null.
		if (partyUnits != null && selectedPartyIndex > -1 && selectedPartyIndex < partyUnits.Count &&
		    partyUnits[selectedPartyIndex] != null)
		{
			selectedUnit = partyUnits[selectedPartyIndex];
		}

		int selectedIndex = -1;
		int invCount = 0;
		foreach (SortableUnit sortableUnit in inventoryUnits)
		{
			bool buttonEnabled = false;
			bool partyButtonEnabled = false;

			int partyIndex = -1;
			if (partyUnits != null)
			{
				// Party slots are matched by reference against each unit's InventoryUnitData; if
				// several slots match, the last one wins.
				for (int i = 0; i < partyUnits.Count; i++)
				{
					if (partyUnits[i] == null)
					{
						buttonEnabled = false;
					}
					else if (sortableUnit.InventoryUnitData == partyUnits[i])
					{
						partyIndex = i;
					}
				}

				// Enable the party button if the unit is in the party.
				if (selectedUnit != null && partyIndex == selectedPartyIndex)
				{
					partyButtonEnabled = true;
					selectedIndex = invCount;
				}
			}

			bool createButtonEnabled = false;

			// Since createButtonEnabled stays false here, buttonEnabled ends true only for units
			// found in the party.
			if (partyIndex != -1 || createButtonEnabled)
			{
				buttonEnabled = true;
			}

			sortableUnit.SetSelected(buttonEnabled, createButtonEnabled, -1, partyIndex,
				partyButtonEnabled, false, false);
			invCount++;
		}
		if (selectedIndex != -1 && unitsPerPage > 0)
		{
			int page = selectedIndex / unitsPerPage;
			selectedPage = page;
		}
		else
		{
			selectedPage = -1;
		}
	}

	/// <summary>
	/// Builds a lookup of member ids across all of the player's parties, then evaluates every unit.
	/// Each restriction that applies (max level, party member, helper unit, invalid) clears
	/// ButtonEnabled and sets disableAll.
	/// </summary>
	public static void SelectInventoryUpdate(List<SortableUnit> inventoryUnits, uint maxSelect,
		List<SortableUnit> selectedUnits, bool allowMaxLevelUnits, bool allowPartyUnits, bool allowHelperUnit, List<SortableUnit> invalidUnits)
	{
		// Compose the party members into a dictionary for faster lookup.
		Dictionary<uint, bool> partyLookup = new Dictionary<uint, bool>();
		PlayerDataDB playerData = GameMaster.Instance.LocalPlayerData;
		List<PartyDataDB> parties = playerData.Parties;
		foreach (PartyDataDB party in parties)
		{
			List<uint> partyIds = party.PartyMemberIds;
			foreach (uint id in partyIds)
			{
				partyLookup[id] = true;
			}
		}

		uint helperUnitId = playerData.HelperInventoryUnitId;

		bool maxSelected = false;
		// Once the selection is full, every unit starts with disableAll set. A maxSelect of 0 with
		// a non-null list also counts as full.
		if (selectedUnits != null && selectedUnits.Count >= maxSelect)
		{
			maxSelected = true;
		}

		foreach (SortableUnit sortableUnit in inventoryUnits)
		{
			sortableUnit.ButtonEnabled = true;
			InventoryUnitDataDB unitData = sortableUnit.InventoryUnitData;
			UnitMetaData meta = DataLibrary.Instance.GetUnitMeta(unitData.UnitMetaId);

			bool isMax = false;
			bool disableAll = maxSelected;
			// Max level is read from the unit's meta data looked up by its meta id.
			if (unitData.Level >= meta.MaxLevel)
			{
				isMax = true;
				if (!allowMaxLevelUnits)
				{
					disableAll = true;
					sortableUnit.ButtonEnabled = false;
				}
			}

			bool isInParty = false;
			if (partyLookup.ContainsKey(unitData.InventoryUnitId))
			{
				isInParty = true;
				if (!allowPartyUnits)
				{
					disableAll = true;
					sortableUnit.ButtonEnabled = false;
				}
			}

			if (!allowHelperUnit && unitData.InventoryUnitId == helperUnitId)
			{
				disableAll = true;
				sortableUnit.ButtonEnabled = false;
			}

			if (invalidUnits != null && invalidUnits.Contains(sortableUnit))
			{
				disableAll = true;
				sortableUnit.ButtonEnabled = false;
			}

			int selectedIndex = -1;
			if (selectedUnits != null)
			{
				// A unit found in selectedUnits gets its position there and disableAll set, but
				// its ButtonEnabled is left unchanged.
				for (int i = 0; i < selectedUnits.Count; i++)
				{
					SortableUnit selected = selectedUnits[i];
					if (selected == sortableUnit)
					{
						selectedIndex = i;
						disableAll = true;
						break;
					}
				}
			}

			sortableUnit.SetSelected(disableAll, false, selectedIndex, -1, false, isMax, isInParty);
		}
	}

	/// <summary>
	/// Wraps the data in a SortableUnit with no card and appends it to prefabList when one is
	/// given.
	/// </summary>
	private static SortableUnit CreateUnit(InventoryUnitDataDB unit, List<SortableUnit> prefabList, bool loadImmediately)
	{
		SortableUnit su = new SortableUnit();
		su.InventoryUnitData = unit;
		if (prefabList != null)
		{
			prefabList.Add(su);
		}
		return su;
	}

	/// <summary>
	/// Takes a pooled card from the factory and links card and SortableUnit both ways; unit data is
	/// not pushed into the card here.
	/// </summary>
	private static UnitCardController AddUnitCard(SortableUnit su, string prefabName, bool loadImmediately)
	{
		GameObject unitObject = GameMaster.Instance.PrefabFactory.GetOrCreatePrefab(prefabName);
		UnitCardController unitView = unitObject.GetComponent<UnitCardController>();
		su.VisualObject = unitView;
		unitView.SortableUnit = su;
		return unitView;
	}

	/// <summary>
	/// Unlike AddUnitCard, this assigns the unit data to the card and adds the card's own
	/// SortableUnit to prefabList. LayoutInventory calls it with null data just to measure a card.
	/// </summary>
	public static UnitCardController CreateUnitCard(string prefabName, InventoryUnitDataDB unit,
		List<SortableUnit> prefabList, bool loadImmediately)
	{
		GameObject unitObject = GameMaster.Instance.PrefabFactory.GetOrCreatePrefab(prefabName);
		UnitCardController unitHelper = unitObject.GetComponent<UnitCardController>();
		unitHelper.SetInventoryUnitData(unit, loadImmediately);
		if (prefabList != null)
		{
			prefabList.Add(unitHelper.SortableUnit);
		}

		return unitHelper;
	}

	/// <summary>
	/// Creates one placeholder InventoryUnitDataDB per unit meta whose "_act" sprite bundle exists
	/// under the "expandedchapterart_" prefix. Each card gets a click listener directly, and a drag
	/// listener only when dragDelegate is given. Results are ordered with FilterType.Newest before
	/// layout.
	/// </summary>
	public static int PopulateActUnits(RectTransform contentPanel, string prefabName,
		List<InventoryUnitDataDB> partyUnits,
		string unitFilterMetaId, int currPage, out List<SortableUnit> prefabList,
		UnitClickedDelegate clickDelegate, UnitDraggedDelegate dragDelegate, bool animate, out int unitsPerPage, MonoBehaviour asyncTarget)
	{
		prefabList = new List<SortableUnit>();

		List<UnitMetaData> unitMetas = DataLibrary.Instance.GetAllUnitMetas();
		foreach (UnitMetaData unit in unitMetas)
		{
			string spriteBundleName = unit.PortraitSpriteName + "_act";
			if (GameMaster.Instance.CardLoader.HasAssetBundle(spriteBundleName, "expandedchapterart_"))
			{
				var newUnitData = new InventoryUnitDataDB();
				newUnitData.UnitMetaId = unit.MetaId;
				UnitCardController unitHelper = CreateUnitCard(prefabName, newUnitData, prefabList, false);
				unitHelper.Button.enabled = true;

				var localView = unitHelper;
				unitHelper.Button.onClick.AddListener(() => { clickDelegate(localView); });
				if (dragDelegate != null)
				{
					unitHelper.OnPortraitDrag += (UnitCardController ucc, bool begin, bool end, Vector3 mousePosition) =>
					{
						dragDelegate(ucc, begin, end, mousePosition);
					};
				}
			}
		}
		List<SortableUnit> filteredUnits = FilterModal.FilterUnits(FilterModal.FilterType.Newest, prefabList);
		int pages = LayoutInventory(prefabName, currPage, filteredUnits, contentPanel, animate, out unitsPerPage, asyncTarget);

		int selectedPage;
		UpdateInventory(-1, partyUnits, long.MaxValue, prefabList, unitsPerPage, out selectedPage);
		prefabList = filteredUnits;
		return pages;
	}

	/// <summary>
	/// Receives the clicked card.
	/// </summary>
	public delegate void UnitClickedDelegate(UnitCardController ucc);

	/// <summary>
	/// begin and end flag the start and finish of a drag; mousePosition is passed through
	/// unchanged.
	/// </summary>
	public delegate void UnitDraggedDelegate(UnitCardController ucc, bool begin, bool end, Vector3 mousePosition);
}
