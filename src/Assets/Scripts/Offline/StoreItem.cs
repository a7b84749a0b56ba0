/*
 * Store item with an id, a stat cost and a reward set, filled from a JSON-style dictionary. Import
 * replaces cost and rewards only when their keys are present, and it reports validity from the
 * cost alone.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoreItem
{
    public StoreItem()
    {
        m_itemId = string.Empty;
        m_cost = new StatsCost();
        m_rewards = new DungeonStatRewards();
    }

    public string ItemId { get { return m_itemId; } set { m_itemId = value; } }
    public StatsCost Cost { get { return m_cost; } }
    public DungeonStatRewards Rewards { get { return m_rewards; } }

    /// <summary>
    /// A missing "cost" key keeps the current cost and leaves the result true. The item id is not
    /// read here, so the warning names whatever id was set before the call.
    /// </summary>
    public bool ImportFromJsonData(Dictionary<string, object> jsonData)
    {
        bool valid = true;
        Dictionary<string, object> costData = null;
        Dictionary<string, object> rewardData = null;

        if (JSONUtil.TryGetObjectFromJSON(jsonData, "cost", out costData))
        {
            m_cost = new StatsCost();
            valid &= m_cost.LoadFromJson(costData);
        }
        if (JSONUtil.TryGetObjectFromJSON(jsonData, "rewards", out rewardData))
        {
            m_rewards = DungeonStatRewards.ImportFromJsonObject(rewardData);
        }

        if (!valid)
        {
            Debug.LogWarning("StoreItem has invalid or missing info: " + m_itemId);
        }
        
        return valid;
    }

    private string m_itemId;
    private StatsCost m_cost;
    private DungeonStatRewards m_rewards;
}
