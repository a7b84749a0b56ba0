/*
 * Data handed to a unit options state: the unit, its index, a card-change callback and a unit
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitOptionsPopupParameters : StateParameters
{
	public InventoryUnitDataDB unit;
	public int unitScreenIndex;
	public DetailsCard.ChangeCardDelegate changeCardDelegate;
	public List<SortableUnit> changeCardList;
}
