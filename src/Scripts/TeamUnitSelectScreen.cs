/*
 * Runs the team-editing screen: the selected team's party slots sit in a header row and a paged
 * inventory of unit cards sits below it. The player drags inventory cards onto slots, drags slots
 * onto each other to swap them, or drags a slot onto the inventory to remove that unit. On the
 * first LateUpdate the screen selects the team last stored in DataStore and starts SetUnits.
 * SelectTeam loads that team's units, and PopulateParty rebuilds the slot cards and recomputes
 * cost and power. Edits go through SaveParty into the local player data, and DelayedSave then
 * sends a TConfigureParty request, throttled by a cooldown unless forced. The paging state
 * (m_currPage, m_maxPages, m_unitsPerPage) is shared by the swipe, drag and button handlers, and
 * the m_pageChanging and m_alreadyCanceledDrag flags gate each of those handlers.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TeamUnitSelectScreen : BaseShellScreen 
{
	
	// Variables
	protected bool m_updateUnits;
	/// <summary>
	/// Prefab used for inventory cards and for the clone that follows the pointer when an inventory
	/// card is dragged.
	/// </summary>
	private const string PREFAB_NAME = "UnitCardTeam";
	/// <summary>
	/// Vertical distance, in the inventory page's local units, past which dragging a card cancels
	/// the horizontal page swipe.
	/// </summary>
	private const float CANCEL_DRAG_Y_DIST = 200.0f;
	/// <summary>
	/// Minimum gap between two network saves of a party; a save that is not forced waits until
	/// m_lastSaveTime plus this span.
	/// </summary>
	private static TimeSpan SaveCooldown = new TimeSpan(0,0,15);

	// Public
	public bool ShouldBackOnBattleButton
	{
		// Set only when Initialize receives TeamUnitSelectParameters; otherwise it keeps the field
		// default of false.
		get { return m_shouldBattleGoBack; }
	}

	// Cache
	private Coroutine m_saveCoroutine;
	/// <summary>
	/// Set when SaveParty finds the local ids differ from the stored ones, and cleared only after a
	/// successful send, so a failed send makes the next SaveParty send again.
	/// </summary>
	private bool m_currTeamUpdated = false;
	/// <summary>
	/// One entry per party slot, built by PopulateParty; the list index is the slot index used by
	/// the drag handlers.
	/// </summary>
	private List<SortableUnit> m_teamCardItems;
	/// <summary>
	/// Every inventory card built by SetUnits; this list owns the card objects, which SetUnits and
	/// Cleanup recycle.
	/// </summary>
	private List<SortableUnit> m_allInventory;
	/// <summary>
	/// The cards currently shown, after search or sort; page maths and card indices are all
	/// relative to this list, not to m_allInventory.
	/// </summary>
	private List<SortableUnit> m_inventoryCardItems;
	/// <summary>
	/// Units of the selected team by slot; entries can be null for empty slots, and the list can be
	/// shorter than MaxPartySize.
	/// </summary>
	private List<InventoryUnitDataDB> m_partyUnits;
	private int m_currPage;
	private int m_maxPages;
	private int m_unitsPerPage;
	/// <summary>
	/// True while a page change settles (about 0.33 s plus a frame); ChangePage and the drag
	/// handlers return early while it is set.
	/// </summary>
	private bool m_pageChanging = false;
	/// <summary>
	/// Computed by UpdatePartyStats; SelectTeam, the back button and SaveParty compare it with
	/// MaxTeamCost.
	/// </summary>
	private uint m_currTeamCost = 0;
	private bool m_shouldBattleGoBack;
	/// <summary>
	/// Clone card that follows the pointer during a drag; null when no drag is in progress.
	/// </summary>
	private UnitCardController m_movingCard;
	private FilterModal m_filterModal;
	private FilterModal.FilterType m_currFilter;
	private bool m_showingLevel = false;
	/// <summary>
	/// Starts at construction time, so a non-forced save made soon after the screen is created
	/// still waits out the rest of the cooldown.
	/// </summary>
	private DateTime m_lastSaveTime = DateTime.UtcNow;
	private DateTime m_lastSwapLevelCostTime;
	/// <summary>
	/// -1 means no team is selected yet; SelectTeam then skips unhighlighting and saving a previous
	/// team.
	/// </summary>
	private int m_currTeamSelected = -1;
	private int m_selectedPartyIndex = -1; 
	/// <summary>
	/// Slot under the pointer during a drag, or -1 when the pointer is over no slot.
	/// </summary>
	private int m_highlightedPartyIndex = -1;
	/// <summary>
	/// Period of 1.5 s at which LateUpdate switches inventory card labels between cost and level or
	/// power.
	/// </summary>
	private TimeSpan m_swapTimer = new TimeSpan(0, 0, 0, 1, 500);

	[SerializeField] TextMeshProUGUI		m_teamNumberText = null;
	[SerializeField] List<TeamNumberButtonController> m_teamNumberItems = null;
	[SerializeField] RectTransform			m_teamMemberCardPanel = null;
	[SerializeField] OkraButton				m_swipeTeamLeftButton = null;
	[SerializeField] OkraButton				m_swipeTeamRightButton = null;
	[SerializeField] PageSwipe				m_teamPageSwipe;
	[SerializeField] TextMeshProUGUI		m_teamCostText = null;
	[SerializeField] Animator				m_teamCostAnimator = null;
	[SerializeField] TextMeshProUGUI		m_averagePowerText = null;

	[SerializeField] RectTransform			m_inventoryPanel = null;
	[SerializeField] OkraButton				m_pageLeftButton = null;
	[SerializeField] OkraButton				m_pageRightButton = null;
	[SerializeField] PageSwipe				m_inventoryPageSwipe;
	[SerializeField] TextMeshProUGUI		m_pageText = null;
	[SerializeField] TextMeshProUGUI		m_cardCountText = null;
	[SerializeField] Animator				m_cardCountAnimator= null;
	[SerializeField] RectTransform			m_filterParent = null;
	[SerializeField] TextMeshProUGUI		m_filterCurrText = null;
	[SerializeField] GameObject				m_searchButton = null;
	[SerializeField] GameObject				m_splitSearchButton = null;
	[SerializeField] TextInput				m_textInput = null;

	/// <summary>
	/// Sort options offered by the filter modal opened from the ButtonFilter key.
	/// </summary>
	private List<FilterModal.FilterType> m_filtersAvailable = new List<FilterModal.FilterType>{
		FilterModal.FilterType.Default,
		FilterModal.FilterType.Newest,
		FilterModal.FilterType.Cost,
		FilterModal.FilterType.Element,
		FilterModal.FilterType.Power,
		FilterModal.FilterType.Level,
		FilterModal.FilterType.Rarity
	};

	/* MonoBehaviour Functions ***********************************************/
	
	// Use this for initialization
	protected override void Awake()
	{
		base.Awake();
		// Makes the first LateUpdate build the inventory and select a team.
		m_updateUnits = true;
		if(m_teamNumberItems == null)
		{
			m_teamNumberItems = new List<TeamNumberButtonController>();
		}
		// The lists are created here so that PopulateParty, SetUnits and Cleanup can iterate over
		// them before anything has been built.
		m_teamCardItems = new List<SortableUnit>();
		m_allInventory = new List<SortableUnit>();
		m_inventoryCardItems = new List<SortableUnit>();
	}

	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);

		if(parameters is TeamUnitSelectParameters)
		{
			var actualParams = (TeamUnitSelectParameters)parameters;
			m_shouldBattleGoBack = actualParams.shouldBattleGoBack;
		}

		// The loop stops at whichever is smaller, MaxTeamCount or the number of team buttons
		// placed in the scene.
		uint maxTeamCount = GameMaster.Instance.LocalPlayerData.MaxTeamCount;
		for (int i = 0; i < maxTeamCount; i++)
		{
			if (i >= m_teamNumberItems.Count)
			{
				break;
			}
			TeamNumberButtonController teamButton = m_teamNumberItems[i];
			// Team numbers are shown 1-based, while SelectTeam takes the 0-based index.
			teamButton.TeamNumber = i + 1;
			// A copy of i is taken for each iteration, because a delegate capturing the for-loop
			// variable itself would see only its final value.
			int currTeam = i;
			teamButton.Button.onClick.AddListener(delegate{SelectTeam(currTeam);}); 
		}

		// A swipe over the team header moves through the teams by the swipe's direction.
		m_teamPageSwipe.OnPageSwipe += ChangeTeamPage;

		// Swipes on the inventory page the cards, and the start, update and cancel events drive
		// the live drag and bounce-back animation in the Page Dragging region.
		m_inventoryPageSwipe.OnPageSwipe += ChangePage;
		m_inventoryPageSwipe.OnPageSwipeStateChange += ChangePageStarted;
		m_inventoryPageSwipe.OnPageSwipeUpdate += PageDragUpdate;
		m_inventoryPageSwipe.OnPageSwipeCanceled += PageDragCanceled;

		m_searchButton.SetActive(true);
		m_splitSearchButton.SetActive(false);
	}

	private void DoFilter()
	{
		// Rebuilds the shown list from every inventory card that matches the current search text,
		// then hides every card object so that only the matches laid out below become visible.
		m_inventoryCardItems = m_allInventory.FindAll(obj => SortableUnit.Matches(obj, m_textInput.InputString));
		foreach(SortableUnit  obj in m_allInventory)
		{
			if(obj.VisualObject!=null)
			{
				obj.VisualObject.gameObject.SetActive(false);
			}
		}
		
		// Layout inventory
		m_maxPages = InventoryHelper.LayoutInventory(
			PREFAB_NAME,
			m_currPage, 
			m_inventoryCardItems, 
			m_inventoryPanel, 
			true,
			out m_unitsPerPage,
			this);
		// When nothing matches, one empty page is kept so that the clamp below yields page 0 and
		// not -1.
		if(m_inventoryCardItems.Count == 0)
		{
			m_maxPages = 1;
		}

		// Example: on page 3, if the filter leaves 2 pages, the current page becomes 1.
		if(m_currPage >= m_maxPages)
		{
			m_currPage = m_maxPages-1;
		}

		// A zero change does not move the pages; it only refreshes the arrow buttons, the page
		// text and the recorded drag start positions.
		ChangePage(0); //updates the counter text
		for(int i=0; i< m_inventoryCardItems.Count; i++)
		{
			UnitCardController unitCard = m_inventoryCardItems[i].VisualObject as UnitCardController;
			if(unitCard == null)
				continue;
			
			// Indices are reassigned because the shown list was just rebuilt, and ChangeCard uses
			// the index to decide when to turn a page.
			unitCard.SetChangeCardDelegate(ChangeCard, m_inventoryCardItems, i);
			unitCard.SetAllowPageSwipe(true);
			if(unitCard.NeedsPageSwipe())
			{
				unitCard.OnPageSwipe += ChangePage;
				unitCard.OnPageSwipeStateChange += ChangePageStarted;
				unitCard.OnPageSwipeCanceled += PageDragCanceled;
				unitCard.OnPageSwipeUpdate+= PageDragUpdate;
			}
		}
		// The plain search button shows only while the search text is empty, and the split button
		// (search plus clear) shows only while it is not.
		m_searchButton.SetActive(m_textInput.InputString.Length == 0);
		m_splitSearchButton.SetActive(m_textInput.InputString.Length > 0);
		ResetUnitLevelDisplay();
	}

	private void ChangeTeamPage(int change)
	{
		// Example: with team 0 selected, a change of -1 gives -1, which the bounds check ignores.
		int newTeam = m_currTeamSelected + change;
		if(newTeam < 0 || newTeam >= m_teamNumberItems.Count)
		{
			return;
		}
		SelectTeam(newTeam);
	}

	private void SelectTeam(int teamNum)
	{
		// Reselecting the current team does nothing, so it neither saves nor rebuilds.
		if(teamNum == m_currTeamSelected)
		{
			return;
		}
		// Leaving a team that is over the cost limit is blocked: a popup receives a copy of its
		// units, and the current team stays selected.
		if(m_currTeamSelected != -1 && m_currTeamCost  > GameMaster.Instance.LocalPlayerData.MaxTeamCost)
		{
			var parameters = new TeamOverCostPopupParameters();
			parameters.teamUnits = new List<InventoryUnitDataDB>(m_partyUnits);
			StateBehavior.RunState("teamOverCostPopup", parameters);
			return;
		}

		if(m_currTeamSelected >= 0 && m_currTeamSelected < m_teamNumberItems.Count)
		{
			TeamNumberButtonController team = m_teamNumberItems[m_currTeamSelected];
			team.Highlight = false;
			// The outgoing team is saved with force, which skips the cost check and sends right
			// away behind a loading popup.
			SaveParty(true);
		}

		// Clear stuff
		m_currTeamUpdated = false;
		// The swipe arrows are hidden at the first and last team.
		m_swipeTeamLeftButton.gameObject.SetActive( teamNum > 0 );
		m_swipeTeamRightButton.gameObject.SetActive( teamNum < m_teamNumberItems.Count-1 );

		m_currTeamSelected = teamNum;
		// Persisted so that LateUpdate and SetUnits reopen the same team the next time.
		DataStore.Instance.Save("teamSelectLastTeamChosen", m_currTeamSelected);
		DataStore.Instance.SynchToDisk();
		m_teamNumberText.text = Localization.Instance.Get("strTeamNumber") + (m_currTeamSelected+1);
		Debug.Log("m_currTeamSelected: " + m_currTeamSelected);

		TeamNumberButtonController teamButton = m_teamNumberItems[m_currTeamSelected];
		teamButton.Highlight = true;

		m_partyUnits = GameMaster.Instance.LocalPlayerData.GetPartyUnits(m_currTeamSelected);
		// PopulateParty also recomputes m_currTeamCost, which the remaining budget below depends
		// on, so it must run first.
		PopulateParty();

		int selectedPage;
		// Computed in long so that an over-cost team gives a negative budget instead of wrapping
		// as uint; for example, a limit of 100 and a cost of 120 give -20.
		long maxCost =(long)GameMaster.Instance.LocalPlayerData.MaxTeamCost - (long)m_currTeamCost;
		InventoryHelper.UpdateInventory(m_selectedPartyIndex, 
			m_partyUnits, 
			maxCost, 
			m_inventoryCardItems, 
			m_unitsPerPage, 
			out selectedPage);
	}
	
	// Team data changed, update the party
	private void PopulateParty()
	{
		// Destroy current team cards
		foreach(SortableUnit item in m_teamCardItems)
		{
			// Team cards are recycled without a null check, so every entry here is expected to
			// hold a UnitCardController.
			UnitCardController card = item.VisualObject as UnitCardController;
			card.Cleanup();
			GameMaster.Instance.PrefabFactory.RecyclePrefab(card.gameObject);
		}
		
		// Clear lists
		m_teamCardItems.Clear();
		
		// Add cards and listeners if appropriate
		string prefabName = "TeamEditCard";
		float x = 0.0f;
		// Exactly MaxPartySize slot cards are built; a slot past the end of m_partyUnits, or
		// holding null, gets a card with no unit.
		for (uint unitIndex = 0; unitIndex < GameConstants.MaxPartySize; unitIndex++)
		{
			// Empty slots get a card without a unit
			InventoryUnitDataDB unit = null;
			if(unitIndex < m_partyUnits.Count)
			{
				unit = m_partyUnits[(int)unitIndex];
			}
			
			// The card is created with m_teamCardItems as its list, and later code indexes that
			// list by slot.
			UnitCardController cardView = InventoryHelper.CreateUnitCard(prefabName, unit, m_teamCardItems, true);
			
			if (unit != null)
			{
				UnitMetaData combatBaseUnit = DataLibrary.Instance.GetUnitMeta( unit.UnitMetaId );
				cardView.CostText = "" + combatBaseUnit.TeamCost;
				cardView.SetChangeCardDelegate(ChangeCard, m_teamCardItems, (int)unitIndex);
			}
			else
			{
				cardView.CostText = "0";
			}
			
			
			// Only occupied slots can be dragged.
			cardView.SetAllowDragging(unit != null);

			RectTransform cardTransform = (RectTransform)cardView.transform;
			cardTransform.SetParent(m_teamMemberCardPanel, false);
			// Cards are laid out left to right, each shifted by the widths before it; for example,
			// with 150-wide cards the positions are 0, 150, 300 and so on.
			cardTransform.anchoredPosition = new Vector2(x, 0);
			x += cardTransform.sizeDelta.x;
			
			// A per-iteration copy, for the same closure reason as in Initialize.
			int localUnitIndex = (int)unitIndex;
			cardView.Button.onClick.AddListener(delegate{TeamUnitClicked(localUnitIndex);});

			cardView.OnPortraitDrag += (UnitCardController ucc, bool begin, bool end, Vector3 mousePosition) =>
			{
				PartyUnitDragged(ucc, begin, end, mousePosition);
			};
		}
		
		UpdatePartyStats();
	}

	private void ChangeCard(List<SortableUnit> changeCardList, int index)
	{
		if(changeCardList == m_inventoryCardItems)
		{
			// Cards and the unit options popup call this with a list and an index. For the
			// inventory, an index before the current page turns back one page and an index past it
			// turns forward one; for example, with 10 per page on page 1, index 8 calls
			// ChangePage(-1).
			UnitCardController card = m_inventoryCardItems[index].VisualObject as UnitCardController;
			if(card != null)
			{
				if(index < m_unitsPerPage*m_currPage)
				{
					ChangePage(-1);
					return;
				}
				if(index >= m_unitsPerPage * (m_currPage+1))
				{
				    ChangePage(1);
					return;
				}
			}
		}
	}

	// Called once per frame
	void LateUpdate()
	{
		// First frame update to kick off building inventory
		if (m_updateUnits)
		{
			// The flag is cleared before the work, so this block runs only once.
			m_updateUnits = false;
			
			// SetUnits waits a frame before building, so the SelectTeam call below runs first and
			// loads m_partyUnits.
			StartCoroutine(SetUnits());

			ResetUnitLevelDisplay();
			SelectTeam(DataStore.Instance.Get("teamSelectLastTeamChosen", 0));
		}

		// Every m_swapTimer the label toggles, but only for cards on the current page.
		if(m_lastSwapLevelCostTime + m_swapTimer <= DateTime.UtcNow)
		{
			m_lastSwapLevelCostTime = DateTime.UtcNow;
			m_showingLevel = !m_showingLevel;
			// Example: page 2 with 10 per page covers indices 20 to 29, cut short at the end of
			// the list.
			for(int i=m_currPage* m_unitsPerPage; (i<m_inventoryCardItems.Count && i<(m_currPage+1) * m_unitsPerPage);i++)
			{
				UnitCardController currCard = m_inventoryCardItems[i].VisualObject as UnitCardController;
				if(currCard == null)
					continue;
				UnitMetaData inventoryMeta = currCard.UnitMetaData;
				uint unitLevel = GameConstants.CalculateUnitLevelFromTotalXp(
						currCard.InventoryUnitData.TotalXP, 
						inventoryMeta.LevelCurveXp);


				if(m_showingLevel)
				{
					// Level sorts show the unit level; every other sort shows computed power at
					// that level.
					if(m_currFilter == FilterModal.FilterType.Level || m_currFilter == FilterModal.FilterType.LevelInverse)
					{
						currCard.LevelText = string.Format(Localization.Instance.Get("strUnitCardLevel"), unitLevel);
					}
					else
					{
						float power = (float)BattleConstants.CalculatePowerLevelFinal(currCard.UnitMetaData.CreateStatsCardByUnitLevel(unitLevel));
						currCard.LevelText =  string.Format(Localization.Instance.Get("strUnitCardPower"), power);
					}
				}
				else
				{
					// The alternate phase always shows the unit's team cost.
					currCard.LevelText =  string.Format(Localization.Instance.Get("strUnitCardCost"), inventoryMeta.TeamCost);
				}
			}
		}
	}

	private IEnumerator SetUnits()
	{
		// skip a frame so we don't hurt layout
		yield return null;
		// Any previous build is recycled first, so calling SetUnits again does not leave duplicate
		// cards.
		foreach(SortableUnit su in m_allInventory)
		{
			UnitCardController ucc = su.VisualObject as UnitCardController;
			if(ucc != null)
			{
				ucc.Cleanup();
				GameMaster.Instance.PrefabFactory.RecyclePrefab(ucc.gameObject);
			}
		}
		m_allInventory.Clear();
		m_inventoryCardItems.Clear();

		// Builds a card for every inventory unit and returns the page count; m_partyUnits is
		// passed along with the click and drag handlers the cards will call.
		m_maxPages = InventoryHelper.PopulateUnits(
			m_inventoryPanel, 
			PREFAB_NAME,
			m_partyUnits, 
			null,
			m_currPage,
			out m_allInventory,
			m_currFilter,
		    InventoryUnitClicked,
		    InventoryUnitDragged,
			false,
			out m_unitsPerPage,
			this);
		
		m_filterCurrText.text = FilterModal.FilterName(m_currFilter);
		// After a rebuild, the shown list is the whole inventory in the current sort order, with
		// no search matching applied.
		m_inventoryCardItems = m_allInventory;

		// after building inventory, update paging
		if(m_currPage >= m_maxPages)
		{
			m_currPage = m_maxPages-1;
		}
		
		// Shows the number of owned cards against the inventory space, for example "52/50".
		m_cardCountText.text = string.Format("{0}/{1}", m_inventoryCardItems.Count,
			GameMaster.Instance.LocalPlayerData.MaxInventorySpace);
		
		// If this team is already selected, SelectTeam returns early, so the UpdateInventory call
		// below is what refreshes the new cards against the team.
		SelectTeam(DataStore.Instance.Get("teamSelectLastTeamChosen", 0));
		long maxCost = (long)GameMaster.Instance.LocalPlayerData.MaxTeamCost - (long)m_currTeamCost;
		int selectedPage;
		InventoryHelper.UpdateInventory(m_selectedPartyIndex, 
			m_partyUnits, 
			maxCost, 
			m_inventoryCardItems, 
			m_unitsPerPage, 
			out selectedPage);

		ChangePage(0);

		for(int i=0; i< m_inventoryCardItems.Count; i++)
		{
			UnitCardController unitCard = m_inventoryCardItems[i].VisualObject as UnitCardController;
			if(unitCard == null)
				continue;

			unitCard.SetChangeCardDelegate(ChangeCard, m_inventoryCardItems, i);
			if(unitCard.NeedsPageSwipe())
			{
				unitCard.SetAllowPageSwipe(true);
				unitCard.OnPageSwipe += ChangePage;
				unitCard.OnPageSwipeStateChange += ChangePageStarted;
				unitCard.OnPageSwipeCanceled += PageDragCanceled;
				unitCard.OnPageSwipeUpdate+= PageDragUpdate;
			}
		}

		// Each branch resets the other trigger so that a stale trigger cannot fire later and flip
		// the animator back.
		if(m_inventoryCardItems.Count > (long)GameMaster.Instance.LocalPlayerData.MaxInventorySpace)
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
	
	private void UpdatePartyStats()
	{
		// Calculate team level
		float powerLevel = 0.0f;
		int unitsOnTeam = 0;
		uint teamCost = 0;
		uint maxCost = GameMaster.Instance.LocalPlayerData.MaxTeamCost;

		for(int i = 0; i < m_partyUnits.Count; ++i)
		{
			InventoryUnitDataDB invData = m_partyUnits[i];
			// Empty slots add nothing to the cost, the power or the unit count.
			if(invData == null)
			{
				continue;
			}
			UnitMetaData combatBase = DataLibrary.Instance.GetUnitMeta(invData.UnitMetaId);
			// Power comes from stats at the unit's current level, while cost comes from its
			// metadata alone.
			UnitStatsCard unit = combatBase.CreateStatsCardByUnitLevel(invData.Level);
			teamCost += combatBase.TeamCost;
			powerLevel += (float)BattleConstants.CalculatePowerLevelFinal(unit);
			++unitsOnTeam;
		}
		
		// Avoids dividing by zero: an empty team shows an average power of 0.0.
		if (unitsOnTeam == 0)
		{
			unitsOnTeam = 1;
		}
		
		// Formats with one decimal and group separators for the current culture, for example
		// 1234.56 becomes "1,234.6".
		m_averagePowerText.text = String.Format("{0:n1}",(powerLevel / unitsOnTeam));
		m_currTeamCost = teamCost;

		m_teamCostText.text = string.Format("{0}/{1}", teamCost, maxCost);
		// Over-cost teams play the OverCost animation; the value is also kept in m_currTeamCost
		// for the save and navigation checks.
		if(teamCost > maxCost)
		{
			m_teamCostAnimator.ResetTrigger("Default");
			m_teamCostAnimator.SetTrigger("OverCost");
		}
		else
		{
			m_teamCostAnimator.ResetTrigger("OverCost");
			m_teamCostAnimator.SetTrigger("Default");
		}
	}
	
	private void TeamUnitClicked(int unitIndex)
	{
		Debug.Log("TeamUnitClicked " + unitIndex);
		// Clicks on empty slots are ignored.
		if(unitIndex >= m_partyUnits.Count || m_partyUnits[unitIndex] == null)
		{
			return;
		}
		m_selectedPartyIndex = unitIndex;

		int selectedPage;
		long maxCost = (long)GameMaster.Instance.LocalPlayerData.MaxTeamCost - (long)m_currTeamCost;
		InventoryHelper.UpdateInventory(unitIndex, 
			m_partyUnits, 
			maxCost, 
			m_inventoryCardItems, 
			m_unitsPerPage, 
			out selectedPage);

		// Jumps to the page holding the unit's inventory card when UpdateInventory reports one; -1
		// leaves the page unchanged.
		if(selectedPage != -1 && selectedPage != m_currPage)
		{
			ChangePage(selectedPage-m_currPage);
		}

		SortableUnit sortableUnit = null;
		// Matches by reference to the same InventoryUnitDataDB object held in the party list.
		for(int i=0; i< m_inventoryCardItems.Count; i++)
		{
			if(m_inventoryCardItems[i].InventoryUnitData == m_partyUnits[unitIndex])
			{
				sortableUnit = m_inventoryCardItems[i];
				break;
			}
		}

		var parameters = new UnitOptionsPopupParameters();
		parameters.unit = m_partyUnits[unitIndex];
		parameters.changeCardDelegate = ChangeCard;
		parameters.changeCardList = m_inventoryCardItems;
		if(sortableUnit != null)
		{
			// Reverses the sorted index; for example, with 50 cards and m_sortedIndex 0 this gives
			// 49. If no card matched, the field keeps its default value.
			parameters.unitScreenIndex = m_inventoryCardItems.Count - sortableUnit.m_sortedIndex - 1;
		}
		
		StateBehavior.RunState("unitOptionsPopup", parameters);
	}
	
	public void InventoryUnitClicked(UnitCardController view)
	{
		var parameters = new UnitOptionsPopupParameters();
		parameters.unit = view.InventoryUnitData;
		parameters.changeCardDelegate = ChangeCard;
		parameters.changeCardList =	m_inventoryCardItems;
		
		// Same reversed index as in TeamUnitClicked.
		parameters.unitScreenIndex = m_inventoryCardItems.Count - view.SortableUnit.m_sortedIndex-1;
		StateBehavior.RunState("unitOptionsPopup", parameters);
	}

	#region Page Dragging

	/// <summary>
	/// Set when a page drag is canceled; it blocks drag updates and page changes until the next
	/// drag starts, or until one frame after the drag ends.
	/// </summary>
	private bool m_alreadyCanceledDrag = false;
	private float m_dragPageStartX;					// Original X of the page when the drag started
	private float m_dragPrevPageStartX;
	private float m_dragNextPageStartX;
	/// <summary>
	/// Whether a neighbouring page's children are currently active because that page was dragged
	/// into view.
	/// </summary>
	private bool m_prevPageLastVisible = false;
	private bool m_nextPageLastVisible = false;

	private void ChangePageStarted(bool started)
	{
		if(started)
		{
			m_alreadyCanceledDrag = false;
		}
		else
		{
			// The reset is delayed by one frame instead of being done here; see
			// DelayedCanceledDragReset.
			StartCoroutine(DelayedCanceledDragReset());
		}
	}

	IEnumerator DelayedCanceledDragReset()
	{
		yield return null; // wait until PageSwipe's update function runs and then is blocked by m_alreadyCanceledDrag == true
		m_alreadyCanceledDrag = false;
	}

	private void PageDragUpdate(float change)
	{
		if(m_alreadyCanceledDrag)
		{
			return;
		}

		if(m_pageChanging)
		{
			return;
		}
		
		// Move the parent
		RectTransform currPage = m_inventoryPanel.GetChild(m_currPage) as RectTransform;
		// Pages are children of m_inventoryPanel in page order, so child m_currPage is the current
		// page; its neighbours are moved by the same amount.
		currPage.anchoredPosition = new Vector2(currPage.anchoredPosition.x + change, currPage.anchoredPosition.y);
		DragPageVisibilityUpdate(change);
	}

	private void PageDragCanceled()
	{
		if(m_alreadyCanceledDrag)
		{
			return;
		}

		if(m_pageChanging)
		{
			return;
		}

		// Go back to the original position
		m_alreadyCanceledDrag = true;
		// The bounce-back runs as a coroutine started on m_shellRoot, not on this component.
		m_shellRoot.StartCoroutine(PageDragCancelBounceback());
	}

	/// <summary>
	/// Animates the current and neighbouring pages over 0.33 s back to the X positions recorded by
	/// UpdatePagePositions, then snaps them there.
	/// </summary>
	private IEnumerator PageDragCancelBounceback()
	{
		RectTransform currPageRt = m_inventoryPanel.GetChild(m_currPage) as RectTransform;
		RectTransform prevPageRt = null;
		RectTransform nextPageRt = null;

		Vector2 currPageStart = currPageRt.anchoredPosition;
		Vector2 prevPageStart = Vector2.zero;
		Vector2 nextPageStart = Vector2.zero;

		bool doPrev = m_currPage > 0;
		bool doNext = m_currPage < m_maxPages - 1;

		if(doPrev)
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
		float elapsedTime = 0.0f;
		while(elapsedTime < transitionTime)
		{
			float percent = 1.0f;
			if(transitionTime > 0)
			{
				percent = Mathf.Min(1.0f, elapsedTime / transitionTime); 
			}
			// Smoothstep easing, 3p² - 2p³; for example, p = 0.25 gives 0.15625 and p = 0.5 gives
			// 0.5.
			percent = (-2 * percent * percent * percent) + (3 * percent * percent);
			currPageRt.anchoredPosition = new Vector2(Mathf.Lerp(currPageStart.x, m_dragPageStartX, percent), currPageStart.y);
			if(doPrev)
				prevPageRt.anchoredPosition = new Vector2(Mathf.Lerp(prevPageStart.x, m_dragPrevPageStartX, percent), prevPageStart.y);
			if(doNext)
				nextPageRt.anchoredPosition = new Vector2(Mathf.Lerp(nextPageStart.x, m_dragNextPageStartX, percent), nextPageStart.y);
			
			yield return null;
			// Time is added after the yield, so the first frame uses p = 0, and the loop can end
			// before p reaches 1; ResetPageDrag below finishes the move.
			elapsedTime += Time.deltaTime;
		}
		
		ResetPageDrag();
		m_pageChanging = false;
	}

	/// <summary>
	/// Snaps the pages to their recorded start X and hides the children of any neighbour that the
	/// drag had made visible.
	/// </summary>
	private void ResetPageDrag()
	{
		RectTransform currPageRt = m_inventoryPanel.GetChild(m_currPage) as RectTransform;
		RectTransform prevPageRt = null;
		RectTransform nextPageRt = null;
		bool doPrev = m_currPage > 0;
		bool doNext = m_currPage < m_maxPages - 1;
		if(doPrev)
		{
			prevPageRt = m_inventoryPanel.GetChild(m_currPage - 1) as RectTransform;
		}
		if(doNext)
		{
			nextPageRt = m_inventoryPanel.GetChild(m_currPage + 1) as RectTransform;
		}

		currPageRt.anchoredPosition = new Vector2(m_dragPageStartX, currPageRt.anchoredPosition.y);
		if(doPrev)
		{
			prevPageRt.anchoredPosition = new Vector2(m_dragPrevPageStartX, prevPageRt.anchoredPosition.y);
			if(m_prevPageLastVisible)
			{
				for(int i=0; i<prevPageRt.childCount;i++)
				{
					Transform child = prevPageRt.GetChild(i);
					child.gameObject.SetActive(false);
				}
			}
		}
		if(doNext)
		{
			nextPageRt.anchoredPosition = new Vector2(m_dragNextPageStartX, nextPageRt.anchoredPosition.y);
			if(m_nextPageLastVisible)
			{
				for(int i=0; i<nextPageRt.childCount;i++)
				{
					Transform child = nextPageRt.GetChild(i);
					child.gameObject.SetActive(false);
				}
			}
		}

		m_prevPageLastVisible = false;
		m_nextPageLastVisible = false;
	}

	private void DragPageVisibilityUpdate(float change)
	{
		// Left page
		int prevPageIndex = m_currPage - 1;
		// A neighbouring page's cards are switched on only while its inner corner lies inside the
		// shell root rect: the max corner for the previous page and the min corner for the next
		// one. Children are toggled only when the result changes.
		RectTransform shellRootRt = m_shellRoot.transform as RectTransform;
		if(prevPageIndex >= 0)
		{
			RectTransform prevPageRt = m_inventoryPanel.GetChild(prevPageIndex) as RectTransform;
			prevPageRt.anchoredPosition = new Vector2(prevPageRt.anchoredPosition.x + change, prevPageRt.anchoredPosition.y);
			Matrix4x4 localToWorldMatrix = prevPageRt.localToWorldMatrix;
			Vector3 posMax = localToWorldMatrix.MultiplyPoint(prevPageRt.rect.max);
			Vector3 posMax2 = shellRootRt.worldToLocalMatrix.MultiplyPoint(posMax);
			bool visible = shellRootRt.rect.Contains(posMax2);
			if(visible != m_prevPageLastVisible)
			{
				m_prevPageLastVisible = visible;
				for(int i=0; i<prevPageRt.childCount;i++)
				{
					Transform child = prevPageRt.GetChild(i);
					child.gameObject.SetActive(visible);
				}
			}
		}

		// Right page
		int nextPageIndex = m_currPage + 1;
		if(nextPageIndex < m_maxPages)
		{
			RectTransform nextPageRt = m_inventoryPanel.GetChild(nextPageIndex) as RectTransform;
			nextPageRt.anchoredPosition = new Vector2(nextPageRt.anchoredPosition.x + change, nextPageRt.anchoredPosition.y);
			Matrix4x4 localToWorldMatrix = nextPageRt.localToWorldMatrix;
			Vector3 posMin = localToWorldMatrix.MultiplyPoint(nextPageRt.rect.min);
			Vector3 posMin2 = shellRootRt.worldToLocalMatrix.MultiplyPoint(posMin);
			bool visible = shellRootRt.rect.Contains(posMin2);
			if(visible != m_nextPageLastVisible)
			{
				m_nextPageLastVisible = visible;
				for(int i=0; i<nextPageRt.childCount;i++)
				{
					Transform child = nextPageRt.GetChild(i);
					child.gameObject.SetActive(visible);
				}
			}
		}
	}

	/// <summary>
	/// Records the resting X of the current and neighbouring pages, used as targets for a later
	/// bounce-back or reset. It runs on ChangePage(0) and after a page change settles; a missing
	/// neighbour keeps its old stored value, which the doPrev and doNext checks never read.
	/// </summary>
	private void UpdatePagePositions()
	{
		RectTransform currPageRt = m_inventoryPanel.GetChild(m_currPage) as RectTransform;
		m_dragPageStartX = currPageRt.anchoredPosition.x;

		int page = m_currPage - 1;
		if(page >= 0)
		{
			currPageRt = m_inventoryPanel.GetChild(page) as RectTransform;
			m_dragPrevPageStartX = currPageRt.anchoredPosition.x;
		}
		page = m_currPage + 1;
		if(page < m_maxPages)
		{
			currPageRt = m_inventoryPanel.GetChild(page) as RectTransform;
			m_dragNextPageStartX = currPageRt.anchoredPosition.x;
		}

		m_prevPageLastVisible = false;
		m_nextPageLastVisible = false;
	}
	#endregion Page Dragging

	private void ChangePage(int change)
	{
		Debug.Log("changepage change " + change + ", m_pageChanging: " + m_pageChanging + 
			", m_alreadyCanceledDrag: " + m_alreadyCanceledDrag);
		if(m_pageChanging)
		{
			return;
		}
		if(m_alreadyCanceledDrag)
		{
			return;
		}

		int newPage = m_currPage + change;

		Debug.Log("ChangePage(" + change + "): newPage " + newPage + ", maxPages: " + m_maxPages);
		// An out-of-range move snaps the drag back; a zero change continues as a plain refresh
		// even when the range is empty.
		if(newPage < 0 || newPage >= m_maxPages)
		{
			if(change != 0)
			{
				PageDragCanceled();
				return;
			}
		}
		
		m_pageLeftButton.gameObject.SetActive(newPage > 0);
		m_pageRightButton.gameObject.SetActive(newPage < m_maxPages-1);
		
		if(m_pageText != null)
		{
			m_pageText.text = string.Format("{0}/{1}", newPage + 1, m_maxPages);
		}

		// A zero change only refreshes the buttons and text and records the resting positions.
		if(change==0)
		{
			UpdatePagePositions();
			return;
		}

		// Set before the layout and cleared by ReEnablePageButtons after 0.33 s plus a frame,
		// which blocks repeated or overlapping page changes.
		m_pageChanging = true;

		m_currPage = newPage;

		// The page count returned here is ignored; only m_unitsPerPage is refreshed.
		InventoryHelper.LayoutInventory(PREFAB_NAME, 
			m_currPage, 
			m_inventoryCardItems, 
			m_inventoryPanel, 
			true,
			out m_unitsPerPage,
			this);

		// Card indices and swipe handlers are assigned again after the relayout, as in DoFilter.
		for(int i=0; i<m_inventoryCardItems.Count; i++)
		{
			UnitCardController ucc = m_inventoryCardItems[i].VisualObject as UnitCardController;
			if(ucc != null)
			{
				ucc.SetChangeCardDelegate(ChangeCard, m_inventoryCardItems, i);
				if(ucc.NeedsPageSwipe())
				{
					ucc.SetAllowPageSwipe(true);
					ucc.OnPageSwipe += ChangePage;
					ucc.OnPageSwipeStateChange += ChangePageStarted;
					ucc.OnPageSwipeCanceled += PageDragCanceled;
					ucc.OnPageSwipeUpdate+= PageDragUpdate;
				}
			}
		}

		StartCoroutine(ReEnablePageButtons());

		ResetUnitLevelDisplay();

		StartCoroutine(DelayedImageCleanup());
	}

	// run this so we don't do it when ChangePage was merely a check for if a page change is possible
	IEnumerator DelayedImageCleanup()
	{
		yield return new WaitForSeconds(0.33f);
		yield return null;
		GameMaster.Instance.CardLoader.CleanupUnusedImages();
	}

	IEnumerator ReEnablePageButtons()
	{
		yield return new WaitForSeconds(0.33f);
		yield return null;
		UpdatePagePositions();
		m_pageChanging = false;
	}

	#region Card Selection

	// Drag an item from the inventory into the team
	public void InventoryUnitDragged(UnitCardController ucc, bool begin, bool end, Vector3 mousePosition)
	{
		if(begin)
		{
			
			// A card whose unit is already on the team cannot be dragged in again.
			if(ucc.IsOnTeam())
			{
				return;
			}
			// Any leftover clone from an earlier drag is recycled before a new one is made.
			if(m_movingCard != null)
			{
				m_movingCard.Cleanup();
				GameMaster.Instance.PrefabFactory.RecyclePrefab(m_movingCard.gameObject);
			}
			
			// The clone belongs to no list (null), so it must be recycled by hand at drag end.
			m_movingCard = InventoryHelper.CreateUnitCard(PREFAB_NAME, ucc.InventoryUnitData, null, true);
			m_movingCard.SetSelected(false, false, -1, -1, false, false, false);
			
			RectTransform movingCardRt = m_movingCard.transform as RectTransform;
			// Parented to the screen so that it moves in screen space instead of inside a page.
			movingCardRt.SetParent(transform, false);
			Vector3 localMousePosition = movingCardRt.worldToLocalMatrix.MultiplyPoint(mousePosition);
			Vector2 movingCardPivot = movingCardRt.rect.center;
			// Shifts the card by the pointer's local position minus the card's rect centre, which
			// puts the centre under the pointer.
			movingCardRt.anchoredPosition = new Vector2(movingCardRt.anchoredPosition.x + localMousePosition.x - movingCardPivot.x, movingCardRt.anchoredPosition.y + localMousePosition.y - movingCardPivot.y);

			ucc.SetSelected(true);
		}
		else if(end)
		{
			if(m_movingCard != null)
			{
				// The source card keeps a selected look only if its unit is over cost.
				ucc.SetSelected(ucc.OverCost);
				if(m_highlightedPartyIndex!=-1)
				{
					// Pads with nulls so that the target slot exists; for example, with 2 units
					// and a drop on slot 4, three nulls are added.
					while(m_highlightedPartyIndex >= m_partyUnits.Count)
					{
						m_partyUnits.Add(null);
					}
					// Dropping on an occupied slot replaces that unit.
					m_partyUnits[m_highlightedPartyIndex] = m_movingCard.InventoryUnitData;
					((UnitCardController)m_teamCardItems[(int)m_highlightedPartyIndex].VisualObject).SetHighlighted(false);
					m_selectedPartyIndex = m_highlightedPartyIndex;
					m_highlightedPartyIndex = -1;
					// PopulateParty updates m_currTeamCost before the remaining budget is computed
					// for UpdateInventory.
					PopulateParty();
					int selectedPage;
					long maxCost = (long)GameMaster.Instance.LocalPlayerData.MaxTeamCost - (long)m_currTeamCost;
					InventoryHelper.UpdateInventory(m_selectedPartyIndex, 
						m_partyUnits, 
						maxCost, 
						m_inventoryCardItems, 
						m_unitsPerPage, 
						out selectedPage);
					// A non-forced save, so it is skipped while the team is over cost; the drop
					// itself is not blocked.
					SaveParty(false);
				}
				m_movingCard.Cleanup();
				GameMaster.Instance.PrefabFactory.RecyclePrefab(m_movingCard.gameObject);
			}
			m_movingCard = null;
		}
		else
		{
			if(m_movingCard == null)
			{
				return;
			}
			
			RectTransform dragUccRt = ucc.transform as RectTransform;
			RectTransform dragPageListFormerRt = ucc.transform.parent as RectTransform;
			RectTransform movingCardRt = m_movingCard.transform as RectTransform;
			
			// translate the clone card's position in a way that the mouse appears to drag it
			Vector3 localMousePosition = movingCardRt.worldToLocalMatrix.MultiplyPoint(mousePosition);
			Vector2 movingCardPivot = movingCardRt.rect.center;
			movingCardRt.anchoredPosition = new Vector2(movingCardRt.anchoredPosition.x + localMousePosition.x - movingCardPivot.x, movingCardRt.anchoredPosition.y + localMousePosition.y - movingCardPivot.y);

			// once the card is dragged far enough vertically, cancel the page drag
			Vector3 localTopPoint = dragPageListFormerRt.worldToLocalMatrix.MultiplyPoint(mousePosition);
			// Measures the vertical gap between the pointer, shifted down by half the page height,
			// and the corner of the source card in page space; once it exceeds CANCEL_DRAG_Y_DIST,
			// the page swipe is canceled.
			localTopPoint.y -= dragPageListFormerRt.rect.height * 0.5f;
			Vector3 FromCardPivot = (Vector3)(dragUccRt.anchoredPosition - dragUccRt.rect.size * 0.5f);
			float dist = Mathf.Abs(localTopPoint.y - FromCardPivot.y);
			if(dist > CANCEL_DRAG_Y_DIST)
			{
				PageDragCanceled();
			}

			// Hit-tests the pointer against each slot card; the first slot that contains it is
			// highlighted.
			int currentHover = -1;
			for(int i = 0; i < m_teamCardItems.Count; ++i)
			{
				UnitCardController elementView = m_teamCardItems[i].VisualObject as UnitCardController;
				RectTransform rt = elementView.transform as RectTransform;
				Vector3 localPosition = rt.worldToLocalMatrix.MultiplyPoint(mousePosition);
				if(rt.rect.Contains(localPosition))
				{
					currentHover = i;
					elementView.SetHighlighted(true);
					break;
				}
			}
			
			// When the hovered slot changes, the previous slot's highlight is removed before the
			// new index is stored.
			if(currentHover != m_highlightedPartyIndex)
			{
				if(m_highlightedPartyIndex != -1)
				{
					((UnitCardController)m_teamCardItems[m_highlightedPartyIndex].VisualObject).SetHighlighted(false);
				}
				m_highlightedPartyIndex = currentHover;
			}
		}
	}
	
	// Drag a card out of the team
	public void PartyUnitDragged(UnitCardController ucc, bool begin, bool end, Vector3 mousePosition)
	{
		if(begin)
		{
			if(m_movingCard != null)
			{
				m_movingCard.Cleanup();
				GameMaster.Instance.PrefabFactory.RecyclePrefab(m_movingCard.gameObject);
			}

			// Finds which slot is being dragged; the drop logic below uses this index.
			for(int i=0;i<m_teamCardItems.Count;i++)
			{
				if(m_teamCardItems[i].VisualObject == ucc)
				{
					m_selectedPartyIndex = i;
					break;
				}
			}
			// The clone uses the header card prefab, and its counter shows the 1-based slot.
			m_movingCard = InventoryHelper.CreateUnitCard("TeamUnitSelectHeaderCard", ucc.InventoryUnitData, null, true);
			m_movingCard.TeamCounterText = "" + (m_selectedPartyIndex+1);
			
			RectTransform movingCardRt = m_movingCard.transform as RectTransform;
			movingCardRt.SetParent(transform, false);
			Vector3 localMousePosition = movingCardRt.worldToLocalMatrix.MultiplyPoint(mousePosition);
			Vector2 movingCardPivot = movingCardRt.rect.center;
			movingCardRt.anchoredPosition = new Vector2(movingCardRt.anchoredPosition.x + localMousePosition.x - movingCardPivot.x, movingCardRt.anchoredPosition.y + localMousePosition.y - movingCardPivot.y);
			
			// The source slot shows as empty while its unit is being dragged.
			ucc.SetEmpty(true);
		}
		else if(end)
		{
			if(m_movingCard != null)
			{
				Debug.Log(m_highlightedPartyIndex);
				if(m_highlightedPartyIndex == -1)
				{
					// Drop unit over inventory to remove from team
					Vector3 localMousePosition = m_inventoryPanel.worldToLocalMatrix.MultiplyPoint(mousePosition);
					// Released over no slot: the unit leaves the team only if the pointer is at or
					// below the top edge of the inventory panel; otherwise the slot keeps it.
					if(localMousePosition.y <= m_inventoryPanel.rect.yMax)
					{
						m_partyUnits[m_selectedPartyIndex] = null;
						SaveParty(false);
					}
					ucc.SetEmpty(false);
				}
				else
				{
					// Pads until both the source and target indices exist in the list.
					while(m_highlightedPartyIndex >= m_partyUnits.Count || m_selectedPartyIndex >= m_partyUnits.Count)
					{
						m_partyUnits.Add(null);
					}

					// Swaps the two slots; for example, dragging slot 0 (A) onto slot 2 (C) gives
					// C in slot 0 and A in slot 2, and dropping on an empty slot simply moves the
					// unit.
					m_partyUnits[m_selectedPartyIndex] = m_partyUnits[m_highlightedPartyIndex];
					m_partyUnits[m_highlightedPartyIndex] = m_movingCard.InventoryUnitData;
					((UnitCardController)m_teamCardItems[m_highlightedPartyIndex].VisualObject).SetHighlighted(false);
					SaveParty(false);
				}
				// After a drop onto the inventory, this becomes -1.
				m_selectedPartyIndex = m_highlightedPartyIndex;
				m_highlightedPartyIndex = -1;
				PopulateParty();
				int selectedPage;
				long maxCost = (long)GameMaster.Instance.LocalPlayerData.MaxTeamCost - (long)m_currTeamCost;
				InventoryHelper.UpdateInventory(m_selectedPartyIndex, 
					m_partyUnits, 
					maxCost, 
					m_inventoryCardItems, 
					m_unitsPerPage, 
					out selectedPage);

				// The clone is recycled whether the drop changed the team or not.
				m_movingCard.Cleanup();
				GameMaster.Instance.PrefabFactory.RecyclePrefab(m_movingCard.gameObject);
			}
			m_movingCard = null;
		}
		else
		{
			if(m_movingCard == null)
			{
				return;
			}
			
			RectTransform movingCardRt = m_movingCard.transform as RectTransform;
			Vector3 localMousePosition = movingCardRt.worldToLocalMatrix.MultiplyPoint(mousePosition);
			Vector2 movingCardPivot = movingCardRt.rect.center;
			// Keeps the clone's centre under the pointer, as in InventoryUnitDragged.
			movingCardRt.anchoredPosition = new Vector2(movingCardRt.anchoredPosition.x + localMousePosition.x - movingCardPivot.x, movingCardRt.anchoredPosition.y + localMousePosition.y - movingCardPivot.y);
			
			int currentHover = -1;
			for(int i = 0; i < m_teamCardItems.Count; ++i)
			{
				UnitCardController elementView = m_teamCardItems[i].VisualObject as UnitCardController;
				RectTransform rt = elementView.transform as RectTransform;
				Vector3 localPosition = rt.worldToLocalMatrix.MultiplyPoint(mousePosition);
				if(rt.rect.Contains(localPosition))
				{
					currentHover = i;
					elementView.SetHighlighted(true);
					break;
				}
			}
			
			if(currentHover != m_highlightedPartyIndex)
			{
				if(m_highlightedPartyIndex != -1)
				{
					((UnitCardController)m_teamCardItems[m_highlightedPartyIndex].VisualObject).SetHighlighted(false);
				}
				m_highlightedPartyIndex = currentHover;
			}
		}
	}
	#endregion
	
	/* BaseState Functions ***************************************************/

	public override void ActionKey(string key)
	{
		if ("ResetButton" == key)
		{
			GenericConfirmPopupParameters parameters = new GenericConfirmPopupParameters();
			// Reset runs through a confirm popup, and OnTeamReset acts only when it is confirmed.
			parameters.confirmDelegate = OnTeamReset;
			
			StateBehavior.RunState("resetTeam", parameters);
			return;
		}
		else if("OkayButton" == key)
		{
			// Okay forces a save, bypassing the cost check and the cooldown.
			SaveParty(true);
			return;
		}
		else if(key=="ButtonFilter")
		{
			// The same key opens the filter modal or closes it.
			if(m_filterModal == null)
			{
				m_filterModal = FilterModal.CreateFilterModal(
					m_filterParent,
					m_filtersAvailable,
					m_inventoryCardItems,
					FilterClicked,
					m_currFilter);
			}
			else
			{
				RemoveFilterModal();
			}
		} 
		else if(key == "ButtonPageLeft")
		{
			ChangePage(-1);
			return;
		}
		else if(key == "ButtonPageRight")
		{
			ChangePage(1);
			return;
		}
		else if(key=="IndicatorSwipeLeft")
		{
			// SelectTeam hides these arrows at the first and last team.
			SelectTeam(m_currTeamSelected-1);
			return;
		}
		else if(key=="IndicatorSwipeRight")
		{
			SelectTeam(m_currTeamSelected+1);
			return;
		}
		else if(key=="SearchButton")
		{
			// DoFilter runs when text input completes.
			m_textInput.DoInput(delegate(string inputString) {
				DoFilter();
			});
			return;
		}
		else if(key=="ClearSearchButton")
		{
			m_textInput.ClearInput();
			DoFilter();
		}
		else if(key=="ButtonBack")
		{
			// Leaving while over cost shows the same popup as switching teams; otherwise the key
			// falls through to the base handler.
			if( m_currTeamCost > GameMaster.Instance.LocalPlayerData.MaxTeamCost )
			{
				var parameters = new TeamOverCostPopupParameters();
				parameters.teamUnits = new List<InventoryUnitDataDB>(m_partyUnits);
				StateBehavior.RunState("teamOverCostPopup", parameters);
				return;
			}
		}

		base.ActionKey(key);
	}

	public void FilterClicked(FilterModal.FilterType filterUsed, List<SortableUnit> sortedUnits)
	{
		m_currFilter = filterUsed;
		// The sorted list becomes the shown list, replacing any search subset.
		m_inventoryCardItems = sortedUnits;

		InventoryHelper.LayoutInventory(PREFAB_NAME, 
			m_currPage, 
			sortedUnits, 
			m_inventoryPanel, 
			true,
			out m_unitsPerPage,
			this);

		int selectedPage;
		long maxCost = (long)GameMaster.Instance.LocalPlayerData.MaxTeamCost - (long)m_currTeamCost;
		InventoryHelper.UpdateInventory(m_selectedPartyIndex, 
			m_partyUnits, 
			maxCost, 
			m_inventoryCardItems, 
			m_unitsPerPage, 
			out selectedPage);

		for(int i=0; i<m_inventoryCardItems.Count; i++)
		{
			UnitCardController ucc = m_inventoryCardItems[i].VisualObject as UnitCardController;
			if(ucc != null)
			{
				ucc.SetChangeCardDelegate(ChangeCard, m_inventoryCardItems, i);
				if(ucc.NeedsPageSwipe())
				{
					ucc.SetAllowPageSwipe(true);
					ucc.OnPageSwipe += ChangePage;
					ucc.OnPageSwipeStateChange += ChangePageStarted;
					ucc.OnPageSwipeCanceled += PageDragCanceled;
					ucc.OnPageSwipeUpdate+= PageDragUpdate;
				}
			}
		}
		
		m_filterCurrText.text = FilterModal.FilterName(filterUsed);
		RemoveFilterModal();

		ResetUnitLevelDisplay();
	}

	private void ResetUnitLevelDisplay()
	{
		// Backdates the timer so that the next LateUpdate toggles at once; since the flag starts
		// true, the first label shown is cost, then level or power 1.5 s later.
		m_lastSwapLevelCostTime = DateTime.UtcNow - m_swapTimer;
		m_showingLevel = true;
	}

	private void RemoveFilterModal()
	{
		if(m_filterModal != null)
		{
			// Unlike Cleanup, this calls RemoveFilterModal on the modal.
			m_filterModal.RemoveFilterModal();
			m_filterModal = null;
		}
	}

	private void SaveParty(bool force)
	{
		// Team cost over limit
		if(!force && m_currTeamCost > GameMaster.Instance.LocalPlayerData.MaxTeamCost)
		{
			return;
		}
		
		// Null slots are dropped, so slot positions are not kept; for example, [A, null, C] saves
		// as [A, C].
		List<uint> ids = new List<uint>();
		for(int i=0; i<m_partyUnits.Count; ++i)
		{
			if(m_partyUnits[i] != null)
			{
				ids.Add(m_partyUnits[i].InventoryUnitId);
			}
		}

		// Anything past MaxPartySize ids is cut off.
		if(ids.Count > GameConstants.MaxPartySize)
		{
			ids.RemoveRange((int)GameConstants.MaxPartySize, ids.Count - (int)GameConstants.MaxPartySize);
		}

		// Save to local cache
		List<PartyDataDB> parties = GameMaster.Instance.LocalPlayerData.Parties;
		// Adds empty parties until the selected index exists.
		while(parties.Count <= m_currTeamSelected)
		{
			parties.Add(new PartyDataDB());
		}
		List<uint> teamIds = parties[m_currTeamSelected].PartyMemberIds;
		if(teamIds.Count == ids.Count)
		{
			for(int i=0; i<ids.Count; ++i)
			{
				if(ids[i] != teamIds[i])
				{
					m_currTeamUpdated = true;
					break;
				}
			}
		}
		else
		{
			m_currTeamUpdated = true;
		}

		// Unchanged ids skip the save, unless the flag is still set from an earlier failed send.
		if(!m_currTeamUpdated)
		{
			return;
		}

		// Writes locally first; the network send follows later.
		parties[m_currTeamSelected].PartyMemberIds = ids;
		GameMaster.Instance.SavePlayerData();
		
		// A forced save stops any pending delayed send and starts an immediate one.
		if(force && m_saveCoroutine != null)
		{
			m_shellRoot.StopCoroutine(m_saveCoroutine);
		}

		// A pending send is left alone because it reads the party ids at send time, so it will
		// include this change.
		if(!force && m_saveCoroutine != null)
		{
			return;
		}
		Debug.Log("party[" + m_currTeamSelected + "] updated and not already waiting to send: send data");
		// Example: a last save 5 s ago gives a wait of 10 s. The 0.1 s floor keeps a non-forced
		// save off the immediate popup path.
		TimeSpan timeUntilSave = (m_lastSaveTime + SaveCooldown) - DateTime.UtcNow;
		float secsUntilSave = (float)timeUntilSave.TotalSeconds;
		if(secsUntilSave < 0.1f)
		{ 
			secsUntilSave = 0.1f;
		}

		m_saveCoroutine = m_shellRoot.StartCoroutine(DelayedSave(force ? 0.0f : secsUntilSave));
	}

	IEnumerator DelayedSave(float secsUntilSave)
	{
		{
			bool hasPopup = false;
			// A delay of zero (or close to it) marks a forced save: a blocking, non-cancelable
			// popup is shown instead of waiting.
			if(secsUntilSave <= 0.001f)
			{
				var popupParms = new LoadingServerPopupParameters();
				popupParms.allowCancel = false;
				popupParms.loadingBody = Localization.Instance.Get("strLoadingEditTeam");
				StateBehavior.RunState("loadingServerPopup", popupParms);
				hasPopup = true;
			}
			else
			{
				yield return new WaitForSeconds(secsUntilSave);
			}

			// Ids and team index are read when the send happens, not when it was scheduled.
			List<uint> ids = GameMaster.Instance.LocalPlayerData.Parties[m_currTeamSelected].PartyMemberIds;
			
			TConfigureParty transaction = new TConfigureParty((uint)m_currTeamSelected, ids);
			var networkManager = GameMaster.Instance.NetworkManager;
			m_lastSaveTime = DateTime.UtcNow;
			// Cleared before the request, so edits made while it is in flight schedule another
			// send.
			m_saveCoroutine = null;
			var netRequest = networkManager.SendRequest(transaction);
			if(hasPopup)
			{
				// Keeps the popup on screen for at least 0.5 s.
				yield return new WaitForSeconds(0.5f);
			}
			yield return netRequest;

			if(hasPopup)
			{
				StateBehavior.RemoveTopState();
			}

			if(transaction.Success)
			{
				m_currTeamUpdated = false;
			}
			else
			{
				m_currTeamUpdated = true;
				// Only a forced send reports failure; a silent failure keeps m_currTeamUpdated
				// set, so the next save sends again.
				if(hasPopup)
				{
					var popupParms = new ErrorPopupParameters();
					popupParms.title = Localization.Instance.Get("strErrorEditTeamTitle");
					popupParms.failReason = string.Format(Localization.Instance.Get("strErrorEditTeamBody"), transaction.ErrorCodeString);
					
					StateBehavior.RunState("errorPopup", popupParms);
					yield break;
				}
			}
		}
	}
	
	public void OnTeamReset(bool confirm)
	{
		if(!confirm)
		{
			return;
		}
		int oldTeam = m_currTeamSelected;
		Debug.Log("OnTeamReset " + oldTeam);
		// Setting -1 makes SelectTeam(oldTeam) skip its same-team early return, along with the
		// cost check and the save of the old team.
		m_currTeamSelected = -1;
		// Indexes Parties directly, so the entry for oldTeam must already exist.
		GameMaster.Instance.LocalPlayerData.Parties[oldTeam].PartyMemberIds.Clear();
		GameMaster.Instance.SavePlayerData();

		SelectTeam(oldTeam);
		int selectedPage;
		long maxCost = (long)GameMaster.Instance.LocalPlayerData.MaxTeamCost - (long)m_currTeamCost;
		InventoryHelper.UpdateInventory(m_selectedPartyIndex, 
			m_partyUnits, 
			maxCost, 
			m_inventoryCardItems, 
			m_unitsPerPage, 
			out selectedPage);
		
		m_currTeamUpdated = true;
			
		if(m_saveCoroutine != null)
		{
			return;
		}
		Debug.Log("party[" + m_currTeamSelected + "] updated and not already waiting to send: send data");
		TimeSpan timeUntilSave = (m_lastSaveTime + SaveCooldown) - DateTime.UtcNow;
		// Unlike SaveParty there is no 0.1 s floor: once the cooldown has passed, the value is
		// zero or below and DelayedSave takes the popup path; for example, a last save 20 s ago
		// gives -5 s.
		m_saveCoroutine = m_shellRoot.StartCoroutine(DelayedSave((float)timeUntilSave.TotalSeconds));
	}

	// IEnumerator to do the transition into screen.
	protected override IEnumerator DoTransitionAnimationMain(string transitionName)
	{
		if(transitionName == "DoIntroRestore")
		{
			// On restore, the slots and the inventory are rebuilt.
			PopulateParty();
			
			StartCoroutine(SetUnits());
		}
		else if(transitionName == "DoOutroDelete")
		{
			// On outro the team is force-saved and the base animation is skipped.
			SaveParty(true);
			yield break;
		}
		
		yield return StartCoroutine(base.DoTransitionAnimationMain(transitionName));
	}
	
	protected override void Cleanup()
	{
		// Clear party
		foreach(SortableUnit item in m_teamCardItems)
		{
			// As in PopulateParty, each team entry is assumed to hold a card.
			UnitCardController card = item.VisualObject as UnitCardController;
			card.Cleanup();
			GameMaster.Instance.PrefabFactory.RecyclePrefab(card.gameObject);
		}
		
		// Clear lists
		m_teamCardItems.Clear();
		
		// Clear inventory
		foreach(SortableUnit item in m_allInventory)
		{
			UnitCardController card = item.VisualObject as UnitCardController;
			if(card != null)
			{
				card.Cleanup();
				GameMaster.Instance.PrefabFactory.RecyclePrefab(card.gameObject);
			}
		}
		m_allInventory.Clear();
		m_inventoryCardItems.Clear();
		
		if(m_filterModal != null)
		{
			// The modal is cleaned up directly here instead of through RemoveFilterModal.
			m_filterModal.Cleanup();
			m_filterModal = null;
		}

		m_textInput.Cleanup();

		base.Cleanup();
	}
}
