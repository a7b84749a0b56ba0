/*
 * Wraps an inventory unit record together with its list state, such as selection flags, counters,
 * delegates, sort index and page, and the visual object that shows it. Nested comparers give the
 * sort orders for unit lists. All of them place non-null units before null ones, and all but
 * NewestUnitComparer fall back to m_sortedIndex when their keys tie. State changes through
 * ButtonEnabled and SetSelected are copied onto the visual object when it is a UnitCardController.
 * Static GetFilteredItems and Matches filter units by a search string.
 */
using System.Collections.Generic;
using UnityEngine;

public class SortableUnit
{
  /// <summary>
  /// Orders units by in-use status first, then damage type ascending, rarity descending, MetaId,
  /// total XP descending and finally m_sortedIndex.
  /// </summary>
  public class DefaultComparer : IComparer<SortableUnit>
  {
    public int Compare(SortableUnit first, SortableUnit second)
    {
      if (first != null && second != null)
      {
        PlayerDataDB playerData = GameMaster.Instance.LocalPlayerData;
        UnitMetaData firstMeta = DataLibrary.Instance.GetUnitMeta(first.InventoryUnitData.UnitMetaId);
        UnitMetaData secondMeta = DataLibrary.Instance.GetUnitMeta(second.InventoryUnitData.UnitMetaId);

        bool firstInUse = playerData.IsUnitInUse(first.InventoryUnitData.InventoryUnitId);
        bool secondInUse = playerData.IsUnitInUse(second.InventoryUnitData.InventoryUnitId);
        if (firstInUse != secondInUse)
        {
          // Units in use sort ahead of units that are not in use.
          return firstInUse ? -1 : 1;
        }

        DamageType firstDamage = firstMeta.UnitType;
        DamageType secondDamage = secondMeta.UnitType;
        int compare = firstDamage.CompareTo(secondDamage);
        if (compare != 0)
        {
          return compare;
        }

        float firstRarity = firstMeta.Rarity;
        float secondRarity = secondMeta.Rarity;
        // Negating the comparison gives descending order: for rarity 5 against 3, CompareTo gives
        // 1 and the negation gives -1, so the rarer unit comes first.
        compare = -firstRarity.CompareTo(secondRarity);
        if (compare != 0)
        {
          return compare;
        }

        string firstName = firstMeta.MetaId;
        string secondName = secondMeta.MetaId;
        // string.CompareTo uses a culture-sensitive comparison, so this order can differ from
        // ordinal order.
        compare = firstName.CompareTo(secondName);
        if (compare != 0)
        {
          return compare;
        }

        uint firstTotalXp = first.InventoryUnitData.TotalXP;
        uint secondTotalXp = second.InventoryUnitData.TotalXP;
        // uint.CompareTo returns -1, 0 or 1 here, so negating it cannot overflow.
        compare = -firstTotalXp.CompareTo(secondTotalXp);
        if (compare != 0)
        {
          return compare;
        }

        // The previous sort position is the last tie-breaker, and units still at -1 tie with each
        // other.
        return first.m_sortedIndex.CompareTo(second.m_sortedIndex);
      }
      else if (first == null && second == null)
      {
        return 0;
      }
      else if (first != null)
      {
        // A non-null unit sorts before a null one, and two nulls compare as equal.
        return -1;
      }
      return 1;
    }
  }

  public class NewestUnitComparer : IComparer<SortableUnit>
  {
    public int Compare(SortableUnit first, SortableUnit second)
    {
      if (first != null && second != null)
      {
        // Sorts by descending InventoryUnitId, so ids 42 and 17 put 42 first. Equal ids return 0
        // because there is no index tie-break.
        return -first.InventoryUnitData.InventoryUnitId.CompareTo(second.InventoryUnitData.InventoryUnitId);
      }
      else if (first == null && second == null)
      {
        return 0;
      }
      else if (first != null)
      {
        return -1;
      }
      return 1;
    }
  }
  
  public class ElementComparer : IComparer<SortableUnit>
  {
    public int Compare(SortableUnit first, SortableUnit second)
    {
      if (first != null && second != null)
      {
        DamageType firstDamage = DataLibrary.Instance.GetUnitMeta(first.InventoryUnitData.UnitMetaId).UnitType;
        DamageType secondDamage = DataLibrary.Instance.GetUnitMeta(second.InventoryUnitData.UnitMetaId).UnitType;
        // Damage types are compared by their enum order, in ascending order.
        int compare = firstDamage.CompareTo(secondDamage);
        if (compare == 0)
        {
          compare = first.m_sortedIndex.CompareTo(second.m_sortedIndex);
        }
        return compare;
      }
      else if (first == null && second == null)
      {
        return 0;
      }
      else if (first != null)
      {
        return -1;
      }
      return 1;
    }
  }

