/// <summary>
/// Lets the opener receive the units chosen as the new helper.
/// </summary>
public class ChangeHelperScreenParameters : StateParameters
{
  public InventoryScreen.UnitsSelectedDelegate helperUpdatedDelegate;
}
