/*
 * Holds the data for dungeon battles, unit spawning and rewards, and converts each type to and
 * from a Dictionary<string, object> tree for JSON. Each class pairs an instance ExportToJsonObject
 * with a static ImportFromJsonObject. The import side builds a fresh instance from the constructor
 * defaults, then overwrites fields with values read through JSONUtil. Nested objects hand off to
 * their own pair: a battle exports its spawn rules and optional loot override, and rewards export
 * their loot rolls and stat rewards. Keys are short strings such as "knap" and "umd", so export
 * and import must spell them identically for data to round-trip.
 */
using System.Collections.Generic;

/// <summary>
/// Represents a single battle within a dungeon
/// </summary>
public class DungeonBattle
{
  // Public Methods
  public DungeonBattle()
  {
    // Starts as an empty list, so SpawnRules is non-null even when import finds no "spawns" key.
    m_spawnRules = new List<UnitSpawnRule>();
    // Null means the battle has no override, and export then writes no "lootOverride" key.
    m_lootOverride = null;
    m_bossWave = false;
  }

  // Public Accessors
  public List<UnitSpawnRule> SpawnRules { get { return m_spawnRules; } }
  public DungeonLootRoll LootOverride { get { return m_lootOverride; } set { m_lootOverride = value; } }
  public bool IsBossWave { get { return m_bossWave; } set { m_bossWave = value; } }

  public Dictionary<string, object> ExportToJsonObject()
  {
    Dictionary<string, object> jsonObject = new Dictionary<string, object>();

    // Always written, so import reads the stored flag instead of falling back to false.
    jsonObject.Add("bossWave", m_bossWave);

    // When the key is absent, import leaves the override null, so a null override survives a round
    // trip.
    if (m_lootOverride != null)
    {
      jsonObject.Add("lootOverride", m_lootOverride.ExportToJsonObject());
    }

    // An empty list writes no "spawns" key, and import then keeps the constructor's empty list, so
    // empty also survives a round trip.
    if (m_spawnRules != null && m_spawnRules.Count > 0)
    {
      List<object> spawnRuleList = new List<object>();
      for (int i = 0; i < m_spawnRules.Count; ++i)
      {
        spawnRuleList.Add(m_spawnRules[i].ExportToJsonObject());
      }
      jsonObject.Add("spawns", spawnRuleList);
    }

    return jsonObject;
  }

  /// <summary>
  /// Builds a battle from parsed data; each key that is missing leaves the constructor default in
  /// place.
  /// </summary>
  public static DungeonBattle ImportFromJsonObject(Dictionary<string, object> jsonData)
  {
    DungeonBattle battle = new DungeonBattle();

    battle.m_bossWave = JSONUtil.GetBoolFromJSON(jsonData, "bossWave", false);

    Dictionary<string, object> lootOverrideData = JSONUtil.GetObjectFromJSON(jsonData, "lootOverride", null);
    if (lootOverrideData != null)
    {
      battle.m_lootOverride = DungeonLootRoll.ImportFromJsonObject(lootOverrideData);
    }

    List<object> spawnRuleList = JSONUtil.GetListFromJSON(jsonData, "spawns", null);
    if (spawnRuleList != null)
    {
      battle.m_spawnRules = new List<UnitSpawnRule>();

      for (int i = 0; i < spawnRuleList.Count; ++i)
      {
        // Array entries that are not dictionaries are skipped without error, so the list can come
        // out shorter than the JSON array; for example, [ {...}, 5 ] yields one rule.
        Dictionary<string, object> spawnRuleData = spawnRuleList[i] as Dictionary<string, object>;

        if (spawnRuleData != null)
        {
          battle.m_spawnRules.Add(UnitSpawnRule.ImportFromJsonObject(spawnRuleData));
        }
      }
    }

    return battle;
  }

