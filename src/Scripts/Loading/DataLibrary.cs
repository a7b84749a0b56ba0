/*
 * A lazily created singleton that turns raw table texts into id-keyed dictionaries and lists, then
 * answers lookups against them. Units and abilities go through their table parsers; every other
 * table is parsed with MiniJSON, and text of the wrong JSON shape is logged. Keyed tables let a
 * later entry with the same id overwrite an earlier one, while evolutions, IAP items and dungeons
 * append. List getters hand back copies, and single lookups return null for a null or unknown id.
 * Market data is available only after InitializeStoreAssets builds store assets from the IAP
 * items.
 */
using System.Collections.Generic;
using MiniJSON;
using Soomla.Store;
using UnityEngine;

/// <summary>
/// Holds every table of game data loaded by GameMaster.LoadGameData
/// </summary>
public class DataLibrary
{
    public static bool STRESS_TEST_ENABLED = false;
    public static bool ALL_CHAPTERS_ENABLED = false;

    /// <summary>
    /// Created on first access to Instance and never replaced afterwards.
    /// </summary>
    private static DataLibrary s_instance;

    private Dictionary<string, UnitMetaData> m_unitMetas;
    private Dictionary<string, AbilityMetaData> m_abilityMetas;
    /// <summary>
    /// Keyed by base unit meta id; one base can have several evolution entries, kept in the order
    /// they were loaded.
    /// </summary>
    private Dictionary<string, List<EvolutionEntry>> m_evolutions;
    private Dictionary<string, BoosterPack> m_boosterPacks;
    private Dictionary<string, StoreItem> m_storeItems;
    /// <summary>
    /// Unlike the id-keyed tables, LoadIAPItems appends here, so each call adds its items to those
    /// already held.
    /// </summary>
    private List<InAppPurchaseItem> m_iapItems;
    private List<DungeonStory> m_dungeonStories;
    private EventsSchedule m_eventsSchedule;
    /// <summary>
    /// Null until InitializeStoreAssets runs; IsBillingSupported and GetMarketItem treat null as no
    /// store.
    /// </summary>
    private OkraStoreAssets m_storeAssets;

    public DataLibrary()
    {
        m_unitMetas = new Dictionary<string, UnitMetaData>();
        m_abilityMetas = new Dictionary<string, AbilityMetaData>();
        m_evolutions = new Dictionary<string, List<EvolutionEntry>>();
        m_boosterPacks = new Dictionary<string, BoosterPack>();
        m_storeItems = new Dictionary<string, StoreItem>();
        m_iapItems = new List<InAppPurchaseItem>();
        m_dungeonStories = new List<DungeonStory>();
        m_eventsSchedule = new EventsSchedule();
        m_storeAssets = null;
    }

