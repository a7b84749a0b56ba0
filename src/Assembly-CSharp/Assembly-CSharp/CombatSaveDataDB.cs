/*
 * Stores a combat in progress: story id, act, chapter and party indexes, an optional helper unit,
 * an instance code, a revive cost, a list of reward event ids and a map from each event id to its
 * rewards. ImportFromJSON uses TryGet calls, so only keys present in the input change a field.
 * Nested helper and reward entries are built by new BasicUnitDataDB and RewardsDataDB instances
 * running their own ImportFromJSON. ExportToJSON writes the same keys, turns nested objects into
 * dictionaries through their ExportToJSON, and leaves out the helper, event list or rewards map
 * when that value is null.
 */
using UnityEngine;
using System.Collections.Generic;

public class CombatSaveDataDB {
    // Property Names
    public const string DBKeyStoryId = "storyId";
    public const string DBKeyActIndex = "actIndex";
    public const string DBKeyChapterIndex = "chapterIndex";
    public const string DBKeyPartyIndex = "partyIndex";
    public const string DBKeyHelperUnitData = "helperUnit";
    public const string DBKeyInstanceCode = "instanceCode";
    public const string DBKeyReviveCost = "reviveCost";
    public const string DBKeyRewardEvents = "rewardEvents";
    public const string DBKeyRewardsMap = "rewards";

    #region Properties
    private string m_storyId;
    private uint m_actIndex;
    private uint m_chapterIndex;
    private uint m_partyIndex;
    /// <summary>
    /// Null means no helper unit. Export omits the helper key in that case.
    /// </summary>
    private BasicUnitDataDB m_helperUnitData;
    private uint m_instanceCode;
    private uint m_reviveCost;

    private List<string> m_rewardEvents;
    /// <summary>
    /// Keyed by the same event id strings that RewardEvents holds. Import and export keep these
    /// keys unchanged.
    /// </summary>
    private Dictionary<string, RewardsDataDB> m_rewardsMap;    // mapping of each reward event to the related rewards
    #endregion


    #region Properties
    public CombatSaveDataDB() {
        m_storyId = string.Empty;
        m_actIndex = 0;
        m_chapterIndex = 0;
        m_partyIndex = 0;
        // A fresh instance has no helper, so its export has no helper key until one is set or
        // imported.
        m_helperUnitData = null;
        m_instanceCode = 0;
        m_reviveCost = 0;
        m_rewardEvents = new List<string>();
        m_rewardsMap = new Dictionary<string, RewardsDataDB>();
    }

    public string StoryId {
        get { return m_storyId; }
        set { m_storyId = value; }
    }

    public uint ActIndex {
        get { return m_actIndex; }
        set { m_actIndex = value; }
    }

    public uint ChapterIndex {
        get { return m_chapterIndex; }
        set { m_chapterIndex = value; }
    }

    public uint PartyIndex {
        get { return m_partyIndex; }
        set { m_partyIndex = value; }
    }

    public BasicUnitDataDB HelperUnitData {
        get { return m_helperUnitData; }
        set { m_helperUnitData = value; }
    }

    public uint InstanceCode {
        get { return m_instanceCode; }
        set { m_instanceCode = value; }
    }

    public uint ReviveCost {
        get { return m_reviveCost; }
        set { m_reviveCost = value; }
    }

    public List<string> RewardEvents {
        get { return m_rewardEvents; }
        set { m_rewardEvents = value; }
    }

    public Dictionary<string, RewardsDataDB> RewardsMap {
        get { return m_rewardsMap; }
        set { m_rewardsMap = value; }
    }
    #endregion