  public class HPComparer : IComparer<SortableUnit>
  {
    public int Compare(SortableUnit first, SortableUnit second)
    {
      if (first != null && second != null)
      {
        UnitMetaData firstMeta = DataLibrary.Instance.GetUnitMeta(first.InventoryUnitData.UnitMetaId);
        UnitMetaData secondMeta = DataLibrary.Instance.GetUnitMeta(second.InventoryUnitData.UnitMetaId);

        // The level comes from total XP along the unit's own level curve, and a stats card built
        // at that level supplies the final max health.
        uint firstPlayerLevel = GameConstants.CalculateUnitLevelFromTotalXp(first.InventoryUnitData.TotalXP, firstMeta.LevelCurveXp);
        uint secondPlayerLevel = GameConstants.CalculateUnitLevelFromTotalXp(second.InventoryUnitData.TotalXP, secondMeta.LevelCurveXp);

        uint firstHP = firstMeta.CreateStatsCardByUnitLevel(firstPlayerLevel).MaxHealthFinal;
        uint secondHP = secondMeta.CreateStatsCardByUnitLevel(secondPlayerLevel).MaxHealthFinal;
        // Higher HP first, with equal HP falling back to the earlier sort position.
        int compare = -firstHP.CompareTo(secondHP);
        if (compare == 0)
        {
          compare = first.m_sortedIndex.CompareTo(second.m_sortedIndex);
        }
        return compare;
      }
      else if (first == null && second == null)
      {
        return 0;
      }
      else if (first != null)
      {
        return -1;
      }
      return 1;
    }
  }

  public class DPSComparer : IComparer<SortableUnit>
  {
    public int Compare(SortableUnit first, SortableUnit second)
    {
      if (first != null && second != null)
      {
        UnitMetaData firstMeta = DataLibrary.Instance.GetUnitMeta(first.InventoryUnitData.UnitMetaId);
        UnitMetaData secondMeta = DataLibrary.Instance.GetUnitMeta(second.InventoryUnitData.UnitMetaId);

        uint firstPlayerLevel = GameConstants.CalculateUnitLevelFromTotalXp(first.InventoryUnitData.TotalXP, firstMeta.LevelCurveXp);
        uint secondPlayerLevel = GameConstants.CalculateUnitLevelFromTotalXp(second.InventoryUnitData.TotalXP, secondMeta.LevelCurveXp);

        // DPS is compared as float after the cast, and higher values come first.
        float firstDPS = (float)firstMeta.CreateStatsCardByUnitLevel(firstPlayerLevel).DPSFinal;
        float secondDPS = (float)secondMeta.CreateStatsCardByUnitLevel(secondPlayerLevel).DPSFinal;
        int compare = -firstDPS.CompareTo(secondDPS);
        if (compare == 0)
        {
          compare = first.m_sortedIndex.CompareTo(second.m_sortedIndex);
        }
        return compare;
      }
      else if (first == null && second == null)
      {
        return 0;
      }
      else if (first != null)
      {
        return -1;
      }
      return 1;
    }
  }

  public class LevelComparer : IComparer<SortableUnit>
  {
    public int Compare(SortableUnit first, SortableUnit second)
    {
      if (first != null && second != null)
      {
        UnitMetaData firstMeta = DataLibrary.Instance.GetUnitMeta(first.InventoryUnitData.UnitMetaId);
        UnitMetaData secondMeta = DataLibrary.Instance.GetUnitMeta(second.InventoryUnitData.UnitMetaId);

        uint firstLevel = GameConstants.CalculateUnitLevelFromTotalXp(first.InventoryUnitData.TotalXP, firstMeta.LevelCurveXp);
        uint secondLevel = GameConstants.CalculateUnitLevelFromTotalXp(second.InventoryUnitData.TotalXP, secondMeta.LevelCurveXp);

        // Higher computed level first, so two units with equal XP can still differ if their level
        // curves differ.
        int compare = -firstLevel.CompareTo(secondLevel);
        if (compare == 0)
        {
          compare = first.m_sortedIndex.CompareTo(second.m_sortedIndex);
        }
        return compare;
      }
      else if (first == null && second == null)
      {
        return 0;
      }
      else if (first != null)
      {
        return -1;
      }
      return 1;
    }
  }

