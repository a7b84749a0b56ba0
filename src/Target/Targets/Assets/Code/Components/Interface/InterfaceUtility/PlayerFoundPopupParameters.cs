/// <summary>
/// Popup parameters that add a helper's data and a search id.
/// </summary>
public class PlayerFoundPopupParameters : AddHelperPopupParameters
{
	public HelperUnitDataDB helperData;
	public string searchId;
}
