/// <summary>
/// Carries the booster pack id, cost and count that ConfirmUnitPurchasePopup copies in Initialize.
/// </summary>
public class ConfirmUnitPurchasePopupParameters : StateParameters {
	public string boosterPackId;
	public long boosterPackCost;
	public int boosterPackCount;
}