  public class PowerComparer : IComparer<SortableUnit>
  {
    public int Compare(SortableUnit first, SortableUnit second)
    {
      if (first != null && second != null)
      {
        UnitMetaData firstMeta = DataLibrary.Instance.GetUnitMeta(first.InventoryUnitData.UnitMetaId);
        UnitMetaData secondMeta = DataLibrary.Instance.GetUnitMeta(second.InventoryUnitData.UnitMetaId);

        uint firstPlayerLevel = GameConstants.CalculateUnitLevelFromTotalXp(first.InventoryUnitData.TotalXP, firstMeta.LevelCurveXp);
        uint secondPlayerLevel = GameConstants.CalculateUnitLevelFromTotalXp(second.InventoryUnitData.TotalXP, secondMeta.LevelCurveXp);

        // Power level is computed from the stats card at the unit's current level and sorted
        // highest first.
        float firstPowerLevel = (float)BattleConstants.CalculatePowerLevelFinal(firstMeta.CreateStatsCardByUnitLevel(firstPlayerLevel));
        float secondPowerLevel = (float)BattleConstants.CalculatePowerLevelFinal(secondMeta.CreateStatsCardByUnitLevel(secondPlayerLevel));
        int compare = -firstPowerLevel.CompareTo(secondPowerLevel);
        if (compare == 0)
        {
          compare = first.m_sortedIndex.CompareTo(second.m_sortedIndex);
        }
        return compare;
      }
      else if (first == null && second == null)
      {
        return 0;
      }
      else if (first != null)
      {
        return -1;
      }
      return 1;
    }
  }

  public class RarityComparer : IComparer<SortableUnit>
  {
    public int Compare(SortableUnit first, SortableUnit second)
    {
      if (first != null && second != null)
      {
        float firstRarity = DataLibrary.Instance.GetUnitMeta(first.InventoryUnitData.UnitMetaId).Rarity;
        float secondRarity = DataLibrary.Instance.GetUnitMeta(second.InventoryUnitData.UnitMetaId).Rarity;
        // Higher rarity first, using the same rarity value as DefaultComparer.
        int compare = -firstRarity.CompareTo(secondRarity);
        if (compare == 0)
        {
          compare = first.m_sortedIndex.CompareTo(second.m_sortedIndex);
        }
        return compare;
      }
      else if (first == null && second == null)
      {
        return 0;
      }
      else if (first != null)
      {
        return -1;
      }
      return 1;
    }
  }

  public class CostComparer : IComparer<SortableUnit>
  {
    public int Compare(SortableUnit first, SortableUnit second)
    {
      if (first != null && second != null)
      {
        float firstCost = DataLibrary.Instance.GetUnitMeta(first.InventoryUnitData.UnitMetaId).TeamCost;
        float secondCost = DataLibrary.Instance.GetUnitMeta(second.InventoryUnitData.UnitMetaId).TeamCost;
        // Higher team cost first, compared as floats.
        int compare = -firstCost.CompareTo(secondCost);
        if (compare == 0)
        {
          compare = first.m_sortedIndex.CompareTo(second.m_sortedIndex);
        }
        return compare;
      }
      else if (first == null && second == null)
      {
        return 0;
      }
      else if (first != null)
      {
        return -1;
      }
      return 1;
    }
  }

  public class InverseLevelComparer : IComparer<SortableUnit>
  {
    public int Compare(SortableUnit first, SortableUnit second)
    {
      // Swapping the arguments reverses every part of LevelComparer: lowest level first, later
      // sort positions first on ties, and null units ahead of non-null ones.
      return new LevelComparer().Compare(second, first);
    }
  }

  protected InventoryUnitDataDB m_inventoryUnitData;
  public InventoryUnitDataDB InventoryUnitData
  {
    get { return m_inventoryUnitData; }
    set { m_inventoryUnitData = value; }
  }

  /// <summary>
  /// ButtonEnabled and SetSelected update this object only when it is a UnitCardController, and
  /// other types are left alone.
  /// </summary>
  private MonoBehaviour m_visualObject;
  public MonoBehaviour VisualObject
  {
    get { return m_visualObject; }
    set { m_visualObject = value; }
  }

