/// <summary>
/// Confirm-popup parameters that carry one friend request and a callback taking that request.
/// </summary>
public class PlayerFriendListFullParameters : GenericConfirmPopupParameters
{
	public FriendRequestListItem friendRequest;
	public System.Action<FriendRequestListItem> removeDelegate;
}
