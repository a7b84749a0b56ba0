using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// This file is used as a bank of data for all our tutorials: JIT's, menu, battle.
public class TutorialManager : MonoBehaviour
{
    private const string DS_TUTORIALS_SEEN = "tutorialsSeen";

    private List<string> m_tutorialsSeen;

    // JIT System
    private Dictionary<string, StarterSet> m_starterSets;

    private Dictionary<string, TutorialEntry> m_tutorials;

    private Dictionary<string, TutorialMission> m_missions;

    private Dictionary<string, TutorialJIT> m_jits;

    private Dictionary<string, TutorialJITMenu> m_jitsMenus;
    private Dictionary<string, TutorialMenu> m_menuTutorials;

    private string m_firstMission;

    private string m_firstMenuTutorial;

    // flag for battle tutorial
    private bool m_battleFinished;

    // Debug
    private static readonly bool SHOW_EVERY_RUN = false;

    public Dictionary<string, StarterSet> StarterSets
    {
        get { return m_starterSets; }
    }

    public bool BattleFinished
    {
        get { return m_battleFinished; }
        set { m_battleFinished = value; }
    }

    public string FirstMission
    {
        get { return m_firstMission; }
        set { m_firstMission = value; }
    }

    public string FirstMenuTutorial
    {
        get { return m_firstMenuTutorial; }
        set { m_firstMenuTutorial = value; }
    }

    /*
    * ---  Awake Function ---
    * PARAM NOTES: -
    * RETURNS: -
    * NOTES: This function resets the battle finished flag.
    */

    private void Awake()
    {
        m_battleFinished = false;
    }

    /*
    * ---  Start Function ---
    * PARAM NOTES: -
    * RETURNS: -
    * NOTES: This function creates and assigns all of the data structures for the tutorials script.
    */