  // Private Members
  private List<UnitSpawnRule> m_spawnRules;
  private DungeonLootRoll m_lootOverride;
  private bool m_bossWave;
}

/// <summary>
/// Represents a knapsack of units that can be spawned.
/// </summary>
public class UnitSpawnKnapsack
{
  // Public Methods
  public UnitSpawnKnapsack()
  {
    // The id is empty until set or imported; the "knap" key holding it is the same key
    // UnitSpawnRule uses for its KnapsackId.
    m_knapsackId = string.Empty;
    m_items = new List<UnitSpawnKnapsackItem>();
  }

  // Public Accessors
  public string KnapsackId { get { return m_knapsackId; } set { m_knapsackId = value; } }
  public List<UnitSpawnKnapsackItem> Items { get { return m_items; } }

  public Dictionary<string, object> ExportToJsonObject()
  {
    var jsonObject = new Dictionary<string, object>();

    jsonObject.Add("knap", m_knapsackId);

    // Same pattern as battles: an empty or null item list writes no "items" key, and import then
    // keeps the constructor's empty list.
    if (m_items != null && m_items.Count > 0)
    {
      List<object> itemList = new List<object>();

      for (int i = 0; i < m_items.Count; ++i)
      {
        itemList.Add(m_items[i].ExportToJsonObject());
      }

      jsonObject.Add("items", itemList);
    }

    return jsonObject;
  }

  public static UnitSpawnKnapsack ImportFromJsonObject(Dictionary<string, object> jsonData)
  {
    UnitSpawnKnapsack knapsack = new UnitSpawnKnapsack();

    knapsack.m_knapsackId = JSONUtil.GetStringFromJSON(jsonData, "knap", string.Empty);

    List<object> itemList = JSONUtil.GetListFromJSON(jsonData, "items", null);
    if (itemList != null)
    {
      knapsack.m_items = new List<UnitSpawnKnapsackItem>();

      for (int i = 0; i < itemList.Count; ++i)
      {
        // Non-dictionary entries are dropped, as in DungeonBattle import.
        Dictionary<string, object> itemData = itemList[i] as Dictionary<string, object>;

        if (itemData != null)
        {
          knapsack.m_items.Add(UnitSpawnKnapsackItem.ImportFromJsonObject(itemData));
        }
      }
    }

    return knapsack;
  }

  // Private Members

  private string m_knapsackId;
  private List<UnitSpawnKnapsackItem> m_items;
}

/// <summary>
/// Represents a unit and its cost inside of a knapsack used
/// to spawn random units.
/// </summary>
public class UnitSpawnKnapsackItem
{
  // Public Methods
  public UnitSpawnKnapsackItem()
  {
    m_unitMetaId = string.Empty;
    // A fresh item costs 1, but import falls back to 0 when "cost" is missing, so the two defaults
    // differ.
    m_knapsackCost = 1;
    m_strengthTier = UnitStrengthTier.Normal;
  }

  // Public Accessors
  public string UnitMetaId { get { return m_unitMetaId; } set { m_unitMetaId = value; } }
  public int KnapsackCost { get { return m_knapsackCost; } set { m_knapsackCost = value; } }
  public UnitStrengthTier StrengthTier { get { return m_strengthTier; } set { m_strengthTier = value; } }

  public Dictionary<string, object> ExportToJsonObject()
  {
    var jsonObject = new Dictionary<string, object>();

    jsonObject.Add("umd", m_unitMetaId);
    jsonObject.Add("cost", m_knapsackCost);
    // The enum is stored as its underlying int and cast back on import.
    jsonObject.Add("tier", (int)m_strengthTier);

    return jsonObject;
  }

