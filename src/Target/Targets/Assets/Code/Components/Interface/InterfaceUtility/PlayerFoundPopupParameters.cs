public class PlayerFoundPopupParameters : StateParameters
{
	public HelperUnitDataDB helperData;
	public string searchId;
}