    private void Start()
    {
        // With SHOW_EVERY_RUN set, the seen list starts empty and is never saved, so every
        // tutorial shows again on each run. Otherwise it is read from DataStore, starting empty
        // when nothing was stored.
        if (SHOW_EVERY_RUN)
        {
            m_tutorialsSeen = new List<string>();
        }
        else
        {
            DataStore dataStore = DataStore.Instance;
            m_tutorialsSeen = dataStore.GetStringList(DS_TUTORIALS_SEEN, new List<string>());
        }

        foreach (string tut in m_tutorialsSeen)
        {
            Debug.Log("-has seen " + tut);
        }
        // The dictionaries exist even when the JSON fails to load, so lookups then return null or
        // false instead of throwing.
        m_starterSets = new Dictionary<string, StarterSet>();
        m_tutorials = new Dictionary<string, TutorialEntry>();
        m_missions = new Dictionary<string, TutorialMission>();
        m_jits = new Dictionary<string, TutorialJIT>();
        m_jitsMenus = new Dictionary<string, TutorialJITMenu>();
        m_menuTutorials = new Dictionary<string, TutorialMenu>();
        // Load server parameters
        Dictionary<string, object> json = GameUtil.GetJSON("Common/tutorials.json");
        if (json != null)
        {
            Dictionary<string, object> starterSetsJSON;
            if (JSONUtil.TryGetObjectFromJSON(json, "starterSets", out starterSetsJSON))
            {
                // Keys come from one JSON object and so are unique within a section. The same id
                // may still appear in several sections.
                foreach (KeyValuePair<string, object> pair in starterSetsJSON)
                {
                    StarterSet starterSet = new StarterSet();
                    starterSet.Name = pair.Key;
                    starterSet.LoadFromJSON(pair.Value as Dictionary<string, object>);
                    m_starterSets.Add(pair.Key, starterSet);
                }
            }

            Dictionary<string, object> tutorialsJSON;
            if (JSONUtil.TryGetObjectFromJSON(json, "jits", out tutorialsJSON))
            {
                foreach (KeyValuePair<string, object> pair in tutorialsJSON)
                {
                    TutorialEntry tutorial = new TutorialEntry();
                    tutorial.LoadFromJSON(pair.Value as Dictionary<string, object>);
                    m_tutorials.Add(pair.Key, tutorial);
                }
            }

            Dictionary<string, object> missionsJSON;
            if (JSONUtil.TryGetObjectFromJSON(json, "missions", out missionsJSON))
            {
                foreach (KeyValuePair<string, object> pair in missionsJSON)
                {
                    TutorialMission mission = new TutorialMission();
                    mission.LoadFromJSON(pair.Value as Dictionary<string, object>);
                    m_missions.Add(pair.Key, mission);
                }
            }
            m_firstMission = JSONUtil.GetStringFromJSON(json, "firstMission", string.Empty);

            Dictionary<string, object> jitsJSON;
            if (JSONUtil.TryGetObjectFromJSON(json, "jitsBattle", out jitsJSON))
            {
                foreach (KeyValuePair<string, object> pair in jitsJSON)
                {
                    TutorialJIT json_jit = new TutorialJIT();
                    json_jit.LoadFromJSON(pair.Value as Dictionary<string, object>);
                    // JITId is assigned after LoadFromJSON because LoadFromJSON resets it to an
                    // empty string. Swapping these two lines would leave every id empty.
                    json_jit.JITId = pair.Key;
                    m_jits.Add(pair.Key, json_jit);
                }
            }

            Dictionary<string, object> jitsMenusJSON;
            if (JSONUtil.TryGetObjectFromJSON(json, "jitsMenus", out jitsMenusJSON))
            {
                foreach (KeyValuePair<string, object> pair in jitsMenusJSON)
                {
                    TutorialJITMenu json_jit = new TutorialJITMenu();
                    json_jit.LoadFromJSON(pair.Value as Dictionary<string, object>);
                    // Same order as the battle JITs: LoadFromJSON clears JITId, so the key must be
                    // set afterwards.
                    json_jit.JITId = pair.Key;
                    m_jitsMenus.Add(pair.Key, json_jit);
                }
            }
            m_firstMenuTutorial = JSONUtil.GetStringFromJSON(json, "firstMenuTutorial", string.Empty);
            Dictionary<string, object> tutorialMenusJSON;
            if (JSONUtil.TryGetObjectFromJSON(json, "menus", out tutorialMenusJSON))
            {
                foreach (KeyValuePair<string, object> pair in tutorialMenusJSON)
                {
                    TutorialMenu tutorial = new TutorialMenu();
                    tutorial.LoadFromJSON(pair.Value as Dictionary<string, object>);
                    // TutorialId must be set after LoadFromJSON, which resets it to an empty
                    // string.
                    tutorial.TutorialId = pair.Key;
                    m_menuTutorials.Add(pair.Key, tutorial);
                }
            }
        }
    }

    /*
    * ---  GetTutorial Function ---
    * PARAM NOTES:
    * tutorialId is the code for the tutorial we are looking for.
    *
    * RETURNS: -
    * NOTES: This function is used to search for a tutorial in the standard tutorials section of the
    * json. The section is supposed to read only at the beginning of the game and it's only used for 'tutorial modals'
    */

    public TutorialEntry GetTutorial(string tutorialId)
    {
        TutorialEntry tutorial = null;
        m_tutorials.TryGetValue(tutorialId, out tutorial);
        return tutorial;
    }

    public TutorialMission GetMission(string missionId)
    {
        TutorialMission tutorial = null;
        m_missions.TryGetValue(missionId, out tutorial);
        return tutorial;
    }

    public TutorialJIT GetJIT(string jitId)
    {
        TutorialJIT tutorial = null;
        m_jits.TryGetValue(jitId, out tutorial);
        return tutorial;
    }

    /// <summary>
    /// Scans in dictionary order and returns the first battle JIT whose EventId matches, or null
    /// when none match. If several match, Dictionary does not define which one wins. Menu JITs
    /// sharing the event id are never returned here.
    /// </summary>
    public TutorialJIT GetJITWithEventId(string eventId)
    {
        foreach (KeyValuePair<string, TutorialJIT> pair in m_jits)
        {
            if (pair.Value.EventId == eventId)
            {
                return pair.Value;
            }
        }

        return null;
    }