    #region Conversion functions
    /// <summary>
    /// Acts as a merge: fields whose keys are absent keep their current values, and a null
    /// dictionary changes nothing.
    /// </summary>
    public void ImportFromJSON(Dictionary<string, object> jsonData) {

        if(jsonData != null) {

            string sValue;
            if(JSONUtil.TryGetStringFromJSON(jsonData, DBKeyStoryId, out sValue)) {
                StoryId = sValue;
            }

            uint uiValue;
            if(JSONUtil.TryGetUintFromJSON(jsonData, DBKeyActIndex, out uiValue)) {
                ActIndex = uiValue;
            }
            if(JSONUtil.TryGetUintFromJSON(jsonData, DBKeyChapterIndex, out uiValue)) {
                ChapterIndex = uiValue;
            }
            if(JSONUtil.TryGetUintFromJSON(jsonData, DBKeyPartyIndex, out uiValue)) {
                PartyIndex = uiValue;
            }

            if(JSONUtil.TryGetUintFromJSON(jsonData, DBKeyInstanceCode, out uiValue)) {
                InstanceCode = uiValue;
            }
            if(JSONUtil.TryGetUintFromJSON(jsonData, DBKeyReviveCost, out uiValue)) {
                ReviveCost = uiValue;
            }

            List<string> stringList;
            Dictionary<string, object> objectValue;
            // A new BasicUnitDataDB replaces any existing helper rather than updating it in place.
            if(JSONUtil.TryGetObjectFromJSON(jsonData, DBKeyHelperUnitData, out objectValue)) {
                BasicUnitDataDB unitData = new BasicUnitDataDB();
                unitData.ImportFromJSON(objectValue);
                HelperUnitData = unitData;
            }
            if(JSONUtil.TryGetStringListFromJSON(jsonData, DBKeyRewardEvents, out stringList)) {
                // The list is copied, so the combat data does not share the list object returned
                // by JSONUtil.
                RewardEvents = new List<string>(stringList);
            }
            if(JSONUtil.TryGetObjectFromJSON(jsonData, DBKeyRewardsMap, out objectValue)) {

                // Build a new rewards map
                Dictionary<string, RewardsDataDB> tempMap = new Dictionary<string, RewardsDataDB>();

                // Convert the objects in the object map to RewardData objects
                foreach(KeyValuePair<string, object> entry in objectValue) {
                    // Entries whose value is not a dictionary are skipped. For example, {"a":
                    // {...}, "b": 5} yields a map holding only "a".
                    Dictionary<string, object> rewardJSON = entry.Value as Dictionary<string, object>;
                    if(rewardJSON != null) {
                        // Convert the dictionary to the actual object
                        RewardsDataDB rewardData = new RewardsDataDB();
                        rewardData.ImportFromJSON(rewardJSON);

                        // Using the key from the object map, create the rewards map
                        tempMap.Add(entry.Key, rewardData);
                    }
                }
                // The previous map is replaced wholesale, and its old entries are dropped. Because
                // the source dictionary's keys are unique, the Add calls above cannot collide.
                RewardsMap = tempMap;
            }
        }
    }

    public Dictionary<string, object> ExportToJSON() {

        // Create the data dictionary
        Dictionary<string, object> jsonObject = new Dictionary<string, object>();

        jsonObject.Add(DBKeyStoryId, StoryId);

        // The indexes, instance code and revive cost are written as uint values, the same type the
        // TryGetUint calls read back.
        jsonObject.Add(DBKeyActIndex, ActIndex);
        jsonObject.Add(DBKeyChapterIndex, ChapterIndex);
        jsonObject.Add(DBKeyPartyIndex, PartyIndex);

        jsonObject.Add(DBKeyInstanceCode, InstanceCode);
        jsonObject.Add(DBKeyReviveCost, ReviveCost);

        BasicUnitDataDB helperUnitData = HelperUnitData;
        if(helperUnitData != null) {
            jsonObject.Add(DBKeyHelperUnitData, helperUnitData.ExportToJSON());
        }
        List<string> rewardEvents = RewardEvents;
        if(rewardEvents != null) {
            jsonObject.Add(DBKeyRewardEvents, JSONUtil.ToObjectList(rewardEvents));
        }
        Dictionary<string, RewardsDataDB> rewardsMap = RewardsMap;
        if(rewardsMap != null) {
            // Create a new map out of the map of reward data objects
            Dictionary<string, object> rewardObjectMap = new Dictionary<string, object>();
            foreach(KeyValuePair<string, RewardsDataDB> entry in rewardsMap) {
                rewardObjectMap.Add(entry.Key, entry.Value.ExportToJSON());
            }
                // Each event id maps to its RewardsDataDB exported as a nested dictionary,
                // matching the shape that ImportFromJSON walks.
                jsonObject.Add(DBKeyRewardsMap, rewardObjectMap);
        }

        // return the data dictionary
        return jsonObject;
    }
    #endregion
}
