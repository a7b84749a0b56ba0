/*
 * Builds a sort menu with one pooled FilterItem button per requested FilterType, stacked downward
 * and slid in from the right. Clicking a button sorts a copy of the unit list with that type's
 * comparer and hands the type and sorted list to the caller's delegate. Name keys and comparers
 * live in static dictionaries filled on first use. RemoveFilterModal slides the items out, then
 * Cleanup returns them and the modal to the prefab pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FilterModal : MonoBehaviour {
	public	enum FilterType {
		Default,
		Newest,
		Element,
		Level,
		LevelInverse,
		Active,
		Power,
		Rarity,
		Cost
	}

	[SerializeField] private RectTransform m_filterItemParent;
	[SerializeField] private float m_filterItemSpacing	= 175;

	public delegate void FilterClicked(FilterType filterUsed, List<SortableUnit> filteredUnits);

	/// <summary>
	/// Six of the nine filter types; LevelInverse, Active and Cost are left out.
	/// </summary>
	public static List<FilterType> s_defaultFilters = new List<FilterType>() { FilterType.Default, FilterType.Newest, FilterType.Element, FilterType.Power, FilterType.Level, FilterType.Rarity};

	private static Dictionary<FilterType, string> s_filterNames				= null;
	private static Dictionary<FilterType, IComparer<SortableUnit>> s_filterComparers	= null;

	private List<FilterItem> m_filterItems;
	private List<SortableUnit> m_units;

	protected bool m_updateScrolling;

	public List<FilterItem> FilterItems {
		get {
			return m_filterItems;
		}
	}

	/// <summary>
	/// Types with no entry return an empty string instead of a localized name.
	/// </summary>
	public static string FilterName(FilterType type) {
		if (s_filterNames == null) {
			SetFilterNames();
		}
		string filterName;
		if (!s_filterNames.TryGetValue(type, out filterName)) {
			return string.Empty;
		}
		return Localization.Instance.Get(filterName);
	}

	private static void SetFilterNames() {
		s_filterNames	= new Dictionary<FilterType, string>();
		s_filterNames[FilterType.Default]		= "strFilterDefault";
		s_filterNames[FilterType.Newest]		= "strFilterNewest";
		s_filterNames[FilterType.Element]		= "strFilterElement";
		s_filterNames[FilterType.Level]			= "strFilterLevel";
		s_filterNames[FilterType.LevelInverse]	= "strFilterLevelInverse";
		s_filterNames[FilterType.Active]		= "strFilterActive";
		s_filterNames[FilterType.Power]			= "strFilterPower";
		s_filterNames[FilterType.Rarity]		= "strFilterRarity";
		s_filterNames[FilterType.Cost]			= "strFilterCost";
	}

	public static FilterModal CreateFilterModal(
													RectTransform			parent,
													List<FilterType>		filters,
													List<SortableUnit>		units,
													FilterClicked			filterClickedDelegate,
													FilterType				currFilter) {
		if (s_filterNames == null) {
			SetFilterNames();
		}
		GameObject prefab		= GameMaster.Instance.PrefabFactory.GetOrCreatePrefab("FilterModal");
		FilterModal view		= prefab.GetComponent<FilterModal>();

		// Kept by reference, so each click sorts the list as it stands at click time.
		view.m_units		= units;

		float filterItemPosY				= 0.0f;
		foreach (FilterType type in filters) {
			GameObject filterPrefab				= GameMaster.Instance.PrefabFactory.GetOrCreatePrefab("FilterItem");
			FilterItem filterItem				= filterPrefab.GetComponent<FilterItem>();

			view.m_filterItems.Add(filterItem);

			filterItem.FilterText				= Localization.Instance.Get(s_filterNames[type]);

			FilterType localFilterType			= type;
			// Each listener uses its own copy of the loop's filter type.
			filterItem.Button.onClick.AddListener(() => {
				if (filterClickedDelegate != null) {
					filterClickedDelegate.Invoke(localFilterType, FilterUnits(localFilterType, view.m_units));
				}
			});

			RectTransform filterItemRt			= filterItem.transform as RectTransform;
			RectTransform filterItemParent		= view.m_filterItemParent.transform as RectTransform;

			filterItemRt.sizeDelta				= new Vector2(filterItemParent.sizeDelta.x, filterItemRt.sizeDelta.y);
			// Each item starts one item-width to the right of its slot, and SlideFilterItems(0)
			// then moves it to x = 0. Rows go down by the spacing, e.g. 0, -175, -350 with the
			// default value.
			filterItemRt.anchoredPosition		= new Vector2(filterItemRt.sizeDelta.x, filterItemPosY);
			filterItemRt.SetParent(view.m_filterItemParent.transform, false);

			filterItemPosY						-= view.m_filterItemSpacing;
			// The button for the filter already in use is disabled.
			filterItem.Button.interactable		= (type != currFilter);
		}

		view.transform.SetParent(parent, false);
		view.SlideFilterItems(0);

		return view;
	}
	
	private void Awake() {
		m_filterItems			= new List<FilterItem>();
	}

	private void SlideFilterItems(float destX) {
		StartCoroutine(DoSlide(destX, null));
	}

	/// <summary>
	/// Gathers the item transforms and hands the movement to MenuItemTransitions;
	/// transitionFinished, when given, is passed on as the finish delegate.
	/// </summary>
	private IEnumerator DoSlide(float destX, MenuItemTransitions.TransitionFinishedDelegate transitionFinished) {
		List<RectTransform> itemRts	= new List<RectTransform>(m_filterItems.Count);
		foreach (FilterItem item in m_filterItems) {
			itemRts.Add(item.transform as RectTransform);
		}
		MenuItemTransitions.SlideItems(this, itemRts, 0f, destX, transitionFinished);
		yield return null;
	}

	public static List<SortableUnit> FilterUnits(FilterType filterType, List<SortableUnit> units) {
		if (s_filterComparers == null) {
			s_filterComparers	= new Dictionary<FilterType, IComparer<SortableUnit>>();
			s_filterComparers[FilterType.Default]		= new SortableUnit.DefaultComparer();
			s_filterComparers[FilterType.Newest]		= new SortableUnit.NewestUnitComparer();
			s_filterComparers[FilterType.Element]		= new SortableUnit.ElementComparer();
			s_filterComparers[FilterType.Level]			= new SortableUnit.LevelComparer();
			s_filterComparers[FilterType.LevelInverse]	= new SortableUnit.InverseLevelComparer();
			s_filterComparers[FilterType.Active]		= new FriendListItemController.ActiveComparer();
			s_filterComparers[FilterType.Power]			= new SortableUnit.PowerComparer();
			s_filterComparers[FilterType.Rarity]		= new SortableUnit.RarityComparer();
			s_filterComparers[FilterType.Cost]			= new SortableUnit.CostComparer();
		}
		// Stamps each unit with its position in the incoming list; comparers such as
		// ActiveComparer use it as a tie-breaker, keeping equal units in input order even though
		// List.Sort is not stable.
		for (int unitCounter = 0; unitCounter < units.Count; ++unitCounter) {
			SortableUnit unit	= units[unitCounter];
			unit.m_sortedIndex	= unitCounter;
		}
		// Sorts a copy, so the caller's list keeps its order, though m_sortedIndex on the shared
		// units is overwritten. An empty list returns an empty copy.
		List<SortableUnit>		filteredUnits	= new List<SortableUnit>(units);
		filteredUnits.Sort(s_filterComparers[filterType]);

		return filteredUnits;
	}

	public void RemoveFilterModal() {
		// remove filter items
		if (m_filterItems.Count > 0) {
			RectTransform filterItemRt	= m_filterItems[0].transform as RectTransform;
			// move the first filter item off the screen, then clean up all the filter items!
			Debug.Log("removefiltermodal " + filterItemRt.sizeDelta.x);
			// Slides out to the first item's width, the same offset used on entry since all items
			// share the parent's width, and runs Cleanup when the slide finishes.
			StartCoroutine(DoSlide(filterItemRt.sizeDelta.x, Cleanup));
		} else {
			Cleanup();
		}
	}

	/// <summary>
	/// Listeners are removed before recycling so a reused item cannot call this modal's delegate;
	/// clearing the list lets a reused modal start empty, since Awake creates it only once.
	/// </summary>
	public void Cleanup() {
		Debug.Log("filter modal cleanup");
		foreach (FilterItem filterItem in m_filterItems) {
			filterItem.Cleanup();
			GameMaster.Instance.PrefabFactory.RecyclePrefab(filterItem.gameObject);
		}
		m_filterItems.Clear();
		GameMaster.Instance.PrefabFactory.RecyclePrefab(gameObject);
	}

}