    public TutorialJITMenu GetJITMenu(string jitId)
    {
        TutorialJITMenu tutorial = null;
        m_jitsMenus.TryGetValue(jitId, out tutorial);
        return tutorial;
    }

    /*
    * ---  GetJitMenuWithEventId Function ---
    * PARAM NOTES:
    * eventId is the code for the JIT we are looking for.
    *
    * RETURNS: -
    * NOTES: This function also search for it's eventId, but this is for the menu.
    * JITs in the battle and JITs in menu have different sections. This is because event codes can be duplicated between
    * sections.
    */

    public TutorialJITMenu GetJitMenuWithEventId(string eventId)
    {
        // Only menu JITs are searched, so an event id that also exists among battle JITs does not
        // collide.
        foreach (KeyValuePair<string, TutorialJITMenu> pair in m_jitsMenus)
        {
            if (pair.Value.EventId == eventId)
            {
                return pair.Value;
            }
        }

        return null;
    }

    /*
    * ---  GetJitMenuWithStateId Function ---
    * PARAM NOTES:
    * stateId is the code for the state.
    * RETURNS: -
    * NOTES: This function searches if the state we pass is assigned to a certain JIT, if it's found it returns that
    *JIT.
    */
    public TutorialJITMenu GetJitMenuWithStateId(string stateId)
    {
        // Returns the first menu JIT whose States contains stateId. States is never null after
        // LoadFromJSON, which defaults it to an empty list.
        foreach (KeyValuePair<string, TutorialJITMenu> pair in m_jitsMenus)
        {
            if (pair.Value.States.Contains(stateId))
            {
                return pair.Value;
            }
        }

        return null;
    }

    public TutorialMenu GetMenuTutorial(string tutorialId)
    {
        TutorialMenu tutorial = null;
        m_menuTutorials.TryGetValue(tutorialId, out tutorial);
        return tutorial;
    }

    /*
    * ---  ResetTutorialsSeen Function ---
    * PARAM NOTES: -
    * RETURNS: -
    * NOTES: This function resets the tutorials, it's only used for debugging purposes.
    */
    public void ResetTutorialsSeen()
    {
        // The emptied list is written back to DataStore so the reset survives a restart. With
        // SHOW_EVERY_RUN only the in-memory list is cleared.
        m_tutorialsSeen.Clear();
        if (!SHOW_EVERY_RUN)
        {
            DataStore dataStore = DataStore.Instance;
            dataStore.Save(DS_TUTORIALS_SEEN, m_tutorialsSeen);
            dataStore.SynchToDisk();
        }
    }

    /*
    * ---  HasSeenTutorial Function ---
    * PARAM NOTES:
    * tutorialId is the code in the json we are looking for.
    *
    * RETURNS: boolean
    * NOTES: This function returns true if it finds we've already seen a certain script. Usually it verifies this thanks
    * to the datastore, where the system saves every event that has already appeared.
    */
    public bool HasSeenTutorial(string tutorialId)
    {
        // An id found in none of the five sections counts as already seen. Callers therefore skip
        // tutorials that have no data, and SetTutorialSeen never stores such ids.
        if (!m_tutorials.ContainsKey(tutorialId) && !m_jits.ContainsKey(tutorialId)
                                                 && !m_missions.ContainsKey(tutorialId)
                                                 && !m_jitsMenus.ContainsKey(tutorialId)
                                                 && !m_menuTutorials.ContainsKey(tutorialId))
        {
            return true;
        }
        return m_tutorialsSeen.Contains(tutorialId);
    }

    /*
    * ---  SetTutorialSeen Function ---
    * PARAM NOTES:
    * tutorialId is the code in the json we are looking for
    *
    * RETURNS: -
    * NOTES: if the tutorial is not yet in the datastore, adds it.
    */
    public void SetTutorialSeen(string tutorialId)
    {
        // Ids that are already seen or unknown are skipped. This keeps the list free of
        // duplicates, and each newly seen id causes exactly one save and disk sync.
        if (!HasSeenTutorial(tutorialId))
        {
            m_tutorialsSeen.Add(tutorialId);
            if (!SHOW_EVERY_RUN)
            {
                DataStore dataStore = DataStore.Instance;
                dataStore.Save(DS_TUTORIALS_SEEN, m_tutorialsSeen);
                dataStore.SynchToDisk();
            }
        }
    }

