/// <summary>
/// State parameters that carry a single inventory unit data record.
/// </summary>
public class LevelUpUnitParameters : StateParameters
{
	public InventoryUnitDataDB unitData;
}
