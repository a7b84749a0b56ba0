/*
 * Shows a popup for one friend invite, with its own copy of the list item, a details view of the
 * sender's unit and text giving how many friend slots remain. Accept and Reject call the screen's
 * delegates with the screen's own list item and then run the base back action. Details opens a
 * card from the unit's stats and keeps the popup open.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class FriendRequestSinglePopup : GenericConfirmPopup {

    [SerializeField] private FriendRequestListItem m_listItem;
    [SerializeField] private TMPro.TextMeshProUGUI m_bodyText;
	
	// other stuff
	private Action<FriendRequestListItem> m_acceptDelegate;
	private Action<FriendRequestListItem> m_rejectDelegate;
    private FriendRequestListItem m_parentListItem;
    private InventoryUnitDataDB m_inventoryUnitData;
		
	// unit meta data
	private UnitMetaData m_umd;
	
	// stats card
	private UnitStatsCard m_usc;

	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);
		
		FriendRequestSinglePopupParameters frspp = parameters as FriendRequestSinglePopupParameters;

		if (frspp != null) {
			m_acceptDelegate = frspp.acceptDelegate;
			m_rejectDelegate = frspp.rejectDelegate;
            m_parentListItem = frspp.listItem;

            if (frspp.listItem != null) {
                m_listItem.HelperData = frspp.listItem.HelperData;
            }

            // Inventory data comes from this popup's item after the helper data is copied in.
            // Without it, no unit meta or stats card is built.
            m_inventoryUnitData = m_listItem.InventoryUnitData;

            Debug.Log("iud: " + m_listItem.HelperData);
            if (m_inventoryUnitData != null) {
                m_umd = DataLibrary.Instance.GetUnitMeta(m_inventoryUnitData.UnitMetaId);
        
                m_usc = m_umd.CreateStatsCardByUnitLevel(m_inventoryUnitData.Level);
                m_usc.Shiny = m_inventoryUnitData.IsFoil;
                m_usc.Traits.AddRange(m_inventoryUnitData.Traits);
            }

            PlayerDataDB playerData = GameMaster.Instance.LocalPlayerData;
            // Remaining slots are capacity minus current friends. With capacity 50, 49 friends
            // gives 1 and the singular string; 48 friends gives 2 and the plural.
            int maxFriend = (int)((long)playerData.MaxFriendSpace - playerData.FriendCount());
            string slots = Localization.Instance.Get(maxFriend == 1 ? "strAcceptRequestSlot" : "strAcceptRequestSlots");
            m_bodyText.text = string.Format(Localization.Instance.Get("strAcceptRequestBody"), maxFriend, slots);
		}

        m_listItem.UnitCardController.InventoryUnitData = m_inventoryUnitData;
	}
	
	public override void ActionKey (string key)
	{
		if (key == "AcceptButton") {
            if (m_acceptDelegate != null) {
                m_acceptDelegate(m_parentListItem);
            }
            // Changed to ButtonBack so the base handler closes the popup after the answer is
            // handed back.
            key = "ButtonBack";
		} else if (key == "RejectButton") {
            if (m_rejectDelegate != null) {
                m_rejectDelegate(m_parentListItem);
            }
            key = "ButtonBack";
		} else if (key == "DetailsButton") {
			DetailsCardParameters detailsParams = new DetailsCardParameters();
			detailsParams.ignoreFirstTouch = false;
			detailsParams.metaData = m_umd;
			detailsParams.statsCard = m_usc;
			StateBehavior.RunState("detailsCard", detailsParams);
			// Returns early so the base handler does not also act on this key while the card opens
			// on top.
			return;
		}

		base.ActionKey(key);
	}

    protected override void Cleanup() {
        base.Cleanup();
        // Only this popup's own display item is cleaned; the screen's item stays owned by the
        // screen.
        if (m_listItem != null) {
            m_listItem.Cleanup();
        }
    }
}