    public class TutorialEntry
    {
        private string m_image;

        public string Image
        {
            get { return m_image; }
            set { m_image = value; }
        }

        public void LoadFromJSON(Dictionary<string, object> json)
        {
            m_image = JSONUtil.GetStringFromJSON(json, "image", string.Empty);
        }
    }

    public class StarterSet
    {
        private string m_name;

        private string m_heroUnitId;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string HeroUnitId
        {
            get { return m_heroUnitId; }
            set { m_heroUnitId = value; }
        }

        /*
        * ---  LoadFromJSON Function ---
        * PARAM NOTES:
        * json is the json we are checking.
        *
        * RETURNS: -
        * NOTES: This function takes the first unit of the starter set as its hero unit.
        */
        public void LoadFromJSON(Dictionary<string, object> json)
        {
            m_heroUnitId = string.Empty;
            // The first unit of the list is the hero. A missing or empty list leaves HeroUnitId as
            // an empty string.
            var unitsJSON = JSONUtil.GetStringListFromJSON(json, "units", null);
            if (unitsJSON != null && unitsJSON.Count > 0)
            {
                m_heroUnitId = unitsJSON[0];
            }
        }
    }

    public class TutorialMissionSpawn
    {
        private int m_starterIndex;

        private Dictionary<string, int> m_starterIndexForStarterSet;

        private Vector2i m_tile;

        public Vector2i Tile
        {
            get { return m_tile; }
            set { m_tile = value; }
        }

        public void LoadFromJSON(Dictionary<string, object> json)
        {
            // read the starter index, which is either an int parameter or an object with a starter id to starter index override
            object starterIndexObj;
            // When starterIndex is absent, m_starterIndex keeps the int default 0, not -1. In the
            // object form only the override map is filled, and m_starterIndex also stays 0. For
            // example, {"setA": 2} gives 2 for "setA" and 0 for any other set. Values inside the
            // object that are not integers are dropped.
            if (json.TryGetValue("starterIndex", out starterIndexObj))
            {
                int starterIndex;
                if (JSONUtil.TryCastAsInt(starterIndexObj, out starterIndex))
                {
                    m_starterIndex = starterIndex;
                }
                // otherwise, if it is an object, it might have starter set overrides
                else if (starterIndexObj is Dictionary<string, object>)
                {
                    m_starterIndexForStarterSet = new Dictionary<string, int>();

                    Dictionary<string, object> starterSetsJSON =
                            starterIndexObj as Dictionary<string, object>;

                    foreach (KeyValuePair<string, object> pair in starterSetsJSON)
                    {
                        if (JSONUtil.TryCastAsInt(pair.Value, out starterIndex))
                        {
                            m_starterIndexForStarterSet.Add(pair.Key, starterIndex);
                        }
                    }
                }
            }

            m_tile.x = JSONUtil.GetIntFromJSON(json, "spawnX", -1);
            m_tile.y = JSONUtil.GetIntFromJSON(json, "spawnY", -1);
        }

        /// <summary>
        /// A null or empty starterSet, or one with no override, falls back to the plain starter
        /// index.
        /// </summary>
        public int GetStarterIndex(string starterSet)
        {
            int starterIndex = -1;
            if (m_starterIndexForStarterSet != null && !string.IsNullOrEmpty(starterSet)
                && m_starterIndexForStarterSet.TryGetValue(starterSet, out starterIndex))
            {
                return starterIndex;
            }

            return m_starterIndex;
        }
    }

    public class TutorialMission
    {
        public const string MissionTypeBattle = "battle";
        public const string MissionTypeMenu = "menu";

        private string m_scriptModule;

        private string m_type;

        private string m_storyId;

        private int m_actIndex;
        private int m_chapterIndex;

        private Dictionary<string, int> m_chapterIndexForStarterSet;