  public static UnitSpawnKnapsackItem ImportFromJsonObject(Dictionary<string, object> jsonData)
  {
    // The object initializer runs after the constructor and overwrites all three defaults; the
    // private fields are reachable because this code is inside the class. The tier int is cast
    // without a range check, so a number with no named UnitStrengthTier member still yields an
    // enum value.
    return new UnitSpawnKnapsackItem
    {
      m_unitMetaId = JSONUtil.GetStringFromJSON(jsonData, "umd", string.Empty),
      m_knapsackCost = JSONUtil.GetIntFromJSON(jsonData, "cost", 0),
      m_strengthTier = (UnitStrengthTier)JSONUtil.GetIntFromJSON(jsonData, "tier", 0),
    };
  }

  // Private Members

  private string m_unitMetaId;
  private int m_knapsackCost;
  private UnitStrengthTier m_strengthTier;
}

/// <summary>
/// Describes a rule for spawning a particular knapsack of enemies.
/// </summary>
public class UnitSpawnRule
{
  // Public Methods
  public UnitSpawnRule()
  {
    m_knapsackId = string.Empty;
    // Budget 0 is also the import fallback, so a fresh rule and one imported without "budget"
    // agree.
    m_knapsackBudget = 0;
    m_preferredSpawnRows = new List<int>();
    m_preferredSpawnCols = new List<int>();
  }

  // Public Accessors
  public string KnapsackId { get { return m_knapsackId; } set { m_knapsackId = value; } }
  public int KnapsackBudget { get { return m_knapsackBudget; } set { m_knapsackBudget = value; } }
  public List<int> PreferredSpawnRows { get { return m_preferredSpawnRows; } set { m_preferredSpawnRows = value; } }
  public List<int> PreferredSpawnCols { get { return m_preferredSpawnCols; } set { m_preferredSpawnCols = value; } }

  public Dictionary<string, object> ExportToJsonObject()
  {
    var jsonObject = new Dictionary<string, object>();

    jsonObject.Add("knap", m_knapsackId);
    jsonObject.Add("budget", m_knapsackBudget);
    // Rows and cols are always written, even when empty, after conversion to object lists by
    // JSONUtil.ToObjectList.
    jsonObject.Add("rows", JSONUtil.ToObjectList(m_preferredSpawnRows));
    jsonObject.Add("cols", JSONUtil.ToObjectList(m_preferredSpawnCols));

    return jsonObject;
  }

  public static UnitSpawnRule ImportFromJsonObject(Dictionary<string, object> jsonData)
  {
    // Missing "rows" or "cols" give new empty lists, so both lists are non-null after import
    // unless a setter later assigns null.
    return new UnitSpawnRule
    {
      m_knapsackId = JSONUtil.GetStringFromJSON(jsonData, "knap", string.Empty),
      m_knapsackBudget = JSONUtil.GetIntFromJSON(jsonData, "budget", 0),
      m_preferredSpawnRows = JSONUtil.GetIntListFromJSON(jsonData, "rows", new List<int>()),
      m_preferredSpawnCols = JSONUtil.GetIntListFromJSON(jsonData, "cols", new List<int>()),
    };
  }

  // Private Members

  private string m_knapsackId = string.Empty;
  private int m_knapsackBudget;
  private List<int> m_preferredSpawnRows;
  private List<int> m_preferredSpawnCols;
}

/// <summary>
/// Describes rewards for completing a dungeon.
/// </summary>
public class DungeonRewards
{
  // Public Methods
  public DungeonRewards()
  {
    // Null means no default battle loot, and export then writes no "defaultRoll" key.
    m_defaultBattleLoot = null;
    m_lootRolls = new List<DungeonLootRoll>();
    // Created up front, so StatRewards is non-null unless a setter assigns null.
    m_statRewards = new DungeonStatRewards();
  }

  // Public Accessors
  public DungeonLootRoll DefaultBattleLoot { get { return m_defaultBattleLoot; } set { m_defaultBattleLoot = value; } }
  public List<DungeonLootRoll> LootRolls { get { return m_lootRolls; } }
  public DungeonStatRewards StatRewards { get { return m_statRewards; } set { m_statRewards = value; } }

