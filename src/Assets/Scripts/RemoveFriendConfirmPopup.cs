/*
 * Confirmation popup for removing a friend, showing that friend's helper in its own list item.
 * Initialize copies helper data from the list item passed in HelperOptionsPopupParameters and
 * builds a stats card from the helper's unit. Pressing Remove calls the supplied delegate with the
 * original list item and then closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class RemoveFriendConfirmPopup : GenericConfirmPopup
{
    [SerializeField] 
    private FriendListItemController m_listItem;

    private Action<FriendListItemController> m_removeDelegate;
    private FriendListItemController m_parentListItem;
    private InventoryUnitDataDB m_inventoryUnitData;

    private UnitMetaData m_umd;
    private UnitStatsCard m_usc;

    public override void Initialize(StateParameters parameters)
    {
        base.Initialize(parameters);
    
        HelperOptionsPopupParameters fohdp = parameters as HelperOptionsPopupParameters;
        if (fohdp != null)
        {
            m_removeDelegate = fohdp.removeFriendDelegate;
            m_parentListItem = fohdp.friendListItem;

            if (m_parentListItem != null)
            {
                m_listItem.HelperData = m_parentListItem.HelperData;
            }

            m_inventoryUnitData = m_listItem.InventoryUnitData;
            if (m_inventoryUnitData != null)
            {
                m_umd = DataLibrary.Instance.GetUnitMeta(m_inventoryUnitData.UnitMetaId);
                m_usc = m_umd.CreateStatsCardByUnitLevel(m_inventoryUnitData.Level);
                m_usc.Shiny = m_inventoryUnitData.IsFoil;
                m_usc.Traits.AddRange(m_inventoryUnitData.Traits);
            }
        }
        // Runs even without matching parameters, in which case the card receives whatever the
        // field holds, null on first use.
        m_listItem.UnitCardController.InventoryUnitData = m_inventoryUnitData;
    }

    public override void ActionKey(string key)
    {
        if (key == "RemoveButton")
        {
            if (m_removeDelegate != null)
            {
                // Receives the item from the friend list, not this popup's copy.
                m_removeDelegate(m_parentListItem);
            }
            key = "ButtonBack";
        }

        base.ActionKey(key);
    }

    /// <summary>
    /// Also cleans up the popup's own list item.
    /// </summary>
    protected override void Cleanup()
    {
        base.Cleanup();

        if (m_listItem != null)
        { 
            m_listItem.Cleanup();
        }
    }
}