        private int m_stage;
        private bool m_undying;

        private List<TutorialMissionSpawn> m_party;

        public string ScriptModule
        {
            get { return m_scriptModule; }
            set { m_scriptModule = value; }
        }

        public string Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public string StoryId
        {
            get { return m_storyId; }
            set { m_storyId = value; }
        }

        public int ActIndex
        {
            get { return m_actIndex; }
            set { m_actIndex = value; }
        }

        public int Stage
        {
            get { return m_stage; }
            set { m_stage = value; }
        }

        public bool Undying
        {
            get { return m_undying; }
            set { m_undying = value; }
        }

        public List<TutorialMissionSpawn> Party
        {
            get { return m_party; }
            set { m_party = value; }
        }

        /*
        * ---  LoadFromJSON Function ---
        * PARAM NOTES:
        * json is the json we are checking.
        *
        * RETURNS: -
        * NOTES: This function manages what we see in the json per mission. I passes through all of them and checks the
        * pairs per mission, and associates them to the proper mission.
        */
        public void LoadFromJSON(Dictionary<string, object> json)
        {
            m_scriptModule = JSONUtil.GetStringFromJSON(json, "script", string.Empty);
            m_type = JSONUtil.GetStringFromJSON(json, "type", string.Empty);
            m_storyId = JSONUtil.GetStringFromJSON(json, "storyId", string.Empty);
            m_actIndex = JSONUtil.GetIntFromJSON(json, "actIndex", -1);
            m_stage = JSONUtil.GetIntFromJSON(json, "stage", -1);

            // read the chapter index, which is either an int parameter or an object with a starter id to chapter index
            // override
            object chapterIndexObj;
            // Same two forms as starterIndex. A missing chapterIndex leaves 0, while a missing
            // actIndex or stage gives -1.
            if (json.TryGetValue("chapterIndex", out chapterIndexObj))
            {
                int chapterIndex;
                if (JSONUtil.TryCastAsInt(chapterIndexObj, out chapterIndex))
                {
                    m_chapterIndex = chapterIndex;
                }
                // otherwise, if it is an object, it might have starter set overrides
                else if (chapterIndexObj is Dictionary<string, object>)
                {
                    m_chapterIndexForStarterSet = new Dictionary<string, int>();

                    Dictionary<string, object> chapterIndexesJSON =
                            chapterIndexObj as Dictionary<string, object>;

                    foreach (KeyValuePair<string, object> pair in chapterIndexesJSON)
                    {
                        if (JSONUtil.TryCastAsInt(pair.Value, out chapterIndex))
                        {
                            m_chapterIndexForStarterSet.Add(pair.Key, chapterIndex);
                        }
                    }
                }
            }

            m_undying = JSONUtil.GetBoolFromJSON(json, "undying", false);

            // party definition
            m_party = new List<TutorialMissionSpawn>();
            // A missing party leaves an empty list, never null.
            List<object> partyJSON = JSONUtil.GetListFromJSON(json, "party", null);
            if (partyJSON != null)
            {
                for (int i = 0; i < partyJSON.Count; i++)
                {
                    TutorialMissionSpawn missionSpawn = new TutorialMissionSpawn();
                    missionSpawn.LoadFromJSON(partyJSON[i] as Dictionary<string, object>);
                    m_party.Add(missionSpawn);
                }
            }
        }

        public int GetChapterIndex(string starterSet)
        {
            int chapterIndex = -1;
            if (m_chapterIndexForStarterSet != null && !string.IsNullOrEmpty(starterSet)
                && m_chapterIndexForStarterSet.TryGetValue(starterSet, out chapterIndex))
            {
                return chapterIndex;
            }

            return m_chapterIndex;
        }

