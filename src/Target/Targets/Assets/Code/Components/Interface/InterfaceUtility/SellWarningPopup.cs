/*
 * Confirmation popup that lists the units about to be sold. Initialize creates a "UnitCardTeam"
 * card under the grid for each entry that is non-null and has inventory data, and records that
 * data in m_unitsToSell. Cleanup recycles every card and clears both lists before the base cleanup
 * runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SellWarningPopup : GenericConfirmPopup
{

  // Inspector variables
  [SerializeField] private GridLayoutGroup m_unitParent;

  // Member variables
  private List<InventoryUnitDataDB> m_unitsToSell;
  private List<SortableUnit> m_unitCards;

  // Use this for initialization
  public override void Initialize(StateParameters parameters)
  {
    base.Initialize(parameters);

    // Both lists are created before the parameter check, so Cleanup can iterate them even when the
    // parameters are of another type.
    m_unitsToSell = new List<InventoryUnitDataDB>();
    m_unitCards = new List<SortableUnit>();

    SellWarningPopupParameters sellWarningParameters = parameters as SellWarningPopupParameters;
    if (sellWarningParameters != null)
    {
      m_unitsToSell = new List<InventoryUnitDataDB>(sellWarningParameters.unitsToSell.Count);
      // Null entries, and entries without inventory data, get no card and are left out of
      // m_unitsToSell.
      foreach (SortableUnit sortableUnit in sellWarningParameters.unitsToSell)
      {
        if (sortableUnit == null)
        {
          continue;
        }

        InventoryUnitDataDB unitData = sortableUnit.InventoryUnitData;
        if (unitData == null)
        {
          continue;
        }

        // m_unitCards is passed to the helper, and Cleanup later recycles the VisualObject of each
        // entry in that list.
        UnitCardController unitCard = InventoryHelper.CreateUnitCard("UnitCardTeam", unitData, m_unitCards, true);
        unitCard.transform.SetParent(m_unitParent.transform);

        m_unitsToSell.Add(unitData);
      }
    }
  }

  public override void ActionKey(string key)
  {
    if (key == "CancelButton")
    {
      // Cancel is handled exactly like the back button by the base class.
      key = "ButtonBack";
    }

    base.ActionKey(key);
  }

  protected override void Cleanup()
  {
    foreach (SortableUnit sortableUnit in m_unitCards)
    {
      UnitCardController unitCard = sortableUnit.VisualObject as UnitCardController;
      unitCard.Cleanup();

      GameMaster.Instance.PrefabFactory.RecyclePrefab(unitCard.gameObject);
    }
    m_unitCards.Clear();
    // The stored "UnitCardTeam" prefabs are cleaned up only after every card has been recycled.
    GameMaster.Instance.PrefabFactory.CleanupStoredPrefabs("UnitCardTeam");

    m_unitsToSell.Clear();

    base.Cleanup();
  }
}

public class SellWarningPopupParameters : GenericConfirmPopupParameters
{
  public List<SortableUnit> unitsToSell;
}