    public static DataLibrary Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new DataLibrary();
            }
            return s_instance;
        }
    }

    public EventsSchedule EventsSchedule
    {
        get { return m_eventsSchedule; }
    }

    public bool IsBillingSupported
    {
        // False before InitializeStoreAssets has run.
        get { return m_storeAssets != null && m_storeAssets.IsBillingEnabled; }
    }

    //------------------------------------
    //  Loading
    //------------------------------------
    public void LoadUnits(string rawText)
    {
        foreach (UnitMetaData unitMeta in UnitTableParser.ParseUnits(rawText))
        {
            // A later unit with the same MetaId replaces an earlier one, within one call or across
            // calls.
            m_unitMetas[unitMeta.MetaId] = unitMeta;
        }
    }

    public void LoadAbilities(string rawText)
    {
        foreach (AbilityMetaData abilityMeta in AbilityTableParser.ParseAbilities(rawText))
        {
            m_abilityMetas[abilityMeta.AbilityId] = abilityMeta;
        }
    }

    public void LoadEvolutions(string rawText)
    {
        // Evolutions are a JSON array of objects; elements that aren't objects are skipped.
        List<object> entries = Json.Deserialize(rawText) as List<object>;
        if (entries == null)
        {
            Debug.LogError("Could not parse evolutions");
            return;
        }

        foreach (object entryData in entries)
        {
            Dictionary<string, object> jsonData = entryData as Dictionary<string, object>;
            if (jsonData == null)
            {
                continue;
            }

            EvolutionEntry entry = new EvolutionEntry();
            // Missing fields fall back to the defaults passed here (cost 0, no materials), and the
            // entry is still stored under the resulting base id.
            entry.BaseUnitMetaId = JSONUtil.GetStringFromJSON(jsonData, "baseUnitMetaId", string.Empty);
            entry.TargetUnitMetaId = JSONUtil.GetStringFromJSON(jsonData, "targetUnitMetaId", string.Empty);
            entry.CoinCost = JSONUtil.GetUintFromJSON(jsonData, "coinCost", 0);
            entry.MaterialUnitMetaIds.AddRange(JSONUtil.GetStringListFromJSON(jsonData, "materialUnitMetaIds", new List<string>()));

            List<EvolutionEntry> unitEvolutions;
            // Groups entries by base id, creating the list the first time a base appears; e.g. two
            // entries for unit A leave both in m_evolutions[A], in array order.
            if (!m_evolutions.TryGetValue(entry.BaseUnitMetaId, out unitEvolutions))
            {
                unitEvolutions = new List<EvolutionEntry>();
                m_evolutions.Add(entry.BaseUnitMetaId, unitEvolutions);
            }
            unitEvolutions.Add(entry);
        }
    }

    public void LoadGameConstants(string rawText)
    {
        // ParseObject returns null after logging on bad text, and GameConstants receives that null
        // as is.
        GameConstants.LoadFromJson(ParseObject(rawText, "game constants"));
    }

    public void LoadPlayerRanks(string rawText)
    {
        GameConstants.LoadPlayerRanksFromJson(ParseObject(rawText, "player ranks"));
    }

    public void LoadBoosterPacks(string rawText)
    {
        Dictionary<string, object> jsonData = ParseObject(rawText, "booster packs");
        if (jsonData == null)
        {
            return;
        }

        foreach (KeyValuePair<string, object> pair in jsonData)
        {
            BoosterPack pack = new BoosterPack();
            pack.BoosterPackId = pair.Key;
            // A value that isn't a JSON object reaches ImportFromJsonData as null.
            pack.ImportFromJsonData(pair.Value as Dictionary<string, object>);
            // Keyed by the same JSON key that was assigned as the pack's id, so the lookup key and
            // BoosterPackId always match.
            m_boosterPacks[pair.Key] = pack;
        }
    }

    public void LoadStoreItems(string rawText)
    {
        Dictionary<string, object> jsonData = ParseObject(rawText, "store items");
        if (jsonData == null)
        {
            return;
        }

        foreach (KeyValuePair<string, object> pair in jsonData)
        {
            StoreItem item = new StoreItem();
            item.ItemId = pair.Key;
            item.ImportFromJsonData(pair.Value as Dictionary<string, object>);
            m_storeItems[pair.Key] = item;
        }
    }

    public void LoadIAPItems(string rawText)
    {
        Dictionary<string, object> jsonData = ParseObject(rawText, "in-app purchases");
        if (jsonData == null)
        {
            return;
        }

        foreach (KeyValuePair<string, object> pair in jsonData)
        {
            InAppPurchaseItem item = new InAppPurchaseItem();
            item.ItemId = pair.Key;
            item.ImportFromJsonData(pair.Value as Dictionary<string, object>);
            m_iapItems.Add(item);
        }
    }

    public void LoadAllDungeons(string rawText)
    {
        List<object> stories = Json.Deserialize(rawText) as List<object>;
        if (stories == null)
        {
            Debug.LogError("Could not parse dungeons");
            return;
        }

        foreach (object storyData in stories)
        {
            Dictionary<string, object> jsonData = storyData as Dictionary<string, object>;
            if (jsonData != null)
            {
                // Elements that aren't objects are skipped without logging, unlike a file that
                // doesn't parse at all.
                m_dungeonStories.Add(DungeonStory.ImportFromJsonObject(jsonData));
            }
        }
    }

    public void LoadEventsSchedule(string rawText)
    {
        // A fresh schedule replaces the old one before loading, so the previous schedule is
        // dropped even if the text doesn't parse.
        m_eventsSchedule = new EventsSchedule();
        m_eventsSchedule.LoadFromJson(ParseObject(rawText, "events schedule"));
    }

    public void InitializeStoreAssets()
    {
        // Builds the store assets from m_iapItems and registers them with SoomlaStore; until then
        // GetMarketItem returns null.
        m_storeAssets = new OkraStoreAssets(m_iapItems);
        SoomlaStore.Initialize(m_storeAssets);
    }

    private static Dictionary<string, object> ParseObject(string rawText, string tableName)
    {
        // Yields null, after logging, when the text doesn't parse or its top level isn't a JSON
        // object, e.g. an array.
        Dictionary<string, object> jsonData = Json.Deserialize(rawText) as Dictionary<string, object>;
        if (jsonData == null)
        {
            Debug.LogError("Could not parse " + tableName);
        }
        return jsonData;
    }

    //------------------------------------
    //  Lookups
    //------------------------------------
    public UnitMetaData GetUnitMeta(string unitMetaId)
    {
        UnitMetaData unitMeta;
        // The null check comes first because Dictionary.TryGetValue throws on a null key.
        if (unitMetaId != null && m_unitMetas.TryGetValue(unitMetaId, out unitMeta))
        {
            return unitMeta;
        }
        return null;
    }

    public List<UnitMetaData> GetAllUnitMetas()
    {
        // Returns a copy, so callers can change the list without touching the table.
        return new List<UnitMetaData>(m_unitMetas.Values);
    }

    public AbilityMetaData GetAbilityMeta(string abilityId)
    {
        AbilityMetaData abilityMeta;
        if (abilityId != null && m_abilityMetas.TryGetValue(abilityId, out abilityMeta))
        {
            return abilityMeta;
        }
        return null;
    }

    public List<EvolutionEntry> GetAllEvolutionsForUnit(string unitMetaId)
    {
        List<EvolutionEntry> unitEvolutions;
        if (unitMetaId != null && m_evolutions.TryGetValue(unitMetaId, out unitEvolutions))
        {
            // Copy of the stored list; a null or unknown id gives a new empty list, never null.
            return new List<EvolutionEntry>(unitEvolutions);
        }
        return new List<EvolutionEntry>();
    }

    public DungeonStory GetDungeonStory(string storyId)
    {
        // Linear search in load order; the first story with a matching id wins.
        foreach (DungeonStory story in m_dungeonStories)
        {
            if (story.StoryId == storyId)
            {
                return story;
            }
        }
        return null;
    }

    public List<DungeonStory> GetAllDungeonStories()
    {
        return new List<DungeonStory>(m_dungeonStories);
    }

    public BoosterPack GetBoosterPack(string boosterPackId)
    {
        BoosterPack pack;
        if (boosterPackId != null && m_boosterPacks.TryGetValue(boosterPackId, out pack))
        {
            return pack;
        }
        return null;
    }

    public StoreItem GetStoreItem(string itemId)
    {
        StoreItem item;
        if (itemId != null && m_storeItems.TryGetValue(itemId, out item))
        {
            return item;
        }
        return null;
    }

    public List<InAppPurchaseItem> GetAllIAPItems()
    {
        return new List<InAppPurchaseItem>(m_iapItems);
    }

    public MarketItem GetMarketItem(string itemId)
    {
        if (m_storeAssets == null)
        {
            return null;
        }
        return m_storeAssets.GetMarketItem(itemId);
    }

    /// <summary>
    /// Splits the extra info of a market purchase into the receipt the server verifies for each store
    /// </summary>
    public static void GetReceiptData(Dictionary<string, string> extra, out string iosReceipt, out string androidReceipt)
    {
        // Both stay null when extra is null; an extra can yield an iOS receipt, an Android
        // receipt, both or neither.
        iosReceipt = null;
        androidReceipt = null;
        if (extra == null)
        {
            return;
        }

        string receipt;
        if (extra.TryGetValue("receiptBase64", out receipt))
        {
            iosReceipt = receipt;
        }
        if (extra.ContainsKey("originalJson"))
        {
            // The Android receipt is the whole extra dictionary serialized to JSON, not only its
            // originalJson entry.
            androidReceipt = Json.Serialize(extra);
        }
    }
}