        /// <summary>
        /// Builds battle parameters from the local player's tutorial data. Party and
        /// PreferredSpawnTiles are only ever appended together, so index i in one matches index i
        /// in the other. A party entry is dropped from both lists when its starter index falls
        /// outside StarterUnits or the player has no unit with that id.
        /// </summary>
        public BattleRootParameters CreateBattleParameters()
        {
            TutorialMission mission = this;
            PlayerDataDB localPlayerData = GameMaster.Instance.LocalPlayerData;

            // construct the battle root parameters
            BattleRootParameters battleParams = new BattleRootParameters();
            battleParams.Party = new List<InventoryUnitDataDB>();
            battleParams.PreferredSpawnTiles = new List<Vector2i?>();

            for (int i = 0; i < mission.Party.Count; i++)
            {
                // determine starter index and then choose unit id from starter index
                int starterIndex = mission.Party[i].GetStarterIndex(localPlayerData.TutorialData.StarterSet);
                Vector2i spawnTile = mission.Party[i].Tile;

                // A negative or too-large starter index skips this entry instead of throwing.
                if (starterIndex >= 0 && starterIndex < localPlayerData.TutorialData.StarterUnits.Count)
                {
                    uint starterUnitId = localPlayerData.TutorialData.StarterUnits[starterIndex];
                    InventoryUnitDataDB starterUnitDataDB = localPlayerData.GetUnit(starterUnitId);

                    if (starterUnitDataDB != null)
                    {
                        battleParams.Party.Add(starterUnitDataDB);

                        // A tile with either coordinate negative, including the -1 default for a
                        // missing spawnX or spawnY, becomes null, meaning no preferred tile for
                        // this unit.
                        if (spawnTile.x < 0 || spawnTile.y < 0)
                        {
                            battleParams.PreferredSpawnTiles.Add(null);
                        }
                        else
                        {
                            battleParams.PreferredSpawnTiles.Add(spawnTile);
                        }
                    }
                }
            }

            battleParams.DungeonStory = DataLibrary.Instance.GetDungeonStory(mission.StoryId);
            battleParams.Act = mission.ActIndex;
            // Uses the per-starter-set chapter override when one exists for the player's set,
            // otherwise the plain chapter index.
            battleParams.Chapter = mission.GetChapterIndex(localPlayerData.TutorialData.StarterSet);

            // will not have helper as a tutorial raid
            battleParams.HelperId = null;
            battleParams.HelperUnitData = null;

            battleParams.TutorialId = localPlayerData.TutorialData.CurrentTutorial;
            battleParams.InstanceCode = 0;

            battleParams.PlayerUndying = m_undying;

            return battleParams;
        }
    }

    public class TutorialJIT
    {
        private string m_jitId;

        private string m_eventId;

        private string m_strText;

        private string m_action;

        private int m_minStage;

        private int m_maxStage;

        public string JITId
        {
            get { return m_jitId; }
            set { m_jitId = value; }
        }

        public string EventId
        {
            get { return m_eventId; }
            set { m_eventId = value; }
        }

        public string StrText
        {
            get { return m_strText; }
            set { m_strText = value; }
        }

        public string Action
        {
            get { return m_action; }
            set { m_action = value; }
        }

        public int MinStage
        {
            get { return m_minStage; }
            set { m_minStage = value; }
        }

        public int MaxStage
        {
            get { return m_maxStage; }
            set { m_maxStage = value; }
        }

        /*
        * ---  LoadFromJSON Function ---
        * PARAM NOTES:
        * json is the json we are checking.
        *
        * RETURNS: -
        * NOTES: This function manages what we see in the json per JIT. I passes through all of them and checks the
        * pairs per JIT, and associates them to the proper JIT.
        */
        public void LoadFromJSON(Dictionary<string, object> json)
        {
            // Cleared here; the owning manager assigns the real id after this call.
            m_jitId = string.Empty;
            m_eventId = JSONUtil.GetStringFromJSON(json, "eventId", string.Empty);
            m_strText = JSONUtil.GetStringFromJSON(json, "strText", string.Empty);
            m_action = JSONUtil.GetStringFromJSON(json, "action", string.Empty);
            m_minStage = JSONUtil.GetIntFromJSON(json, "minStage", -1);
            m_maxStage = JSONUtil.GetIntFromJSON(json, "maxStage", -1);
        }
    }

    public class TutorialJITMenu
    {
        private string m_jitId;

        private string m_eventId;

        private List<string> m_strTexts;

        private List<string> m_states;