  public Dictionary<string, object> ExportToJsonObject()
  {
    Dictionary<string, object> jsonObject = new Dictionary<string, object>();

    if (m_defaultBattleLoot != null)
    {
      jsonObject.Add("defaultRoll", m_defaultBattleLoot.ExportToJsonObject());
    }

    if (m_lootRolls != null && m_lootRolls.Count > 0)
    {
      List<object> lootRollsList = new List<object>();

      for (int i = 0; i < m_lootRolls.Count; ++i)
      {
        lootRollsList.Add(m_lootRolls[i].ExportToJsonObject());
      }

      jsonObject.Add("rolls", lootRollsList);
    }

    // Because the constructor always creates stat rewards, "stats" is written for any object whose
    // StatRewards was not set to null, even as an empty dictionary when every counter is zero.
    if (m_statRewards != null)
    {
      jsonObject.Add("stats", m_statRewards.ExportToJsonObject());
    }

    return jsonObject;
  }

  public static DungeonRewards ImportFromJsonObject(Dictionary<string, object> jsonData)
  {
    DungeonRewards dungeonRewards = new DungeonRewards();

    // All three keys are read first; each falls back to null and then leaves the constructor value
    // in place.
    Dictionary<string, object> defaultRoll = JSONUtil.GetObjectFromJSON(jsonData, "defaultRoll", null);
    List<object> rolls = JSONUtil.GetListFromJSON(jsonData, "rolls", null);
    Dictionary<string, object> stats = JSONUtil.GetObjectFromJSON(jsonData, "stats", null);

    if (defaultRoll != null)
    {
      dungeonRewards.m_defaultBattleLoot = DungeonLootRoll.ImportFromJsonObject(defaultRoll);
    }

    if (rolls != null)
    {
      // Entries that are not dictionaries are skipped, as in the other list imports.
      dungeonRewards.m_lootRolls = new List<DungeonLootRoll>();

      for (int i = 0; i < rolls.Count; ++i)
      {
        Dictionary<string, object> rollData = rolls[i] as Dictionary<string, object>;

        if (rollData != null)
        {
          dungeonRewards.m_lootRolls.Add(DungeonLootRoll.ImportFromJsonObject(rollData));
        }
      }
    }

    // A missing "stats" key keeps the zeroed DungeonStatRewards from the constructor, so
    // StatRewards is not null after import.
    if (stats != null)
    {
      dungeonRewards.m_statRewards = DungeonStatRewards.ImportFromJsonObject(stats);
    }

    return dungeonRewards;
  }

  // Private Members

  private DungeonLootRoll m_defaultBattleLoot;
  private List<DungeonLootRoll> m_lootRolls;
  private DungeonStatRewards m_statRewards;
}

/// <summary>
/// Pairs a loot table id with a float chance and a flag; the constructor sets chance to 1.0 and the
/// flag to false.
/// </summary>
public class DungeonLootRoll
{
  // Public Methods
  public DungeonLootRoll()
  {
    m_tableId = string.Empty;
    m_chance = 1.0f;
    m_defaultBattleLoot = false;
  }

  // Public Accessors
  public string TableId { get { return m_tableId; } set { m_tableId = value; } }
  public float Chance { get { return m_chance; } set { m_chance = value; } }
  /// <summary>
  /// This flag is neither exported nor imported, so it exists only in memory and reads false after
  /// a round trip.
  /// </summary>
  public bool DefaultBattleLoot { get { return m_defaultBattleLoot; } set { m_defaultBattleLoot = value; } }

  public Dictionary<string, object> ExportToJsonObject()
  {
    Dictionary<string, object> jsonObject = new Dictionary<string, object>();

    jsonObject.Add("tableId", m_tableId);
    // Only "tableId" and "chance" are written.
    jsonObject.Add("chance", m_chance);

    return jsonObject;
  }

