/*
 * Carries the tapped list item and the screen's accept and reject callbacks into the popup.
 */
using System;

public class FriendRequestSinglePopupParameters : GenericConfirmPopupParameters {
		
	public FriendRequestListItem listItem;
	public Action<FriendRequestListItem> acceptDelegate;
	public Action<FriendRequestListItem> rejectDelegate;
}
