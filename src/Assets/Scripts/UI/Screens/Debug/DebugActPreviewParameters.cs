/*
 * Carries the inventory unit whose art themes the debug act preview.
 */
using UnityEngine;

public class DebugActPreviewParameters : StateParameters
{
	public InventoryUnitDataDB baseUnit;
}
