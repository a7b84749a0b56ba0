using System.Collections.Generic;

/// <summary>
/// Class RewardsData to be exchanged with the DB
/// </summary>
/// 
public class RewardsDataDB
{
    /// <summary>
    /// Some JSON keys differ from the property names, such as "extraBankSpace" for
    /// BonusInventorySpace, so match on the constant, not the property.
    /// </summary>
    public const string DBKeyPlayerXP = "xp";
    public const string DBKeyCoins = "coins";
    public const string DBKeyGems = "gems";
    public const string DBKeyBonusInventorySpace = "extraBankSpace";
    public const string DBKeyBonusFriendSpace = "extraFriendSpace";
    public const string DBKeyUnits = "units";
    
    //This is player xp
    private long m_playerXP;
    /// <summary>
    /// Currencies and XP are long; the bonus spaces are uint, so they cannot hold negative values.
    /// </summary>
    private long m_coins;
    private long m_gems;
    private uint m_bonusInventorySpace;
    private uint m_bonusFriendSpace;
    private List<BasicUnitDataDB> m_units;

    /// <summary>
    /// Rewards data constructor.
    /// </summary>
    public RewardsDataDB()
    {
        m_playerXP = 0;
        m_coins = 0;
        m_gems = 0;
        m_bonusInventorySpace = 0;
        m_bonusFriendSpace = 0;
        // Starts empty, not null, so ExportToJSON always writes a units list for a fresh object.
        m_units = new List<BasicUnitDataDB>();
    }

    /// <summary>
    /// The total amount of player experience points that a player has gained
    /// </summary>
    public long PlayerXP
    {
        get { return m_playerXP; }
        set { m_playerXP = value; }
    }

    /// <summary>
    /// Gets or sets the coin amount.
    /// </summary>
    public long Coins
    {
        get { return m_coins; }
        set { m_coins = value; }
    }

    /// <summary>
    /// Gets or sets the gem amount.
    /// </summary>
    public long Gems
    {
        get { return m_gems; }
        set { m_gems = value; }
    }

    /// <summary>
    /// Gets or sets the amount of storage bonus.
    /// </summary>
    public uint BonusInventorySpace
    {
        get { return m_bonusInventorySpace; }
        set { m_bonusInventorySpace = value; }
    }

    /// <summary>
    /// Gets or sets the amount of friend bonus.
    /// </summary>
    public uint BonusFriendSpace
    {
        get { return m_bonusFriendSpace; }
        set { m_bonusFriendSpace = value; }
    }

    /// <summary>
    /// Gets or sets the units.
    /// </summary>
    public List<BasicUnitDataDB> Units
    {
        get { return m_units; }
        set { m_units = value; }
    }

    /// <summary>
    /// Import a rewards data from Json.
    /// </summary>
    /// <param name="jsonData">Json object containing rewards data.</param>
    public void ImportFromJSON(Dictionary<string, object> jsonData)
    {
        if (jsonData != null)
        {
            // Shared out targets for the parses below; each field changes only when its key is
            // present and parses, otherwise the earlier value stays.
            long longValue;
            uint uintValue;

            // parse player xp
            if (JSONUtil.TryGetLongFromJSON(jsonData, RewardsDataDB.DBKeyPlayerXP, out longValue))
            {
                this.PlayerXP = longValue;
            }

            // parse coins
            if (JSONUtil.TryGetLongFromJSON(jsonData, RewardsDataDB.DBKeyCoins, out longValue))
            {
                this.Coins = longValue;
            }

            // parse gems
            if (JSONUtil.TryGetLongFromJSON(jsonData, RewardsDataDB.DBKeyGems, out longValue))
            {
                this.Gems = longValue;
            }

            // parse bonusInventorySpace
            if (JSONUtil.TryGetUintFromJSON(jsonData, RewardsDataDB.DBKeyBonusInventorySpace, out uintValue))
            {
                this.BonusInventorySpace = uintValue;
            }

            // parse bonusFriendSpace
            if (JSONUtil.TryGetUintFromJSON(jsonData, RewardsDataDB.DBKeyBonusFriendSpace, out uintValue))
            {
                this.BonusFriendSpace = uintValue;
            }

            // parse units
            List<object> units;
            // A present units key replaces the whole list; an absent one keeps the current list.
            if (JSONUtil.TryGetListFromJSON(jsonData, RewardsDataDB.DBKeyUnits, out units))
            {
                List<BasicUnitDataDB> userUnits = new List<BasicUnitDataDB>();
                foreach (object unit in units)
                {
                    Dictionary<string, object> unitJSONMap = unit as Dictionary<string, object>;
                    // Elements that are not JSON objects are skipped, so the imported list can be
                    // shorter than the source.
                    if (unitJSONMap != null)
                    {
                        BasicUnitDataDB userUnit = new BasicUnitDataDB();
                        userUnit.ImportFromJSON(unitJSONMap);
                        userUnits.Add(userUnit);
                    }
                }
                this.Units = userUnits;
            }
        }
    }

    /// <summary>
    /// Converts rewards data into Json.
    /// </summary>
    /// <returns>Rewards data as a Json object.</returns>
    public Dictionary<string, object> ExportToJSON()
    {
        // The five scalars are always written; units are omitted only when the list is null.
        Dictionary<string, object> dict = new Dictionary<string, object>();

        dict.Add(RewardsDataDB.DBKeyPlayerXP, this.PlayerXP);
        dict.Add(RewardsDataDB.DBKeyCoins, this.Coins);
        dict.Add(RewardsDataDB.DBKeyGems, this.Gems);
        dict.Add(RewardsDataDB.DBKeyBonusInventorySpace, this.BonusInventorySpace);
        dict.Add(RewardsDataDB.DBKeyBonusFriendSpace, this.BonusFriendSpace);

        List<BasicUnitDataDB> units = this.Units;
        if (units != null)
        {
            List<object> jsonUnits = new List<object>();
            foreach (BasicUnitDataDB unit in units)
            {
                // Order is preserved, each unit becoming its own JSON object as the import loop
                // expects.
                jsonUnits.Add(unit.ExportToJSON());
            }
            dict.Add(RewardsDataDB.DBKeyUnits, jsonUnits);
        }

        return dict;
    }



}
