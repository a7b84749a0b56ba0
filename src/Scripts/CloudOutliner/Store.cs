/*
 * Holds store data for booster packs parsed from JSON: a coin and gem price, a loot table id, pack
 * counts with matching bonus values, and a time-limited special info block.
 * BoosterPack.ImportFromJsonData drives the load. It creates a new StatsCost or
 * BoosterPackSpecialInfo only when the matching object is present and otherwise keeps the
 * instances built by the constructor. Its result is false, with a logged warning, when the loot
 * table or pack counts cannot be read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StatsCost
{
    public StatsCost()
    {
        m_coins = 0;
        m_gems = 0;
    }

    public long Coins
    {
        get { return m_coins; }
        set { m_coins = value; }
    }

    public long Gems
    {
        get { return m_gems; }
        set { m_gems = value; }
    }

    /// <summary>
    /// Always returns true. Each missing amount falls back to the 0 passed as the default, so an
    /// empty cost object yields zero coins and zero gems.
    /// </summary>
    public bool LoadFromJson(Dictionary<string, System.Object> statJsonData)
    {
        m_coins = JSONUtil.GetLongFromJSON(statJsonData, "coins", 0);
        m_gems = JSONUtil.GetLongFromJSON(statJsonData, "gems", 0);
        return true;
    }

    private long m_coins;
    private long m_gems;
}

/// <summary>
/// This is the special info for a boosterpack.
/// </summary>
public class BoosterPackSpecialInfo
{
    /// <summary>
    /// The default window runs from construction time to one day later, in UTC. unitMetaId and
    /// bgImage also keep the values set here unless the JSON overrides them.
    /// </summary>
    public BoosterPackSpecialInfo()
    {
        m_startTime = DateTime.UtcNow;
        m_endTime = DateTime.UtcNow.AddDays(1);
        m_unitMetaId = "100";
        m_bgImage = System.String.Empty;
    }

    public string UnitMetaId
    {
        get { return m_unitMetaId; }
    }

    public string BgImage
    {
        get { return m_bgImage; }
    }

    public DateTime StartTime
    {
        get { return m_startTime; }
    }

    public DateTime EndTime
    {
        get { return m_endTime; }
    }

    /// <summary>
    /// Passes each current value as the fallback, so keys absent from the JSON keep the constructor
    /// defaults instead of being reset. Always returns true.
    /// </summary>
    public bool LoadFromJson(Dictionary<string, System.Object> statJsonData)
    {
        m_unitMetaId = JSONUtil.GetStringFromJSON(statJsonData, "unitMetaId", m_unitMetaId);
        m_bgImage = JSONUtil.GetStringFromJSON(statJsonData, "bgImage", m_bgImage);
        m_startTime = JSONUtil.GetDateTimeFromJSON(statJsonData, "startTime", m_startTime);
        m_endTime = JSONUtil.GetDateTimeFromJSON(statJsonData, "endTime", m_endTime);
        return true;
    }

    private string m_unitMetaId;
    private string m_bgImage;
    private DateTime m_startTime;
    private DateTime m_endTime;
}


public class BoosterPack
{
    public const string STANDARD_PACK = "standardPack";
    public const string PREMIUM_PACK = "premiumPack";

    public BoosterPack()
    {
        m_boosterPackId = System.String.Empty;
        m_lootTableId = System.String.Empty;
        m_cost = new StatsCost();
        m_packCounts = new List<int>();
        m_packBonuses = new List<int>();
        m_specialInfo = new BoosterPackSpecialInfo();
    }

    public string BoosterPackId
    {
        get { return m_boosterPackId; }
        set { m_boosterPackId = value; }
    }

    public string LootTableId
    {
        get { return m_lootTableId; }
    }

    /// <summary>
    /// Cost of the booster pack
    /// </summary>
    public StatsCost Cost
    {
        get { return m_cost; }
    }

    /// <summary>
    /// Number of cards extracted from the booster pack.
    /// </summary>
    public List<int> PackCounts
    {
        get { return m_packCounts; }
    }

    /// <summary>
    /// The extra "bonus" chance of extracting higher rarity cards for each of the pack counts
    /// </summary>
    public List<int> PackBonuses
    {
        get { return m_packBonuses; }
    }

    /// <summary>
    /// Special info for this booster pack.
    /// </summary>
    public BoosterPackSpecialInfo SpecialInfo
    {
        get { return m_specialInfo; }
    }

    /// <summary>
    /// BoosterPackId is not read from jsonData, so it must be set before calling, or the warning
    /// below names an empty id. Only lootTable and packCounts can make the result false, because
    /// the cost and special info loaders always return true.
    /// </summary>
    public bool ImportFromJsonData(Dictionary<string, System.Object> jsonData)
    {
        bool result = true;

        result &= JSONUtil.TryGetStringFromJSON(jsonData, "lootTable", out m_lootTableId);

        Dictionary<string, System.Object> costJsonData;
        if (JSONUtil.TryGetObjectFromJSON(jsonData, "cost", out costJsonData))
        {
            m_cost = new StatsCost();
            result &= m_cost.LoadFromJson(costJsonData);
        }

        result &= JSONUtil.TryGetIntListFromJSON(jsonData, "packCounts", out m_packCounts);

        // When packBonuses cannot be read, a zero bonus is supplied for each pack count so the two
        // lists stay index-aligned; for example, packCounts [1, 5, 10] yields [0, 0, 0]. The null
        // check guards against packCounts being null after its own read failed.
        if (!JSONUtil.TryGetIntListFromJSON(jsonData, "packBonuses", out m_packBonuses))
        {
            m_packBonuses = new List<int>();
            if (m_packCounts != null)
            {
                for (int index = 0; index < m_packCounts.Count; index++)
                {
                    m_packBonuses.Add(0);
                }
            }
        }

        Dictionary<string, System.Object> specialInfoJsonData;
        if (JSONUtil.TryGetObjectFromJSON(jsonData, "specialInfo", out specialInfoJsonData))
        {
            m_specialInfo = new BoosterPackSpecialInfo();
            result &= m_specialInfo.LoadFromJson(specialInfoJsonData);
        }

        if (!result)
        {
            Debug.LogWarning("BoosterPack has invalid or missing info: " + m_boosterPackId);
        }

        return result;
    }

    private string m_boosterPackId;
    private string m_lootTableId;
    private StatsCost m_cost;
    private List<int> m_packCounts;
    private List<int> m_packBonuses;
    private BoosterPackSpecialInfo m_specialInfo;
}