        private string m_portrait;

        private int m_zone;

        public string JITId
        {
            get { return m_jitId; }
            set { m_jitId = value; }
        }

        public string EventId
        {
            get { return m_eventId; }
            set { m_eventId = value; }
        }

        public List<string> StrTexts
        {
            get { return m_strTexts; }
            set { m_strTexts = value; }
        }

        public string GetText(int textIndex)
        {
            // Out-of-range or negative indexes return null instead of throwing.
            if (m_strTexts == null || textIndex < 0 || textIndex >= m_strTexts.Count)
            {
                return null;
            }

            return m_strTexts[textIndex];
        }

        public List<string> States
        {
            get { return m_states; }
            set { m_states = value; }
        }

        public string Portrait
        {
            get { return m_portrait; }
            set { m_portrait = value; }
        }

        public int Zone
        {
            get { return m_zone; }
            set { m_zone = value; }
        }

        /*
        * ---  LoadFromJSON Function ---
        * PARAM NOTES:
        * json is the json we are checking.
        *
        * RETURNS: -
        * NOTES: This function manages what we see in the json per JIT menu. I passes through all of them and checks the
        * pairs per JIT menu, and associates them to the proper JIT menu.
        */
        public void LoadFromJSON(Dictionary<string, object> json)
        {
            m_jitId = string.Empty;
            m_eventId = JSONUtil.GetStringFromJSON(json, "eventId", string.Empty);
            m_strTexts = JSONUtil.GetStringListFromJSON(json, "strText", new List<string>());
            m_states = JSONUtil.GetStringListFromJSON(json, "states", new List<string>());
            // Portrait defaults to "mythica" and zone to 0 when absent. Missing text and state
            // lists become empty lists.
            m_portrait = JSONUtil.GetStringFromJSON(json, "portrait", "mythica");
            m_zone = JSONUtil.GetIntFromJSON(json, "zone", 0);
        }
    }

    public class TMDialog
    {
        public enum ActionType
        {
            button,
            inventoryUnit,
            unknown,
            none
        }

        private string m_strText;

        private bool m_waitForTransitionIn;

        private string m_transaction;

        private bool m_isShellAction;

        private int m_zone;

        private ActionType m_actionType;

        private string m_actionName;

        private int m_index;

        private string m_parent;

        public string StrText
        {
            get { return m_strText; }
            set { m_strText = value; }
        }

        public bool WaitForTransitionIn
        {
            get { return m_waitForTransitionIn; }
            set { m_waitForTransitionIn = value; }
        }

        public string Transaction
        {
            get { return m_transaction; }
            set { m_transaction = value; }
        }

        public bool IsShellAction
        {
            get { return m_isShellAction; }
            set { m_isShellAction = value; }
        }

        public int Zone
        {
            get { return m_zone; }
            set { m_zone = value; }
        }

        public ActionType Type
        {
            get { return m_actionType; }
            set { m_actionType = value; }
        }

        public string ActionName
        {
            get { return m_actionName; }
            set { m_actionName = value; }
        }

        public int Index
        {
            get { return m_index; }
            set { m_index = value; }
        }

        public string Parent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }

        /// <summary>
        /// Enum.Parse is case-sensitive and throws ArgumentException for any string that is not an
        /// ActionType member name. A misspelled action type therefore aborts loading of the whole
        /// tutorial file.
        /// </summary>
        public void SetType(string strType)
        {
            m_actionType = (TutorialManager.TMDialog.ActionType)Enum.Parse(typeof(TutorialManager.TMDialog.ActionType),
                strType);
        }

