/*
 * Carries the inputs for an inventory screen: a selection callback, preselected and invalid units,
 * a filter id and a unit to jump to.
 */
using System.Collections.Generic;

public class InventoryScreenParameters : StateParameters {
	public InventoryScreen.UnitsSelectedDelegate unitsSelectedDelegate;
	public List<InventoryUnitDataDB> selectedInventoryUnits;
	public List<InventoryUnitDataDB> invalidUnits;
	public string unitFilterMetaId;
	public InventoryUnitDataDB jumpToUnit;
}
