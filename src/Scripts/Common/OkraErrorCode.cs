/*
 * Holds the numeric error codes the server returns and turns a code back into its constant name by
 * reflection.
 */
using System.Reflection;

public class OkraErrorCode
{
    /// <summary>
    /// Each value must stay unique, since ErrorCodeToString returns the first field it finds with a
    /// matching value.
    /// </summary>
    public const int UnknownCommand    = 101;
    public const int ServerBusy         = 102;
    public const int ServerInternalError = 103;
    public const int ServerDatabaseError = 104;
    public const int ServerNotImplemented = 105;
    public const int InvalidParameters   = 1001;
	public const int UnspecifiedError    = 1002;
	public const int UnitNotOwned        = 1101;
	public const int InvalidPartyIndex   = 1102;
	public const int PartyEmpty          = 1103;
	public const int PartyOverCost       = 1104;
	public const int HelperIsOwnUnit     = 1105;
	public const int HelperInactive      = 1106;
	public const int HelperOnCooldown    = 1107;
	public const int PrereqsNotMet       = 1108;
	public const int InsufficientEnergy  = 1109;
	public const int IllegalDisplayName  = 1110;
    public const int PlayerNotFound      = 1111;
    public const int PlayerAlreadyFriend = 1112;
    public const int FriendsListFull     = 1113;
    public const int UnitInUse           = 1114;
    public const int OutOfCombat         = 1115;
    public const int InvalidCombatInstance = 1116;
    public const int InvalidMaterials      = 1117;
    public const int InviteNotFound        = 1118;
    public const int OtherPlayerFriendsListFull = 1119;
    public const int EvolutionNotFound     = 1120;
	public const int InventoryFull         = 1121;
	public const int BonusInventorySpaceCapped = 1122;
	public const int BonusFriendSpaceCapped    = 1123;
	public const int EnergyAlreadyFull         = 1124;
    public const int InvalidReceipt            = 1125;
    public const int ReceiptAlreadyRedeemed    = 1126;
	public const int AlreadyChoseStarter = 1127;
    public const int NotOnTutorial = 1128;
	
	public static string ErrorCodeToString(int errorCode) {
		// Const fields show up as public static fields in reflection, so every constant here is
		// found; the scan runs again on each call.
		FieldInfo[] fields = typeof(OkraErrorCode).GetFields(BindingFlags.Static | BindingFlags.Public);
		foreach(FieldInfo field in fields) {
			// Only int fields are compared, so a constant of another type would be skipped.
			if(field.FieldType == typeof(int)) {
				int value = (int)field.GetValue(null);
				// For example, 1109 returns "InsufficientEnergy".
				if(errorCode == value) {
					return field.Name;
				}
			}
		}
		// A code with no matching constant, such as 0, comes back as "???".
		return "???";
	}
}
