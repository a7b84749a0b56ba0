/*
 * Shows one rank-up reward per popup and chains further popups until every queued reward has been
 * shown. Initialize removes the first entry from the shared remaining-rewards list. It works out
 * which level that reward belongs to from the player's total XP and the number of entries still
 * queued. It then fills in each reward section and hides the ones the reward does not include.
 * When the popup closes and is deleted, OnTransitionOutFinished runs the same state again with the
 * same list, so each popup consumes one entry until the list is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class RankUpMessagingPopup : BaseShellScreen
{
    [SerializeField]
    private TextMeshProUGUI m_title;

    [SerializeField]
    private GameObject m_coinsParent;
    [SerializeField]
    private GameObject m_gemsParent;
    [SerializeField]
    private GameObject m_energyParent;
    [SerializeField]
    private GameObject m_friendParent;
    [SerializeField]
    private GameObject m_teamCostParent;
    [SerializeField]
    private GameObject m_inventoryParent;

    [SerializeField]
    private TextMeshProUGUI m_coinsEarned;
    [SerializeField]
    private TextMeshProUGUI m_gemsEarned;
    [SerializeField]
    private TextMeshProUGUI m_energyBase;
    [SerializeField]
    private TextMeshProUGUI m_energyResult;
    [SerializeField]
    private TextMeshProUGUI m_friendBase;
    [SerializeField]
    private TextMeshProUGUI m_friendResult;
    [SerializeField]
    private TextMeshProUGUI m_teamCostBase;
    [SerializeField]
    private TextMeshProUGUI m_teamCostResult;
    [SerializeField]
    private TextMeshProUGUI m_inventoryBase;
    [SerializeField]
    private TextMeshProUGUI m_inventoryResult;

    /// <summary>
    /// Rewards not yet shown, one per level gained; the same list instance is handed from popup to
    /// popup and shrinks by one each time.
    /// </summary>
    private List<GameConstants.RankUpRewards> m_remaingingRewards = null;

    public RankUpMessagingPopup()
    {

    }
    
    public override void Initialize(StateParameters parameters)
    {
        base.Initialize(parameters);

        RankUpMessagingPopupParameters rankupParameters = parameters as RankUpMessagingPopupParameters;
        if (rankupParameters != null)
        {
            m_remaingingRewards = rankupParameters.remainingRewards;
        }

        if (m_remaingingRewards.Count > 0)
        {
            GameConstants.RankUpRewards currentRewards = m_remaingingRewards[0];
            m_remaingingRewards.RemoveAt(0);

            PlayerDataDB localPlayerData = GameMaster.Instance.LocalPlayerData;
            PlayerStatsDB playerStats = localPlayerData.Stats;
            long totalXp = playerStats.TotalXP;
            uint level = GameConstants.CalculatePlayerLevelFromTotalXp( totalXp );
            // Entries still queued belong to later levels, so this popup's level is the current
            // level minus their count. Example: three rewards queued at level 12; the first popup
            // leaves two and shows level 10, the next shows 11 and the last 12.
            uint previousLevel = (uint)(level - m_remaingingRewards.Count);

            m_title.text = String.Format(Localization.Instance.Get("strRankUpTitle"), previousLevel);

            // set descriptions
            if (currentRewards.BonusEnergy > 0)
            {
                m_energyParent.SetActive(true);

                // Each section shows the value at the level below as its base and the value at
                // this popup's level as its result; "{0:n0}" adds group separators and drops
                // decimals, so 1500 shows as 1,500 in an English culture.
                m_energyBase.text = String.Format("{0:n0}", GameConstants.GetEnergyAtPlayerLevel(previousLevel-1));
                m_energyResult.text = String.Format("{0:n0}",GameConstants.GetEnergyAtPlayerLevel(previousLevel));
            }
            else
            {
                m_energyParent.SetActive(false);
            }

            if (currentRewards.BonusFriendSpace > 0)
            {
                m_friendParent.SetActive(true);

                // Friend and inventory space add the player's current bonus to both numbers, so
                // only the per-level change differs between them.
                m_friendBase.text = String.Format("{0:n0}", GameConstants.GetFriendSpaceAtPlayerLevel(previousLevel - 1) + playerStats.BonusFriendSpace);
                m_friendResult.text = String.Format("{0:n0}", GameConstants.GetFriendSpaceAtPlayerLevel(previousLevel) + playerStats.BonusFriendSpace);
            }
            else
            {
                m_friendParent.SetActive(false);
            }

            if (currentRewards.BonusInventorySpace > 0)
            {
                m_inventoryParent.SetActive(true);

                m_inventoryBase.text = String.Format("{0:n0}", GameConstants.GetInventorySpaceAtPlayerLevel(previousLevel - 1) + playerStats.BonusInventorySpace);
                m_inventoryResult.text = String.Format("{0:n0}", GameConstants.GetInventorySpaceAtPlayerLevel(previousLevel) + playerStats.BonusInventorySpace);
            }
            else
            {
                m_inventoryParent.SetActive(false);
            }

            if (currentRewards.BonusTeamCost > 0)
            {
                m_teamCostParent.SetActive(true);

                m_teamCostBase.text = String.Format("{0:n0}", GameConstants.GetTeamCostAtPlayerLevel(previousLevel - 1));
                m_teamCostResult.text = String.Format("{0:n0}", GameConstants.GetTeamCostAtPlayerLevel(previousLevel));
            }
            else
            {
                m_teamCostParent.SetActive(false);
            }

            if (currentRewards.BonusCoins > 0)
            {
                m_coinsParent.SetActive(true);
                m_coinsEarned.text = String.Format(Localization.Instance.Get("strRankUpGoldReceived"), currentRewards.BonusCoins);
            }
            else
            {
                m_coinsParent.SetActive(false);
            }

            // The gems section may be left unassigned in the layout, in which case no gem reward
            // is shown.
            if (m_gemsParent != null) {
                if (currentRewards.BonusGems > 0)
                {
                    m_gemsParent.SetActive(true);
                    m_gemsEarned.text = String.Format(Localization.Instance.Get("strRankUpGemsReceived"), currentRewards.BonusGems);
                }
                else
                {
                    m_gemsParent.SetActive(false);
                }
            }
        }
    }
    
    public override void ActionKey(string key)
    {
        // A Modal key closes the popup the same way as the back button.
        if (key == "Modal")
        {
            key = "ButtonBack";
        }

        base.ActionKey(key);
    }

    public override void OnTransitionOutFinished(bool shouldDelete)
    {
        base.OnTransitionOutFinished(shouldDelete);
        
        // Only a popup that is being deleted chains the next one; the list passed on is the one
        // this popup already shortened.
        if (shouldDelete && m_remaingingRewards.Count > 0)
        {
            RankUpMessagingPopupParameters rankupMessaging = new RankUpMessagingPopupParameters();
            rankupMessaging.remainingRewards = m_remaingingRewards;
            
            StateBehavior.RunState("rankUpPopup", rankupMessaging);
        }
    }
}

public class RankUpMessagingPopupParameters : StateParameters
{
    public List<GameConstants.RankUpRewards> remainingRewards;
}