  public bool m_selected = false;
  public bool m_overCost = false;
  public bool m_highlighted = false;
  public bool m_maxLevel = false;
  public bool m_inUse = false;
  public InventoryHelper.UnitClickedDelegate m_clickDelegate = null;
  public InventoryHelper.UnitDraggedDelegate m_dragDelegate = null;

  /// <summary>
  /// Tie-breaker shared by the comparers, -1 until a position is assigned.
  /// </summary>
  public int m_sortedIndex = -1;
  public int m_currentPage = -1;

  public bool m_buttonEnabled = true;
  public bool ButtonEnabled
  {
    get { return m_buttonEnabled; }
    set 
    {
      // The value is stored even when there is no card or button to update.
      m_buttonEnabled = value;
      UnitCardController unitCard = m_visualObject as UnitCardController;
      if (unitCard != null && unitCard.Button != null)
      {
        unitCard.Button.enabled = m_buttonEnabled;
      }
    }
  }

  public int m_sellCounterValue = -1;
  public int m_teamCounterValue = -1;
  public void SetSelected(bool selected, bool overCost, int sellCounterValue, int teamCounterValue, bool highlighted, bool maxLevel, bool inUse)
  {
    this.m_selected = selected;
    this.m_overCost = overCost;
    this.m_sellCounterValue = sellCounterValue;
    this.m_teamCounterValue = teamCounterValue;
    this.m_highlighted = highlighted;
    this.m_maxLevel = maxLevel;
    this.m_inUse = inUse;

    // Every flag and counter is stored on this object first, and the same values are then passed
    // to the card if one is attached.
    UnitCardController unitCard = m_visualObject as UnitCardController;
    if (unitCard != null)
    {
      unitCard.SetSelected(selected, overCost, sellCounterValue, teamCounterValue, highlighted, maxLevel, inUse);
    }
  }

  public void SetDelegates(InventoryHelper.UnitClickedDelegate clickDelegate, InventoryHelper.UnitDraggedDelegate dragDelegate)
  {
    this.m_clickDelegate = clickDelegate;
    this.m_dragDelegate = dragDelegate;
  }

 
  /// <summary>
  /// Lazy filter: items are tested only as the result is enumerated, and the collection's order is
  /// kept.
  /// </summary>
  public static IEnumerable<SortableUnit> GetFilteredItems(IEnumerable<SortableUnit> collection, string filterString)
  {
    foreach (SortableUnit item in collection)
    {
      if (Matches(item, filterString))
      {
        yield return item;
      }
    }
  }

  public static bool Matches(SortableUnit item, string filterString)
  {
    // Throws if the item or its inventory data is null, since both are dereferenced without a
    // check.
    UnitMetaData firstMeta = DataLibrary.Instance.GetUnitMeta(item.InventoryUnitData.UnitMetaId);
    
    string localizedUnitName = Localization.Instance.Get(firstMeta.StrDisplayName);
    // IndexOf with an empty string returns 0, so an empty filter matches every unit.
    if (localizedUnitName.IndexOf(filterString, System.StringComparison.OrdinalIgnoreCase) != -1)
    {
      return true;
    }
    string localizedElementName = AbilityBase.GetLocalizedStringForDamageType(firstMeta.UnitType);
    if (localizedElementName.IndexOf(filterString, System.StringComparison.OrdinalIgnoreCase) != -1)
    {
      return true;
    }
    // For example, "Gold" lower-cases to "gold", maps to Light, and matches every Light unit.
    if (TypeFromColorString(filterString) == firstMeta.UnitType)
    {
      return true;
    }

    return false;
  }

  private static DamageType TypeFromColorString(string colorString)
  {
    string lowerCaseString = colorString.ToLower();
    if (lowerCaseString == "red")
    {
      return DamageType.Fire;
    }
    else if (lowerCaseString == "blue")
    {
      return DamageType.Water;
    }
    else if (lowerCaseString == "green")
    {
      return DamageType.Nature;
    }
    else if (lowerCaseString == "yellow" || lowerCaseString == "gold")
    {
      return DamageType.Light;
    }
    else if (lowerCaseString == "black" || lowerCaseString == "purple")
    {
      return DamageType.Dark;
    }
    // Unrecognized words map to None, so they match units whose damage type is None.
    return DamageType.None;
  }
}
