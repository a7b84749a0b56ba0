/// <summary>
/// Inputs for CardUnveil: the unit shown, auto-close flag and close callback.
/// </summary>
public class CardUnveilParameters : StateParameters
{
	public InventoryUnitDataDB inventoryUnitData;
	public bool autoContinue;
	public System.Action cardUnveilFinished;
}
