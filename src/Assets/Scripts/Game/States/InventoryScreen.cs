/*
 * Shows the player's unit cards as a paged grid and reacts to card taps differently for each entry
 * mode: browsing, picking a level-up or evolve base or material, picking a helper, previewing an
 * act, or batch selling. Initialize reads the mode and a remembered sort filter, and the first
 * LateUpdate starts the SetUnits coroutine, which rebuilds all cards and applies the mode's
 * selection rules. Paging runs through ChangePage, which the page buttons, swipes and card-to-card
 * navigation all call. m_pageChanging locks out a second page change until a 0.33 second
 * transition ends. Swipes move the current page and its neighbours, and a cancelled drag eases
 * them back to the positions UpdatePagePositions recorded. Selling sends a server transaction and
 * then rebuilds the inventory when it succeeds.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;

public class InventoryScreen : BaseShellScreen {
	
	private const string PREFAB_NAME = "UnitCard";
	
	/// <summary>
	/// Receives the chosen units' data when the screen reports a selection back to the state that
	/// opened it.
	/// </summary>
	public delegate void UnitsSelectedDelegate (List<InventoryUnitDataDB> unitsSelected);
	
	[SerializeField] private RectTransform m_inventoryPanel;
	[SerializeField] private OkraButton m_pageLeftButton;
	[SerializeField] private OkraButton m_pageRightButton;
	[SerializeField] private TextMeshProUGUI m_pageText;
	[SerializeField] private TextMeshProUGUI m_cardCountText;
	[SerializeField] private Animator m_cardCountAnimator;
	
	[SerializeField] private RectTransform m_filterParent;
	[SerializeField] private TextMeshProUGUI m_filterCurrText;
	[SerializeField] private PageSwipe m_pageSwipe;
	[SerializeField] private OkraButton m_resetButton;
	[SerializeField] private OkraButton m_okButton;
	[SerializeField] private OkraButton m_sellButton;
	[SerializeField] private GameObject m_searchButton;
	[SerializeField] private GameObject m_splitSearchButton;
	[SerializeField] private TextInput m_textInput;
	
	/// <summary>
	/// When true, the next LateUpdate clears this flag and starts a full rebuild through SetUnits.
	/// Awake sets it, so the first frame always builds the cards.
	/// </summary>
	protected bool m_updateUnits;
	/// <summary>
	/// Sort options offered in the filter modal when ButtonFilter opens it.
	/// </summary>
	private List<FilterModal.FilterType> m_filtersAvailable = new List<FilterModal.FilterType>
	{
		FilterModal.FilterType.Default,
		FilterModal.FilterType.Newest,
		FilterModal.FilterType.Cost,
		FilterModal.FilterType.Element,
		FilterModal.FilterType.Power,
		FilterModal.FilterType.Level,
		FilterModal.FilterType.Rarity
	}; 
	/// <summary>
	/// Every card built by the last SetUnits. m_inventoryCardItems is the subset or order currently
	/// laid out: it starts as the same list instance, then DoFilter and FilterClicked replace it.
	/// </summary>
	List<SortableUnit> m_allInventory;
	List<SortableUnit> m_inventoryCardItems;
	FilterModal m_filterModal;
	FilterModal.FilterType m_currFilter;
	/// <summary>
	/// Static, so the last filter chosen for each m_stateForFilter key outlives this screen and is
	/// restored by Initialize the next time the screen opens.
	/// </summary>
	static Dictionary<string, FilterModal.FilterType> s_lastUsedFilters = null;
	int m_currPage, m_maxPages, m_unitsPerPage;
	bool m_pageChanging = false;
	bool m_sellUnitPopupFinished = false;
	/// <summary>
	/// Interval of 1.5 seconds between swaps of each card's caption from level to the filter's stat
	/// and back.
	/// </summary>
	TimeSpan m_swapTimer = new TimeSpan(0, 0, 0, 1, 500);
	bool m_showingLevel = false;
	DateTime m_lastSwapLevelCostTime;
	/// <summary>
	/// Rest x positions of the current, previous and next page panels. UpdatePagePositions records
	/// them, and the bounce-back and ResetPageDrag return the panels to them.
	/// </summary>
	float m_dragPageStartX;
	float m_dragPrevPageStartX;
	float m_dragNextPageStartX;
	/// <summary>
	/// Whether the neighbour page's cards were switched on during a drag, so ResetPageDrag knows to
	/// hide them again.
	/// </summary>
	bool m_prevPageLastVisible;
	bool m_nextPageLastVisible;
	
	/// <summary>
	/// Creates the lists before Initialize or SetUnits touch them, and creates the shared filter
	/// dictionary only on first use so it is never replaced later.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		m_updateUnits = true;
		m_allInventory = new List<SortableUnit>();
		m_inventoryCardItems = new List<SortableUnit>();
		m_selectedUnits = new List<SortableUnit>();
		m_invalidUnits = new List<SortableUnit>();
		
		if (s_lastUsedFilters == null)
		{
			s_lastUsedFilters = new Dictionary<string, FilterModal.FilterType>();
		}
	}

	/// <summary>
	/// Key under which the chosen filter is remembered. It can come from the state JSON, so
	/// different states can share one key or keep separate ones.
	/// </summary>
	string m_stateForFilter;
	InventoryScreenParameters m_isp = null;
	InventoryMode m_inventoryMode;
	List<SortableUnit> m_invalidUnits;
	List<SortableUnit> m_selectedUnits;
	/// <summary>
	/// Entry mode read from the state JSON "mode" value. It decides how cards are marked selectable
	/// in SetUnits and what a tap does in InventoryUnitClicked.
	/// </summary>
	enum InventoryMode
	{
		Standard,
		LevelUpChooseBase,
		LevelUpChooseMaterial,
		EvolveChooseBase,
		EvolveChooseMaterial,
		ChooseHelper,
		ChooseActPreview,
		SellUnit
	}
	
	/// <summary>
	/// Picks the filter key and mode, restores the remembered filter if one exists, and hooks the
	/// swipe component's events to the paging handlers. If no filter is remembered, m_currFilter
	/// keeps its current value.
	/// </summary>
	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);
		if (parameters != null && parameters.StateJsonData != null)
		{
			m_stateForFilter = JSONUtil.GetStringFromJSON(parameters.StateJsonData, "stateForFilter", m_stateId);
		}
		else
		{
			m_stateForFilter = m_stateId;
		}
		
		if (s_lastUsedFilters.ContainsKey(m_stateForFilter))
		{
			m_currFilter = s_lastUsedFilters[m_stateForFilter];
		}
		m_isp = parameters as InventoryScreenParameters;
		// A mode string that does not parse falls back to Standard.
		m_inventoryMode = (parameters != null) ? GameUtil.ParseEnum<InventoryMode>(JSONUtil.GetStringFromJSON(parameters.StateJsonData, "mode", "Standard"), InventoryMode.Standard) : InventoryMode.Standard;

		m_pageSwipe.OnPageSwipeStateChange += ChangePageStarted;
		m_pageSwipe.OnPageSwipe += ChangePage;
		m_pageSwipe.OnPageSwipeUpdate += PageDragUpdate;
		m_pageSwipe.OnPageSwipeCanceled += PageDragCanceled;

		// Default button set for browsing. SetUnits changes it for the level-up and sell modes.
		if (m_okButton != null) m_okButton.gameObject.SetActive(false);
		if (m_resetButton != null) m_resetButton.gameObject.SetActive(true);
		if (m_searchButton != null) m_searchButton.SetActive(true);
		if (m_splitSearchButton != null) m_splitSearchButton.SetActive(false);
		if (m_sellButton != null) m_sellButton.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Runs the pending rebuild, then every 1.5 seconds flips the captions on the visible page
	/// only. For example, with 15 cards per page on page 2, indices 30 to 44 are updated, or fewer
	/// if the list ends sooner.
	/// </summary>
	void LateUpdate()
	{
		if (m_updateUnits)
		{
			m_updateUnits = false;
			StartCoroutine(SetUnits());
			// Resets the swap timer so the captions refresh on the next pass instead of up to 1.5
			// seconds later.
			ResetUnitLevelDisplay();
		}

		if (m_lastSwapLevelCostTime + m_swapTimer <= DateTime.UtcNow)
		{
			m_lastSwapLevelCostTime = DateTime.UtcNow;
			m_showingLevel = !m_showingLevel;
			for (int i = (m_currPage * m_unitsPerPage); i < m_inventoryCardItems.Count && i < (m_currPage + 1) * m_unitsPerPage; i++)
			{
				UnitCardController ucc = m_inventoryCardItems[i].VisualObject as UnitCardController;
				UnitMetaData meta = ucc.UnitMetaData;
				uint unitLevel = GameConstants.CalculateUnitLevelFromTotalXp(ucc.InventoryUnitData.TotalXP, meta.LevelCurveXp);

				// Every other swap shows the level. The alternate caption depends on the current
				// filter, and filters with no stat of their own, such as Newest and Element, fall
				// to the default case and show the level again.
				if (m_showingLevel)
				{
					ucc.LevelText = string.Format(Localization.Instance.Get("strUnitCardLevel"), unitLevel);	
				}
				else
				{
					switch (m_currFilter) 
					{	
                        default:
                        case FilterModal.FilterType.Default:
						case FilterModal.FilterType.Level:
							ucc.LevelText = string.Format(Localization.Instance.Get("strUnitCardLevel"), unitLevel);
							break;
						case FilterModal.FilterType.Power:
							float powerLevel = (float)BattleConstants.CalculatePowerLevelFinal(meta.CreateStatsCardByUnitLevel(unitLevel));
							ucc.LevelText = string.Format(Localization.Instance.Get("strUnitCardPower"), powerLevel);
							break;
						case FilterModal.FilterType.Rarity:
							ucc.LevelText = string.Format (Localization.Instance.Get ("strUnitCardRarity"), meta.Rarity);
							break;
						case FilterModal.FilterType.Cost:
							ucc.LevelText = string.Format (Localization.Instance.Get ("strUnitCardCost"), meta.TeamCost);
							break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Sets the last swap time one interval in the past, so the next LateUpdate swaps at once.
	/// Setting m_showingLevel to true means that first swap flips it to false, so the filter's stat
	/// appears first.
	/// </summary>
	void ResetUnitLevelDisplay()
	{
		m_lastSwapLevelCostTime = DateTime.UtcNow - m_swapTimer;
		m_showingLevel = true;
	}

	void InputDone(string inputString)
	{
		DoFilter();
	}
	
	/// <summary>
	/// Narrows m_inventoryCardItems to the cards that match the search text. It hides every built
	/// card, then has LayoutInventory lay out only the matches on the current page.
	/// </summary>
	void DoFilter()
	{
		m_inventoryCardItems = m_allInventory.FindAll(obj => SortableUnit.Matches(obj, m_textInput.InputString));
		foreach (SortableUnit su in m_allInventory)
		{
			if (su.VisualObject != null)
			{
				(su.VisualObject as UnitCardController).gameObject.SetActive(false);
			}
		}
		m_maxPages = InventoryHelper.LayoutInventory(PREFAB_NAME, m_currPage, m_inventoryCardItems, m_inventoryPanel, true, out m_unitsPerPage, this);
		// An empty result still counts as one page, so the clamp below never sets m_currPage to
		// -1.
		if (m_inventoryCardItems.Count == 0)
		{
			m_maxPages = 1;
		}
		if (m_currPage >= m_maxPages)
		{
			m_currPage = m_maxPages - 1;
		}
		// A change of 0 only refreshes the arrows and page text and records rest positions. It
		// starts no page transition.
		ChangePage(0);
		// Shows the plain search button while the query is empty and the split search button once
		// text has been entered.
		if (m_searchButton != null) m_searchButton.SetActive(m_textInput.InputString.Length == 0);
		if (m_splitSearchButton != null) m_splitSearchButton.SetActive(m_textInput.InputString.Length > 0);
		ResetUnitLevelDisplay();
	}
	
	/// <summary>
	/// Full rebuild: recycles the old card prefabs, repopulates from the inventory, applies the
	/// mode's selection state, wires card events, and moves to the requested page.
	/// SellUnitsTransaction and DoIntroRestore also start it, and it always clears the selection.
	/// </summary>
	IEnumerator SetUnits()
	{
		yield return null; //wait a frame for popup to transition out
		
		//cleanup
		m_invalidUnits.Clear();
		m_selectedUnits.Clear();
		foreach(SortableUnit su in m_allInventory)
		{
			UnitCardController ucc = su.VisualObject as UnitCardController;
			if (ucc != null)
			{
				ucc.Cleanup();
				GameMaster.Instance.PrefabFactory.RecyclePrefab(ucc.gameObject);
			}
		}
		m_allInventory.Clear();
		m_inventoryCardItems.Clear();

		string filterMetaId = null;
		if (m_isp != null)
		{
			filterMetaId = m_isp.unitFilterMetaId;
		}
		//query the inventory of units
		if (m_inventoryMode == InventoryMode.ChooseActPreview)
		{
			// Act preview lists units through PopulateActUnits, which takes no sort filter. Every
			// other mode is sorted by m_currFilter.
			m_maxPages = InventoryHelper.PopulateActUnits(
				m_inventoryPanel, 
				PREFAB_NAME, 
				null, filterMetaId, 
				m_currPage,
				out m_allInventory,
				InventoryUnitClicked,
				null, //no condition
				false, //no animations in card prefabs
				out m_unitsPerPage, this);
		}
		else
		{
			m_maxPages = InventoryHelper.PopulateUnits(
				m_inventoryPanel,
				PREFAB_NAME,
				null, filterMetaId, 
				m_currPage,
				out m_allInventory,
				m_currFilter,
				InventoryUnitClicked,
				null, //no condition
				false, //no animations in card prefabs
				out m_unitsPerPage, this);
		}

		m_filterCurrText.text = FilterModal.FilterName(m_currFilter);
		m_inventoryCardItems = m_allInventory;
		
		// Keeps the current page in range when the inventory has shrunk, for example after a sale.
		if (m_currPage >= m_maxPages)
		{
			m_currPage = m_maxPages - 1;
		}

		UpdateCapacity(false);

		//setup view based on entry mode
		switch (m_inventoryMode)
		{
			// The number passed to SelectInventoryUpdate is how many cards may be selected at
			// once: one for base, helper and preview picks, five for level-up material, and
			// GameConstants.MaxSellBatchSize for selling.
			case InventoryMode.LevelUpChooseBase:
				InventoryHelper.SelectInventoryUpdate(m_inventoryCardItems, 1, null, false, true, true, null);
				if (m_okButton != null) m_okButton.gameObject.SetActive(false);
				if (m_resetButton != null) m_resetButton.gameObject.SetActive(false);
				break;
			case InventoryMode.LevelUpChooseMaterial:
				// Caller-supplied selections and exclusions are matched to built cards by
				// comparing the unit data with ==. Only the first matching card is taken for each
				// entry.
				if (m_isp.selectedInventoryUnits != null)
				{
					foreach(var iud in m_isp.selectedInventoryUnits)
					{
						foreach (var matInven in m_inventoryCardItems)
						{
							if (matInven.InventoryUnitData == iud)
							{
								m_selectedUnits.Add(matInven);
								break;
							}
						}
					}
				}
				if (m_isp.invalidUnits != null)
				{
					foreach(var iud in m_isp.invalidUnits)
					{
						foreach (var matInven in m_inventoryCardItems)
						{
							if (matInven.InventoryUnitData == iud)
							{
								m_invalidUnits.Add(matInven);
								break;
							}
						}
					}
				}
				InventoryHelper.SelectInventoryUpdate(m_inventoryCardItems, 5, m_selectedUnits, true, false, false, m_invalidUnits);
				if (m_okButton != null) m_okButton.gameObject.SetActive(true);
				break;
			case InventoryMode.EvolveChooseBase:
				// A unit with no evolution entries cannot be an evolve base, so it is marked
				// invalid.
				foreach (var matInven in m_inventoryCardItems)
				{
					List<EvolutionEntry> evolutions = DataLibrary.Instance.GetAllEvolutionsForUnit(matInven.InventoryUnitData.UnitMetaId);
					
					if (evolutions.Count == 0)
					{
						m_invalidUnits.Add(matInven);
					}
				}
				InventoryHelper.SelectInventoryUpdate(m_inventoryCardItems, 1, null, true, true, true, m_invalidUnits);
				break;
			case InventoryMode.EvolveChooseMaterial:
				if (m_isp.invalidUnits != null)
				{
					foreach(var iud in m_isp.invalidUnits)
					{
						foreach (var matInven in m_inventoryCardItems)
						{
							if (matInven.InventoryUnitData == iud)
							{
								m_invalidUnits.Add(matInven);
								break;
							}
						}
					}
				}
				InventoryHelper.SelectInventoryUpdate(m_inventoryCardItems, 1, null, true, true, false, m_invalidUnits);
				break;
			case InventoryMode.ChooseHelper:
				InventoryHelper.SelectInventoryUpdate(m_inventoryCardItems, 1, null, true, true, true, null);
				break;
			case InventoryMode.ChooseActPreview:
				InventoryHelper.SelectInventoryUpdate(m_inventoryCardItems, 1, null, true, true, true, null);
				break;
			// Selling shows OK, reset and sell, and hides search. The sell button is disabled
			// until at least one unit is selected.
			case InventoryMode.SellUnit:
				InventoryHelper.SelectInventoryUpdate(m_inventoryCardItems, GameConstants.MaxSellBatchSize, m_selectedUnits, true, false, false, null);
				if (m_okButton != null) m_okButton.gameObject.SetActive(true);
				if (m_resetButton != null) m_resetButton.gameObject.SetActive(true);
				if (m_searchButton != null) m_searchButton.SetActive(false);
				if (m_splitSearchButton != null) m_splitSearchButton.SetActive(false);
				if (m_sellButton != null)
				{
					m_sellButton.gameObject.SetActive(true);
					m_sellButton.interactable = m_selectedUnits.Count > 0;
				}
				break;
		}
		
		//connect actions and find the page to show from last alter
		int startPage = m_currPage;
		InventoryUnitDataDB unit = null;
		if (m_isp != null)
		{
			// Cleared straight after reading, so a later rebuild, such as one after a sale, does
			// not jump to this unit again.
			unit = m_isp.jumpToUnit;
			//clear it so it only jumps once
			m_isp.jumpToUnit = null;
		}
		for (int i = 0; i < m_inventoryCardItems.Count; i++)
		{
			UnitCardController ucc = m_inventoryCardItems[i].VisualObject as UnitCardController;
			if (ucc != null)
			{
				// Each card is given its own index so card-to-card navigation can call ChangeCard
				// with it.
				ucc.SetChangeCardDelegate(ChangeCard, m_inventoryCardItems, i);
				if (ucc.NeedsPageSwipe())
				{
					ucc.SetAllowPageSwipe(true);
					ucc.OnPageSwipe += ChangePage;
					ucc.OnPageSwipeStateChange += ChangePageStarted;
					ucc.OnPageSwipeCanceled += PageDragCanceled;
					ucc.OnPageSwipeUpdate += PageDragUpdate;
				}
			}

			SortableUnit su = m_inventoryCardItems[i];
			if(unit != null && unit == su.InventoryUnitData)
			{
				// Finds the page that holds the requested unit. For example, at index 37 with 15
				// per page it is page 37 / 15 = 2.
				startPage = i / m_unitsPerPage;
				unit = null;
			}
		}
		// Moves by the difference from the current page. When no jump was requested the difference
		// is 0, which only refreshes the page display.
		ChangePage (startPage - m_currPage);		
	}
	
	/// <summary>
	/// Tap handler passed to the populate calls. Its action depends on the mode: it opens another
	/// state, toggles the card in the multi-select list, or reports the unit back and goes back.
	/// </summary>
	public void InventoryUnitClicked(UnitCardController view)
	{
		bool update = false;
		switch (m_inventoryMode)
		{
			case InventoryMode.Standard:
				UnitOptionsPopupParameters upp = new UnitOptionsPopupParameters();
				// Index counted from the other end of the sorted list. For example, with 20 cards
				// and a sorted index of 3 it is 20 - 3 - 1 = 16.
				upp.unitScreenIndex = (m_inventoryCardItems.Count - view.SortableUnit.m_sortedIndex) - 1;
				upp.changeCardDelegate = ChangeCard;
				upp.changeCardList = m_inventoryCardItems;
				upp.unit = view.InventoryUnitData;
				StateBehavior.RunState("unitOptionsPopup", upp);
				break;
			case InventoryMode.LevelUpChooseBase:
				UnitMetaData um = DataLibrary.Instance.GetUnitMeta(view.InventoryUnitData.UnitMetaId);
				// Units already at their maximum level ignore the tap.
				if (view.InventoryUnitData.Level < um.MaxLevel)
				{
					LevelUpUnitParameters lupup = new LevelUpUnitParameters();
					lupup.unitData = view.InventoryUnitData;
					StateBehavior.RunState("levelUpUnit", lupup);
				}
				break;
			case InventoryMode.LevelUpChooseMaterial:
				// Invalid cards ignore taps. A selected card is deselected, and a new card is
				// added only while fewer than five are selected. The highlight is refreshed only
				// when something changed.
				if (!m_invalidUnits.Contains(view.SortableUnit))
				{
					if (m_selectedUnits.Contains(view.SortableUnit))
					{
						m_selectedUnits.Remove(view.SortableUnit);
						update = true;
					}
					else if (m_selectedUnits.Count < 5)
					{
						m_selectedUnits.Add(view.SortableUnit);
						update = true;
					}
				}
				
				if (update)
				{
					InventoryHelper.SelectInventoryUpdate(m_inventoryCardItems, 5, m_selectedUnits, true, false, false, m_invalidUnits);
				}
				break;
			case InventoryMode.EvolveChooseBase:
				EvolveUnitScreenParameters eup = new EvolveUnitScreenParameters();
				eup.baseUnit = view.InventoryUnitData;
				StateBehavior.RunState("evolveUnit", eup);
				break;
			case InventoryMode.EvolveChooseMaterial:
				//return to the evolve confirmation screen
				if (m_isp.unitsSelectedDelegate != null)
				{
					List<InventoryUnitDataDB> unitListtemp = new List<InventoryUnitDataDB>(1);
					unitListtemp.Add(view.InventoryUnitData);
					m_isp.unitsSelectedDelegate(unitListtemp);
				}
				ActionKey("ButtonBack");
				break;
			case InventoryMode.ChooseHelper:
				//return to the previous state
				List<InventoryUnitDataDB> unitList = new List<InventoryUnitDataDB>(1);
				unitList.Add(view.InventoryUnitData);
				if (m_isp != null && m_isp.unitsSelectedDelegate != null)
				{
					m_isp.unitsSelectedDelegate(unitList);
				}
				// The helper choice is reported three ways: to the caller's delegate if one was
				// given, to the shell root, and to the server. The request runs on the shell root,
				// so the coroutine is not stopped when this screen goes back.
				m_shellRoot.HelperUpdated(unitList);

				m_shellRoot.StartCoroutine(SendSetHelper(view.InventoryUnitData.InventoryUnitId));
				ActionKey("ButtonBack");
				break;
			case InventoryMode.ChooseActPreview:
				DebugActPreviewParameters dap = new DebugActPreviewParameters();
				dap.baseUnit = view.InventoryUnitData;
				StateBehavior.RunState("debugActPreview", dap);
				break;
			case InventoryMode.SellUnit:
				// Same toggle as material selection, with no invalid set and MaxSellBatchSize as
				// the cap. The sell button's enabled state follows the selection count.
				if (m_selectedUnits.Contains(view.SortableUnit))
				{
					m_selectedUnits.Remove(view.SortableUnit);
					update = true;
				}
				else if (m_selectedUnits.Count < GameConstants.MaxSellBatchSize)
				{
					m_selectedUnits.Add(view.SortableUnit);
					update = true;
				}
				
				if (update)
				{
					m_sellButton.interactable = m_selectedUnits.Count > 0;
					InventoryHelper.SelectInventoryUpdate(m_inventoryCardItems, GameConstants.MaxSellBatchSize, m_selectedUnits, true, false, false, null);
				}
				break;
		}
	}

	IEnumerator SendSetHelper(uint unitInventoryId)
	{
		TSetHelper transaction = new TSetHelper(unitInventoryId);
		YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
		
		yield return networkManager.SendRequest(transaction);
	}
	
	/// <summary>
	/// Called when card detail view steps to another card. It turns one page when the new index is
	/// outside the current page. For example, with 15 per page on page 1, which covers 15 to 29,
	/// index 14 turns left and index 30 turns right.
	/// </summary>
	void ChangeCard(List<SortableUnit> changeCardList, int index)
	{
		// Only reacts for the list this screen currently lays out. Navigation over an older list
		// instance is ignored.
		if(changeCardList == m_inventoryCardItems)
		{
			SortableUnit item = m_inventoryCardItems[index];
			if(item != null)
			{
				if(index < m_unitsPerPage * m_currPage)
				{
					ChangePage(-1);
				}
				else if(index >= m_unitsPerPage * (m_currPage + 1))
				{
					ChangePage(1);
				}
			}
		}
	}
	
	void ChangePageStarted(bool started)
	{
	}
	
	/// <summary>
	/// Moves the current page panel by the drag delta, and then the neighbours move with it. Drags
	/// during a page transition are ignored.
	/// </summary>
	void PageDragUpdate(float change)
	{
		if (m_pageChanging) { return; }
		RectTransform currPanelRT = m_inventoryPanel.GetChild (m_currPage) as RectTransform;
		currPanelRT.anchoredPosition = new Vector2(currPanelRT.anchoredPosition.x + change, currPanelRT.anchoredPosition.y);
		DragPageVisibilityUpdate(change);
	}
	
	void PageDragCanceled()
	{
		if (m_pageChanging) { return; }
		//do a little bounce-back
		m_shellRoot.StartCoroutine(PageDragCancelBounceback());
	}

	/// <summary>
	/// Eases the current and neighbouring panels back to their recorded rest x positions over 0.33
	/// seconds, then snaps them there through ResetPageDrag.
	/// </summary>
	IEnumerator PageDragCancelBounceback()
	{
		RectTransform currPageRt = m_inventoryPanel.GetChild(m_currPage) as RectTransform;
		RectTransform prevPageRt = null;
		RectTransform nextPageRt = null;
		Vector2 currPageStart = currPageRt.anchoredPosition;
		Vector2 prevPageStart = Vector2.zero;
		Vector2 nextPageStart = Vector2.zero;
		bool doPrev = m_currPage > 0;
		bool doNext = m_currPage < m_maxPages - 1;
		if (doPrev) 
		{
			prevPageRt = m_inventoryPanel.GetChild(m_currPage - 1) as RectTransform;
			prevPageStart = prevPageRt.anchoredPosition;
		}
		if (doNext) 
		{
			nextPageRt = m_inventoryPanel.GetChild(m_currPage + 1) as RectTransform;
			nextPageStart = nextPageRt.anchoredPosition;
		}
		
		float transitionTime = 0.33f;
		float elapsedTime = 0f;
		
		while (elapsedTime < transitionTime)
		{
			float t = 1f;
			if (transitionTime > 0)
			{
				t = Mathf.Min(1f, elapsedTime / transitionTime);
			}
			// Smoothstep 3t² - 2t³: for t = 0.25 the value is 0.15625, and for t = 0.5 it is 0.5,
			// so the motion starts and ends slowly.
			t = (-2 * t * t * t) + 3 * t * t; //smooth step from 0 to 1
			
			currPageRt.anchoredPosition = new Vector2(Mathf.Lerp(currPageStart.x, m_dragPageStartX, t), currPageStart.y);
			if (doPrev) 
			{
				prevPageRt.anchoredPosition = new Vector2(Mathf.Lerp(prevPageStart.x, m_dragPrevPageStartX, t), prevPageStart.y);
			}
			if (doNext)
			{
				nextPageRt.anchoredPosition = new Vector2(Mathf.Lerp(nextPageStart.x, m_dragNextPageStartX, t), nextPageStart.y);
			}
			
			yield return null;
			elapsedTime += Time.deltaTime;
		}

		ResetPageDrag();
	}

	/// <summary>
	/// Puts the current, previous and next panels at their rest x positions and hides neighbour
	/// cards that a drag had revealed. It also runs when the screen transitions out.
	/// </summary>
	void ResetPageDrag()
	{
		RectTransform currPageRt = m_inventoryPanel.GetChild(m_currPage) as RectTransform;
		RectTransform prevPageRt = null;
		RectTransform nextPageRt = null;
		bool doPrev = m_currPage > 0;
		bool doNext = m_currPage < m_maxPages - 1;
		if (doPrev) { prevPageRt = m_inventoryPanel.GetChild(m_currPage - 1) as RectTransform; }
		if (doNext) { nextPageRt = m_inventoryPanel.GetChild(m_currPage + 1) as RectTransform; }

		currPageRt.anchoredPosition = new Vector2(m_dragPageStartX, currPageRt.anchoredPosition.y);
		if (doPrev)
		{
			prevPageRt.anchoredPosition = new Vector2(m_dragPrevPageStartX, prevPageRt.anchoredPosition.y);
			if (m_prevPageLastVisible)
			{
				for (int i = 0; i < prevPageRt.childCount; i++)
				{
					Transform child = prevPageRt.GetChild(i);
					child.gameObject.SetActive(false);
				}
			}
		}

		if (doNext)
		{
			nextPageRt.anchoredPosition = new Vector2(m_dragNextPageStartX, nextPageRt.anchoredPosition.y);
			if (m_nextPageLastVisible)
			{
				for (int i = 0; i < nextPageRt.childCount; i++)
				{
					Transform child = nextPageRt.GetChild(i);
					child.gameObject.SetActive(false);
				}
			}
		}

		m_prevPageLastVisible = false;
		m_nextPageLastVisible = false;
	}
	
	/// <summary>
	/// Shifts the neighbour panels by the same delta as the current page and shows their cards only
	/// while their inner edge lies inside the shell's rect. Children are toggled only when
	/// visibility changes, not on every drag update.
	/// </summary>
	void DragPageVisibilityUpdate(float change)
	{
		int index = m_currPage - 1;
		RectTransform shellTransform = m_shellRoot.transform as RectTransform;
		if (index >= 0)
		{
			RectTransform panelRT = m_inventoryPanel.GetChild(m_currPage - 1) as RectTransform;
			panelRT.anchoredPosition = new Vector2(panelRT.anchoredPosition.x + change, panelRT.anchoredPosition.y);

			// For the previous page, the edge facing the current page is its rect maximum. It is
			// converted to world space and then into the shell's local space to test it against
			// the shell rect.
			Vector3 worldMaxRight = panelRT.localToWorldMatrix.MultiplyPoint(panelRT.rect.max);
			Vector3 localCoords = shellTransform.worldToLocalMatrix.MultiplyPoint(worldMaxRight);
			bool visible = shellTransform.rect.Contains(localCoords);

			if (visible != m_prevPageLastVisible)
			{
				m_prevPageLastVisible = visible;
				for (int i = 0; i < panelRT.childCount; i++)
				{
					Transform child = panelRT.GetChild(i);
					child.gameObject.SetActive(visible);
				}
			}
		}

		index = m_currPage + 1;
		if (index < m_maxPages)
		{
			RectTransform panelRT = m_inventoryPanel.GetChild(index) as RectTransform;
			panelRT.anchoredPosition = new Vector2(panelRT.anchoredPosition.x + change, panelRT.anchoredPosition.y);

			// For the next page, the facing edge is its rect minimum.
			Vector3 worldMaxLeft = panelRT.localToWorldMatrix.MultiplyPoint(panelRT.rect.min);
			Vector3 localCoords = shellTransform.worldToLocalMatrix.MultiplyPoint(worldMaxLeft);
			bool visible = shellTransform.rect.Contains(localCoords);

			if (visible != m_nextPageLastVisible)
			{
				m_nextPageLastVisible = visible;
				for (int i = 0; i < panelRT.childCount; i++)
				{
					Transform child = panelRT.GetChild(i);
					child.gameObject.SetActive(visible);
				}
			}
		}
	}

	/// <summary>
	/// Records the rest positions that later drags are measured against and returns to. It does
	/// nothing if the current page has no panel child.
	/// </summary>
	void UpdatePagePositions()
	{
		if (m_currPage < 0 || m_currPage >= m_inventoryPanel.childCount) { return; }

		RectTransform rt = m_inventoryPanel.GetChild(m_currPage) as RectTransform;
		m_dragPageStartX = rt.anchoredPosition.x;
		int index = m_currPage - 1;
		if (index >= 0)
		{
			rt = m_inventoryPanel.GetChild(index) as RectTransform;
			m_dragPrevPageStartX = rt.anchoredPosition.x;
		}
		index = m_currPage + 1;
		if (index < m_maxPages)
		{
			rt = m_inventoryPanel.GetChild(index) as RectTransform;
			m_dragNextPageStartX = rt.anchoredPosition.x;
		}

		m_prevPageLastVisible = false;
		m_nextPageLastVisible = false;
	}

	//-1 for left
	//0 to reset drag
	//1 right
	void ChangePage(int change)
	{
		// Turns the page by -1 or 1, or refreshes the display for 0. Out-of-range moves bounce
		// back like a cancelled drag. A real change lays the cards out again and locks paging
		// until ReEnablePageButtons runs.
		Debug.Log ("ChangePage(" + change + "): " + m_pageChanging);
		//if we're switching pages, we can't also change this page
		if (m_pageChanging) { return; }
		int newPage = m_currPage + change;
		if (newPage < 0 ||  newPage >= m_maxPages) 
		{
			if (change != 0)
			{
				PageDragCanceled();
				return;
			}
		}
		
		//assert: never getting past a max/min page
		m_pageLeftButton.gameObject.SetActive (newPage > 0);
		m_pageRightButton.gameObject.SetActive (newPage < m_maxPages - 1);
		
		m_pageText.text = string.Format ("{0}/{1}", (newPage + 1), m_maxPages);

		// A change of 0 only refreshes the arrows and text and records positions. It does not lay
		// the cards out again or lock paging.
		if (change == 0) { UpdatePagePositions(); return; }

		m_pageChanging = true;
		m_currPage = newPage;
		//refresh inventory cards
		InventoryHelper.LayoutInventory(PREFAB_NAME, m_currPage, m_inventoryCardItems, m_inventoryPanel, true, out m_unitsPerPage, this);
		//connect actions again
		for (int i = 0; i < m_inventoryCardItems.Count; i++)
		{
			UnitCardController ucc = m_inventoryCardItems[i].VisualObject as UnitCardController;
			if (ucc != null)
			{
				ucc.SetChangeCardDelegate(ChangeCard, m_inventoryCardItems, i);
				if (ucc.NeedsPageSwipe())
				{
					ucc.SetAllowPageSwipe(true);
					ucc.OnPageSwipe += ChangePage;
					ucc.OnPageSwipeStateChange += ChangePageStarted;
					ucc.OnPageSwipeCanceled += PageDragCanceled;
					ucc.OnPageSwipeUpdate += PageDragUpdate;
				}
			}
		}
		// Unlocks paging once the transition ends, and unloads images of the page left behind
		// afterwards.
		StartCoroutine(ReEnablePageButtons());
		ResetUnitLevelDisplay();
		StartCoroutine(DelayedImageCleanup());
	}

	IEnumerator DelayedImageCleanup()
	{
		//delay the image cleanup of textures in the previous page to allow the transition animation to be uninterrupted
		yield return new WaitForSeconds(0.33f);
		yield return null;
		// Runs on the same 0.33 seconds plus one frame as ReEnablePageButtons, after the slide has
		// finished.
		GameMaster.Instance.CardLoader.CleanupUnusedImages();
	}
	
	IEnumerator ReEnablePageButtons()
	{
		//wait out the transition time so that nothing weird happens
		yield return new WaitForSeconds(0.33f);
		yield return null; //wait an additional frame for the image cleanup just in case
		// Reads the rest positions only after the new page has settled.
		UpdatePagePositions();
		m_pageChanging = false;
	}
	
	/// <summary>
	/// Handles this screen's buttons. ButtonOkay, ClearSearchButton, ButtonExpandInventory and
	/// ButtonSell, plus unrecognised keys, continue to the base handler. ButtonOkay is rewritten to
	/// ButtonBack first, so the screen closes after reporting.
	/// </summary>
	public override void ActionKey (string key)
	{
		// Backing out of material selection still reports the current selection to the caller.
		if (key == "ButtonBack" && m_inventoryMode == InventoryMode.LevelUpChooseMaterial)
		{
			key = "ButtonOkay"; //at least one unit is required
		}

		if (key == "ButtonFilter")
		{
			// Toggles the filter modal. The modal's sort result comes back through FilterClicked.
			if (m_filterModal == null)
			{
				m_filterModal = FilterModal.CreateFilterModal(m_filterParent, m_filtersAvailable, m_inventoryCardItems, FilterClicked, m_currFilter);
			}
			else
			{
				RemoveFilterModal();
			}
			return;
		}
		else if (key == "ButtonPageLeft")
		{
			ChangePage (-1);
			return;
		}
		else if (key == "ButtonPageRight")
		{
			ChangePage (1);
			return;
		}
		else if (key == "ButtonOkay")
		{
			if (m_isp != null && m_isp.unitsSelectedDelegate != null)
			{
				// Passes the selected units' data, in selection order, to the caller's delegate.
				List<InventoryUnitDataDB> unitListtemp = new List<InventoryUnitDataDB>(m_selectedUnits.Count);
				foreach (SortableUnit su in m_selectedUnits)
				{
					unitListtemp.Add(su.InventoryUnitData);
				}
				m_isp.unitsSelectedDelegate(unitListtemp);
			}
			key = "ButtonBack";

		}
		else if (key == "ButtonReset")
		{
			m_selectedUnits.Clear();
			// Clears the selection with the five-unit cap and the invalid set from level-up
			// material mode.
			InventoryHelper.SelectInventoryUpdate(m_inventoryCardItems, 5, m_selectedUnits, true, false, false, m_invalidUnits);
			return;
		}
		else if (key == "SearchButton")
		{
			GameMaster.Instance.EventSystem.SetSelectedGameObject(m_searchButton);
			// When input finishes, DoFilter applies the typed query.
			m_textInput.DoInput((inputString) =>
			                    {
				DoFilter();
			});
			return;
		}
		else if (key == "ClearSearchButton")
		{
			m_textInput.ClearInput();
			DoFilter();
		}
		else if (key == "ButtonExpandInventory")
		{
			ExpandInventoryPopupParameters eipp = new ExpandInventoryPopupParameters();
			// The result flag is ignored and the count is simply redrawn.
			eipp.finishCallback = (bool success) =>
			{
				UpdateCapacity(success);
			};
			StateBehavior.RunState("expandInventoryPopup", eipp);
		}
		else if (key == "ButtonSell")
		{
			// If any selected unit meets the warning rarity, a confirmation popup is shown first.
			// A larger popup is used when more than half the batch cap is selected, and that half
			// uses integer division, so a cap of 9 gives more than 4.
			if (m_selectedUnits.Count == 0)
			{
				return;
			}
			bool needsWarning = false;
			foreach (SortableUnit su in m_selectedUnits)
			{
				UnitMetaData umd = DataLibrary.Instance.GetUnitMeta(su.InventoryUnitData.UnitMetaId);
				if (umd.Rarity >= GameConstants.MinRarityToWarn)
				{
					needsWarning = true;
					break;
				}
			}
			if (needsWarning)
			{
				string warningPopup = "sellWarningSmallPopup";
				if (m_selectedUnits.Count > GameConstants.MaxSellBatchSize / 2)
				{
					warningPopup = "sellWarningLargePopup";
				}
				SellWarningPopupParameters swpp = new SellWarningPopupParameters();
				swpp.confirmDelegate = ConfirmSellUnits;
				swpp.transitionOutFinishedDelegate = SellUnitPopupFinished;
				swpp.unitsToSell = m_selectedUnits;
				// The transaction waits on this flag, so the sale is not treated as finished while
				// the warning popup is still transitioning out.
				m_sellUnitPopupFinished = false;
				StateBehavior.RunState(warningPopup, swpp);
			}
			else
			{
				ConfirmSellUnits(true);
				// Set after ConfirmSellUnits has started the coroutine. The coroutine's wait loop
				// sees it on the next frame.
				m_sellUnitPopupFinished = true;
			}
		}
		base.ActionKey (key);
	}

	void ConfirmSellUnits(bool confirm)
	{
		if (confirm)
		{
			m_shellRoot.StartCoroutine(SellUnitsTransaction());
		}
	}

	void SellUnitPopupFinished(bool ignore)
	{
		m_sellUnitPopupFinished = true;
	}

	/// <summary>
	/// Sends the selected units' IDs as one sale, waits for the warning popup to close, and if the
	/// server has not answered yet shows a loading popup for at least 0.5 seconds until it does. On
	/// success the cards are rebuilt. On failure an error popup shows the error code.
	/// </summary>
	IEnumerator SellUnitsTransaction()
	{
		List<uint> unitIds = new List<uint>(m_selectedUnits.Count);
		foreach(SortableUnit su in m_selectedUnits)
		{
			unitIds.Add(su.InventoryUnitData.InventoryUnitId);
		}
		
		//make transaction/start check if failed
		TSellUnits transaction = new TSellUnits(unitIds);
		YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
		// The request starts before the popup wait, so the network call overlaps the popup's exit.
		Coroutine netRequest = networkManager.SendRequest(transaction);
		while (!m_sellUnitPopupFinished)
		{
			yield return null;
		}
		if (!transaction.Done)
		{
			LoadingServerPopupParameters lspp = new LoadingServerPopupParameters();
			lspp.loadingBody = Localization.Instance.Get("strLoadingSellUnits");
			StateBehavior.RunState("loadingServerPopup", lspp);
			yield return new WaitForSeconds(0.5f);
			
			yield return netRequest;
			// Removes the loading popup shown above.
			StateBehavior.RemoveTopState();
		}
		if (transaction.Success)
		{
			StartCoroutine(SetUnits());
		}
		else
		{
			ErrorPopupParameters epp = new ErrorPopupParameters();
			epp.title = Localization.Instance.Get("strErrorSellUnitTitle");
			epp.failReason = string.Format(Localization.Instance.Get("strErrorSellUnitBody"), transaction.ErrorCodeString);
			StateBehavior.RunState("errorPopup", epp);
			yield break;
		}
	}
	
	/// <summary>
	/// Shows the number of laid-out cards against the player's capacity and switches the animator
	/// between its over-capacity and default states. The bool matches the expand popup callback and
	/// is not used.
	/// </summary>
	void UpdateCapacity(bool ignore)
	{
		m_cardCountText.text = string.Format ("{0}/{1}", m_inventoryCardItems.Count, GameMaster.Instance.LocalPlayerData.MaxInventorySpace);
		if (m_inventoryCardItems.Count > GameMaster.Instance.LocalPlayerData.MaxInventorySpace)
		{
			m_cardCountAnimator.ResetTrigger("Default");
			m_cardCountAnimator.SetTrigger("OverCapacity");
		}
		else
		{
			m_cardCountAnimator.ResetTrigger("OverCapacity");
			m_cardCountAnimator.SetTrigger("Default");
		}
	}
	
	/// <summary>
	/// Applies a sort chosen in the filter modal. It remembers the filter for this key, lays out
	/// the sorted list on the current page, wires the cards again, and closes the modal.
	/// </summary>
	public void FilterClicked(FilterModal.FilterType filterUsed, List<SortableUnit> sortedUnits)
	{
		m_currFilter = filterUsed;
		s_lastUsedFilters[m_stateForFilter] = filterUsed;
		m_inventoryCardItems = sortedUnits;
		InventoryHelper.LayoutInventory(PREFAB_NAME, m_currPage, sortedUnits, m_inventoryPanel, true, out m_unitsPerPage, this);
		for (int i = 0; i < m_inventoryCardItems.Count; i++)
		{
			UnitCardController ucc = m_inventoryCardItems[i].VisualObject as UnitCardController;
			if (ucc != null)
			{
				ucc.SetChangeCardDelegate(ChangeCard, m_inventoryCardItems, i);
				if (ucc.NeedsPageSwipe())
				{
					ucc.SetAllowPageSwipe(true);
					ucc.OnPageSwipe += ChangePage;
					ucc.OnPageSwipeStateChange += ChangePageStarted;
					ucc.OnPageSwipeCanceled += PageDragCanceled;
					ucc.OnPageSwipeUpdate += PageDragUpdate;
				}
			}
		}
		m_filterCurrText.text = FilterModal.FilterName(filterUsed);
		RemoveFilterModal();
		
		ResetUnitLevelDisplay();
	}
	
	void RemoveFilterModal()
	{
		if (m_filterModal != null)
		{
			m_filterModal.RemoveFilterModal();
			m_filterModal = null;
		}
	}

	/// <summary>
	/// Restoring the screen rebuilds the cards and the count, since the inventory may have changed
	/// while another state was on top. Hiding it first puts any dragged panels back in place.
	/// </summary>
	protected override IEnumerator DoTransitionAnimationMain(string transitionName)
	{	
		if (transitionName == "DoIntroRestore")
		{
			StartCoroutine(SetUnits());
			UpdateCapacity(false);
		}
		else if (transitionName == "DoOutroHide")
		{
			ResetPageDrag();
		}
		yield return StartCoroutine(base.DoTransitionAnimationMain(transitionName));
	}
	
	/// <summary>
	/// Returns the card objects to the prefab factory, disposes the modal and text input, and after
	/// the base cleanup drops the stored card prefabs and unused images.
	/// </summary>
	protected override void Cleanup()
	{
		//cleanup
		m_invalidUnits.Clear();
		m_selectedUnits.Clear();
		foreach(SortableUnit su in m_allInventory)
		{
			UnitCardController ucc = su.VisualObject as UnitCardController;
			if (ucc != null)
			{
				ucc.Cleanup();
				GameMaster.Instance.PrefabFactory.RecyclePrefab(ucc.gameObject);
			}
		}
		m_allInventory.Clear();
		m_inventoryCardItems.Clear();
		if (m_filterModal != null)
		{
			m_filterModal.Cleanup();
			m_filterModal = null;
		}
		m_textInput.Cleanup();

		base.Cleanup();

		GameMaster.Instance.PrefabFactory.CleanupStoredPrefabs(PREFAB_NAME);
		GameMaster.Instance.CardLoader.CleanupUnusedImages();
	}

}
