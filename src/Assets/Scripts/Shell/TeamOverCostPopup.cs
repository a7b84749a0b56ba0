/*
 * Tells the player how far the summed unit cost of the given team exceeds the local player's
 * maximum team cost. The okay button closes the popup by forwarding the back key.
 */
using UnityEngine;
using UnityEngine.Events;

using TMPro;

public class TeamOverCostPopup : BaseShellScreen
{
    [SerializeField]
    TextMeshProUGUI m_overCostBody;

    public override void Initialize(StateParameters parameters)
    {
        base.Initialize(parameters);

        TeamOverCostPopupParameters p = parameters as TeamOverCostPopupParameters;
        if (p != null)
        {
            PlayerDataDB pd = GameMaster.Instance.LocalPlayerData;

            uint currentCost = 0;
            // Null slots in the team are skipped; each other unit adds the team cost from its meta
            // data.
            foreach (InventoryUnitDataDB currUnit in p.teamUnits)
            {
                if (currUnit == null)
                {
                    continue;
                }

                UnitMetaData unitMeta = DataLibrary.Instance.GetUnitMeta(currUnit.UnitMetaId);
                currentCost += unitMeta.TeamCost;
            }

            uint maxCost = pd.MaxTeamCost;

            Debug.Log("team cost: " + currentCost + " - " + maxCost);
            // The body is filled with the overage and the maximum: a cost of 45 against a maximum
            // of 40 shows 5 and 40.
            m_overCostBody.text = string.Format(Localization.Instance.Get("strTeamOverCostBody"), currentCost - maxCost, maxCost);
        }
    }

    public override void ActionKey(string key)
    {
        if (key == "OkayButton")
        {
            key = "ButtonBack";
        }

        base.ActionKey(key);
    }
}