  public static DungeonLootRoll ImportFromJsonObject(Dictionary<string, object> jsonData)
  {
    // A missing "chance" gives 0f, not the constructor's 1.0f; for example, {"tableId":"x"}
    // imports with Chance 0.
    return new DungeonLootRoll
    {
      m_tableId = JSONUtil.GetStringFromJSON(jsonData, "tableId", string.Empty),
      m_chance = JSONUtil.GetFloatFromJSON(jsonData, "chance", 0f),
    };
  }

  // Private Members

  private bool m_defaultBattleLoot;
  /// <summary>
  /// The field initializers match the values the constructor assigns again.
  /// </summary>
  private string m_tableId = string.Empty;
  private float m_chance = 1.0f;
}

/// <summary>
/// A flat set of reward counters: XP, coins and gems are long, while energy and the two space
/// bonuses are uint.
/// </summary>
public class DungeonStatRewards
{
  // Public Methods
  public DungeonStatRewards()
  {
    m_xp = 0;
    m_coins = 0;
    m_gems = 0;
    m_energy = 0;
    m_bonusInventorySpace = 0;
    m_bonusFriendSpace = 0;
  }

  // Public Accessors
  public long XP { get { return m_xp; } set { m_xp = value; } }
  public long Coins { get { return m_coins; } set { m_coins = value; } }
  public long Gems { get { return m_gems; } set { m_gems = value; } }
  public uint Energy { get { return m_energy; } set { m_energy = value; } }
  public uint BonusInventorySpace { get { return m_bonusInventorySpace; } set { m_bonusInventorySpace = value; } }
  public uint BonusFriendSpace { get { return m_bonusFriendSpace; } set { m_bonusFriendSpace = value; } }

  public Dictionary<string, object> ExportToJsonObject()
  {
    Dictionary<string, object> jsonObject = new Dictionary<string, object>();

    // Zero counters are omitted. Import defaults each counter to 0, so zeros survive a round trip.
    // For example, XP 50 with every other counter at zero exports as {"xp":50}, and all zeros
    // export as an empty dictionary.
    if (m_xp != 0) jsonObject.Add("xp", m_xp);
    if (m_coins != 0) jsonObject.Add("coins", m_coins);
    if (m_gems != 0) jsonObject.Add("gems", m_gems);
    // The uint counters are added as boxed uint values.
    if (m_energy != 0) jsonObject.Add("energy", m_energy);
    // The JSON keys do not match the property names: "extraBankSpace" maps to BonusInventorySpace
    // and "extraFriendSpace" to BonusFriendSpace.
    if (m_bonusInventorySpace != 0) jsonObject.Add("extraBankSpace", m_bonusInventorySpace);
    if (m_bonusFriendSpace != 0) jsonObject.Add("extraFriendSpace", m_bonusFriendSpace);

    return jsonObject;
  }

  public static DungeonStatRewards ImportFromJsonObject(Dictionary<string, object> jsonData)
  {
    // Longs are read with GetLongFromJSON and uints with GetUintFromJSON, each falling back to 0
    // when its key is missing.
    return new DungeonStatRewards
    {
      m_xp = JSONUtil.GetLongFromJSON(jsonData, "xp", 0),
      m_coins = JSONUtil.GetLongFromJSON(jsonData, "coins", 0),
      m_gems = JSONUtil.GetLongFromJSON(jsonData, "gems", 0),
      m_energy = JSONUtil.GetUintFromJSON(jsonData, "energy", 0),
      m_bonusInventorySpace = JSONUtil.GetUintFromJSON(jsonData, "extraBankSpace", 0),
      m_bonusFriendSpace = JSONUtil.GetUintFromJSON(jsonData, "extraFriendSpace", 0),
    };
  }

  // Private Members

  private long m_xp;
  private long m_coins;
  private long m_gems;
  private uint m_energy;
  private uint m_bonusInventorySpace;
  private uint m_bonusFriendSpace;
}
