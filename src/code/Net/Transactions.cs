/// <summary>
/// Names of the client's network transactions as string constants, each equal to its own
/// identifier. Callers refer to them for login refresh, social, battle, purchase, friend and
/// message requests, so every caller uses one shared spelling.
/// </summary>
public static class Transactions
{
	public const string TLoginRefresh = "TLoginRefresh";
	public const string TGetSocial = "TGetSocial";
	public const string TRefreshVisitors = "TRefreshVisitors";
	public const string TStartBattle = "TStartBattle";
	public const string TReviveInBattle = "TReviveInBattle";
	public const string TSellUnits = "TSellUnits";
	public const string TRollBoosterPack = "TRollBoosterPack";
	public const string TVerifyPurchaseReceipt = "TVerifyPurchaseReceipt";
	public const string TSetDisplayName = "TSetDisplayName";
	public const string TSetHelper = "TSetHelper";
	public const string TSendInvite = "TSendInvite";
	public const string TRemoveFriend = "TRemoveFriend";
	public const string TPokeFriend = "TPokeFriend";
	public const string TManageMessages = "TManageMessages";
}