        public void LoadFromJSON(Dictionary<string, object> json)
        {
            m_strText = JSONUtil.GetStringFromJSON(json, "strText", null);
            m_waitForTransitionIn = JSONUtil.GetBoolFromJSON(json, "waitForTransitionIn", false);
            m_transaction = JSONUtil.GetStringFromJSON(json, "transaction", null);
            m_zone = JSONUtil.GetIntFromJSON(json, "zone", 0);

            // With no action key the type is none, and the action fields keep their defaults: null
            // name and parent, index 0, not a shell action.
            if (!json.ContainsKey("action"))
            {
                m_actionType = ActionType.none;
                return;
            }

            Dictionary<string, object> action = JSONUtil.GetObjectFromJSON(json, "action",
                new Dictionary<string, object>());

            // A missing type reads as unknown. Both unknown and none read no further action
            // fields.
            SetType(JSONUtil.GetStringFromJSON(action, "type", ActionType.unknown.ToString()));

            switch (m_actionType)
            {
                case ActionType.button:
                    m_actionName = JSONUtil.GetStringFromJSON(action, "name", null);
                    m_isShellAction = JSONUtil.GetBoolFromJSON(action, "isShellButton", false);
                    break;
                case ActionType.inventoryUnit:
                    // Index is -1 only when an inventoryUnit action omits it. Other action types
                    // leave it at 0.
                    m_index = JSONUtil.GetIntFromJSON(action, "index", -1);
                    m_parent = JSONUtil.GetStringFromJSON(action, "parent", null);
                    break;
            }
        }
    }

    public class TutorialMenu
    {
        private string m_tutorialId;

        private string m_state;

        private string m_portrait;

        private List<TMDialog> m_dialogs;

        private string m_nextTutorial;

        private string m_waitForStateClose;

        private bool m_finishTutorial;

        private string m_waitForMessage;

        public string TutorialId
        {
            get { return m_tutorialId; }
            set { m_tutorialId = value; }
        }

        public string State
        {
            get { return m_state; }
            set { m_state = value; }
        }

        public string Portrait
        {
            get { return m_portrait; }
            set { m_portrait = value; }
        }

        public List<TMDialog> GetDialogs
        {
            get { return m_dialogs; }
            set { m_dialogs = value; }
        }

        public string NextTutorial
        {
            get { return m_nextTutorial; }
            set { m_nextTutorial = value; }
        }

        public string WaitForStateClose
        {
            get { return m_waitForStateClose; }
            set { m_waitForStateClose = value; }
        }

        public bool FinishTutorial
        {
            get { return m_finishTutorial; }
            set { m_finishTutorial = value; }
        }

        public string WaitForMessage
        {
            get { return m_waitForMessage; }
            set { m_waitForMessage = value; }
        }

        public TMDialog GetDialog(int dialogIndex)
        {
            // Out-of-range or negative indexes return null, so callers can step past the last
            // dialog and test for null.
            if (m_dialogs == null || dialogIndex < 0 || dialogIndex >= m_dialogs.Count)
            {
                return null;
            }

            return m_dialogs[dialogIndex];
        }

        /*
        * ---  LoadFromJSON Function ---
        * PARAM NOTES:
        * json is the json we are checking.
        *
        * RETURNS: -
        * NOTES: This function manages what we see in the json per tutorial menu. I passes through all of them and
        * checks the
        * pairs per tutorial menu, and associates them to the proper tutorial menu.
        */
        public void LoadFromJSON(Dictionary<string, object> json)
        {
            m_tutorialId = string.Empty;
            m_state = JSONUtil.GetStringFromJSON(json, "state", null);
            m_portrait = JSONUtil.GetStringFromJSON(json, "portrait", "mythica");

            // A missing dialogs list yields an empty dialog list, never null.
            var dialogList = JSONUtil.GetListFromJSON(json, "dialogs", new List<object>());
            m_dialogs = new List<TMDialog>(dialogList.Count);

            for (int i = 0; i < dialogList.Count; i++)
            {
                TMDialog dialog = new TMDialog();
                dialog.LoadFromJSON(dialogList[i] as Dictionary<string, object>);
                m_dialogs.Add(dialog);
            }
            m_nextTutorial = JSONUtil.GetStringFromJSON(json, "nextTutorial", null);
            m_waitForStateClose = JSONUtil.GetStringFromJSON(json, "waitForStateClose", null);
            m_finishTutorial = JSONUtil.GetBoolFromJSON(json, "finishTutorial", false);
            m_waitForMessage = JSONUtil.GetStringFromJSON(json, "waitForMessage", null);
        }
    }
}
