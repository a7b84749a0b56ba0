/*
 * Acts as the lazily created, process-wide hub. On first access it reads saved player data from a
 * JSON file and instantiates the essentials prefab. That prefab's components are handed in through
 * LoadGameEssentials and exposed through read-only properties. LoadGameData reads the static
 * tables through the file patcher into DataLibrary and Localization once. A scene change goes
 * through LoadSceneContentEx, which queues a typed request before the scene loads. When the
 * scene's LoadableSceneContent wakes it calls ContentLoaded, which pairs it with the first
 * matching request, loads its sprites and strings, initializes it with that request's parameters
 * and then tells the transition manager.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using MiniJSON;

/// <summary>
/// first thing loaded in the game, always present
/// </summary>
public class GameMaster
{
    /// <summary>
    /// Invoked with the content after it has been initialized, just before the transition manager
    /// is notified.
    /// </summary>
    public delegate void ContentLoadedDelegate(LoadableSceneContent content);

    /// <summary>
    /// One pending scene load. It holds the root type and optional soft type that a waking
    /// LoadableSceneContent must match, plus the parameters and callback to apply to it.
    /// </summary>
    private struct LoadRequest
    {
        public System.Type rootType;
        /// <summary>
        /// Null matches any SoftType; otherwise the content's SoftType must be equal.
        /// </summary>
        public string softType;
        public StateParameters parameters;
        public ContentLoadedDelegate contentDelegate;
    }

    /// <summary>
    /// Assigned inside Instance before the essentials prefab is created. An Instance access made
    /// while that prefab is being instantiated therefore returns this object instead of building a
    /// second one.
    /// </summary>
    private static GameMaster s_instance;

    private PlayerDataDB m_localPlayerData;
    private AudioMixer m_audioMixer;
    private SharedMusicPlayer m_defaultMusicPlayer;
    private SfxPlayer m_defaultSfxPlayer;
    private YahooNetworkManager m_networkManager;
    private FilePatcher m_filePatcher;
    private CardLoader m_cardLoader;
    private TransitionManager m_transitionManager;
    private PrefabFactory m_prefabFactory;
    private GestureDetector m_gestureDetector;
    private KeyDetector m_keyDetector;
    private EventSystem m_eventSystem;
    private DropdownConsole m_dropdownConsole;
    private VersionNumber m_versionNumber;
    private CardRenderFarm m_cardRenderFarm;
    private TutorialManager m_tutorialManager;
    /// <summary>
    /// Pending requests in the order they were queued. ContentLoaded scans from the front, so the
    /// oldest matching request wins.
    /// </summary>
    private List<LoadRequest> m_loadRequests;
    /// <summary>
    /// Guards LoadGameData so the tables are parsed into DataLibrary only once per GameMaster, and
    /// only after a call that got past the file patcher check.
    /// </summary>
    private bool m_gameDataLoaded;


    public GameMaster()
    {
        // LoadPlayerData always assigns a fresh PlayerDataDB, filling it from disk only when the
        // file exists and reads without an IOException.
        LoadPlayerData();
        if (m_localPlayerData == null)
        {
            m_localPlayerData = new PlayerDataDB();
        }

        m_loadRequests = new List<LoadRequest>();

        UnityEngine.Input.multiTouchEnabled = false;
    }

    public static GameMaster Instance
    {
        get
        {
            // Creation happens on first access, so the first touch of Instance reads the player
            // data file and spawns the essentials prefab.
            if (s_instance == null)
            {
                s_instance = new GameMaster();
                s_instance.ensureEssentialsAreLoaded();
            }
            return s_instance;
        }
    }

    /// <summary>
    /// Each server type gets its own file under persistentDataPath. Release uses playerData.json,
    /// and any other type appends its enum name, so a type named X uses playerDataX.json.
    /// </summary>
    private string GetPlayerDataFilePath()
    {
        string serverPostfix = ""; // if this is the Release, no postfix is necessary
        NetConfig.ServerType st = NetConfig.SERVER_TYPE;
        if (st != NetConfig.ServerType.Release)
        {
            serverPostfix = st.ToString(); // as a fairly clean PlayerPrefs replacement, store files with server postfix
        }
        string playerDataFilePath = Application.persistentDataPath + "/playerData"+serverPostfix+".json";
        return playerDataFilePath;
    }

    /// <summary>
    /// public version of write player data, converts to json, then writes string to file
    /// </summary>
    public void SavePlayerData()
    {
        // Nothing is written while player data is null. A write that throws IOException is logged
        // and not rethrown, so callers carry on with the in-memory data.
        if (m_localPlayerData != null)
        {
            // convert to json
            string playerDataFilePath = GetPlayerDataFilePath();
            Debug.Log("playerdata json path:" + playerDataFilePath);
            string JSONPlayerData = Json.Serialize(m_localPlayerData.ExportToJSON());

            // save file
            try
            {
                File.WriteAllText(playerDataFilePath, JSONPlayerData);
            }
            catch (IOException ioe)
            {
                Debug.LogError("Failed to save playerData - " + ioe);
            }
        }
    }

    /// <summary>
    /// read player data from file to dictionary, call custom function to populate player data
    /// </summary>
    public void LoadPlayerData()
    {
        string playerDataFilePath = GetPlayerDataFilePath();
        Debug.Log("playerdata json path:" + playerDataFilePath);
        m_localPlayerData = new PlayerDataDB();
        if (File.Exists(playerDataFilePath))
        {
            try
            {
                string localFileText = File.ReadAllText(playerDataFilePath);
                // Text that is not a JSON object does not cast to a dictionary, so the as-cast
                // hands null to ImportFromJSON.
                m_localPlayerData.ImportFromJSON(MiniJSON.Json.Deserialize(localFileText) as Dictionary<string, object>);
            }
            catch (IOException ioe)
            {
                Debug.LogError("Failed to read playerData - " + ioe);
            }
        }
    }

    public void ResetPlayerData()
    {
        // Defaults come from the bundled PlayerData.json. When GetJSON yields null, the current
        // player data is kept and nothing is saved.
        Dictionary<string, object> playerJSON = GameUtil.GetJSON("Common/GameData/PlayerData.json", true);
        if (playerJSON != null)
        {
            m_localPlayerData = new PlayerDataDB();
            m_localPlayerData.ImportFromJSON(playerJSON);
            // Saving right away overwrites the per-server file so the reset survives a restart.
            SavePlayerData();
        }
    }

    /// <summary>
    /// Looks the essentials object up by name so a copy already in the scene is reused. Only when
    /// none exists is the GameEssentials prefab loaded from Resources and instantiated; a failure
    /// there is only logged.
    /// </summary>
    private void ensureEssentialsAreLoaded()
    {
        GameObject instance = GameObject.Find("uniqueGameEssentials");
        if (instance == null)
        {
            GameObject essentials = Resources.Load<GameObject>("GameEssentials");
            instance = GameUtil.InstantiateScale(essentials);
            if (instance == null)
            {
                Debug.LogError("No GameEssentials found!");
            }
        }
    }

    /// <summary>
    /// single static load function to load essential components if they can be found, doesn't necessarily
    /// need to be called for the game to run perfectly fine, but good to have anyway
    /// </summary>
    /// <param name="ge"></param>
    public void LoadGameEssentials(GameEssentials ge)
    {
        // Copies every component reference off the essentials object. Any that ge leaves null
        // stays null here, and its property then returns null.
        m_audioMixer = ge.AudioMixer;
        m_defaultMusicPlayer = ge.MusicPlayer;
        m_defaultSfxPlayer = ge.SfxPlayer;
        m_networkManager = ge.NetworkManager;
        m_filePatcher = ge.FilePatcher;
        m_cardLoader = ge.CardLoader;
        m_transitionManager = ge.TransitionManager;
        m_prefabFactory = ge.PrefabFactory;
        m_gestureDetector = ge.GestureDetector;
        m_keyDetector = ge.KeyDetector;
        m_eventSystem = ge.EventSystem;
        m_dropdownConsole = ge.DropdownConsole;
        m_versionNumber = ge.VersionNumber;
        m_cardRenderFarm = ge.CardRenderFarm;
        m_tutorialManager = ge.TutorialManager;
    }

    public void LoadGameData()
    {
        // The file patcher only arrives through LoadGameEssentials. Calling this earlier logs an
        // error and loads nothing, and because the flag stays false a later call will still load.
        if (null == m_filePatcher)
        {
            Debug.LogError("Can not load game data because file patcher is not initialized yet");
        }
        else
        {
            if (!m_gameDataLoaded)
            {
                // Only the Common folder is read, and text always comes from the English strings
                // file.
                string language = "Common";
                string gameDataPath = language + "/GameData";
                string playerUnitsRawText = m_filePatcher.LoadStringFromFile(gameDataPath + "/PlayerUnits.txt");
                string enemyUnitsRawText = m_filePatcher.LoadStringFromFile(gameDataPath + "/EnemyUnits.txt");
                string abilitiesRawText = m_filePatcher.LoadStringFromFile(gameDataPath + "/AbilityTable.txt");
                string evoRawText = m_filePatcher.LoadStringFromFile(gameDataPath + "/Evolutions.json");
                string gameConstantsRawText = m_filePatcher.LoadStringFromFile(gameDataPath + "/GameConstants.json");
                string playerRanksRawText = m_filePatcher.LoadStringFromFile(gameDataPath + "/PlayerRanks.json");
                string boosterPacksRawText = m_filePatcher.LoadStringFromFile(gameDataPath + "/BoosterPacks.json");
                string storeRawText = m_filePatcher.LoadStringFromFile(gameDataPath + "/Store.json");
                string iapRawText = m_filePatcher.LoadStringFromFile(gameDataPath + "/InAppPurchases.json");
                string allDungeonsRawText = m_filePatcher.LoadStringFromFile(gameDataPath + "/Dungeons.json");
                string eventsScheduleRawText = m_filePatcher.LoadStringFromFile(gameDataPath + "/EventsSchedule.json");
                string textRawText = m_filePatcher.LoadStringFromFile(language + "/Localizations/TextStrings_en.txt");

                // The player and enemy tables are both passed to the same LoadUnits call, one
                // after the other.
                DataLibrary.Instance.LoadUnits(playerUnitsRawText);
                DataLibrary.Instance.LoadUnits(enemyUnitsRawText);
                DataLibrary.Instance.LoadAbilities(abilitiesRawText);
                DataLibrary.Instance.LoadEvolutions(evoRawText);
                DataLibrary.Instance.LoadGameConstants(gameConstantsRawText);
                DataLibrary.Instance.LoadPlayerRanks(playerRanksRawText);
                DataLibrary.Instance.LoadBoosterPacks(boosterPacksRawText);
                DataLibrary.Instance.LoadStoreItems(storeRawText);
                DataLibrary.Instance.LoadIAPItems(iapRawText);
                DataLibrary.Instance.LoadAllDungeons(allDungeonsRawText);
                DataLibrary.Instance.LoadEventsSchedule(eventsScheduleRawText);
                Localization.Instance.LoadText(textRawText);

                // Runs after the store and in-app purchase tables are loaded. The flag is set only
                // once every load call has returned, so an exception partway through leaves it
                // false.
                DataLibrary.Instance.InitializeStoreAssets();
                m_gameDataLoaded = true;
            }
        }
    }
    
    public PlayerDataDB LocalPlayerData
    {
        get
        {
            return m_localPlayerData;
        }
    }

    public AudioMixer AudioMixer
    {
        get
        {
            return m_audioMixer; 
        }
    }

    public SharedMusicPlayer DefaultMusicPlayer
    {
        get
        {
            return m_defaultMusicPlayer;
        }
    }

    public SfxPlayer DefaultSfxPlayer
    {
        get
        {
            return m_defaultSfxPlayer;
        }
    }

    public YahooNetworkManager NetworkManager
    {
        get
        {
            return m_networkManager; 
        }
    }

    public FilePatcher FilePatcher
    {
        get
        {
            return m_filePatcher;
        }
    }

    public CardLoader CardLoader
    {
        get
        {
            return m_cardLoader;
        }
    }

    public TransitionManager TransitionManager
    {
        get
        {
            return m_transitionManager;
        }
    }
    
    public PrefabFactory PrefabFactory
    {
        get
        {
            return m_prefabFactory;
        }
    }

    public GestureDetector GestureDetector
    {
        get
        {
            return m_gestureDetector;
        }
    }

    public KeyDetector KeyDetector
    {
        get
        {
            return m_keyDetector;
        }
    }

    public EventSystem EventSystem
    {
        get
        {
            return m_eventSystem;
        }
    }
    
    public DropdownConsole DropdownConsole
    {
        get
        {
            return m_dropdownConsole;
        }
    }

    public VersionNumber VersionNumber
    {
        get
        {
            return m_versionNumber;
        }
    }

    public CardRenderFarm CardRenderFarm
    {
        get
        {
            return m_cardRenderFarm;
        }
    }

    public TutorialManager TutorialManager
    {
        get
        {
            return m_tutorialManager;
        }
    }

    /// <summary>
    /// Loads synchronously and non-additively with a request any content accepts. The root type
    /// defaults to the base type, and a null soft type matches every SoftType.
    /// </summary>
    public void LoadSceneContent(string sceneName, StateParameters parameters)
    {
        LoadSceneContentEx(sceneName, false, false, null, null, parameters, null);
    }

    public void LoadSceneContent(string sceneName, System.Type rootType, string softType, StateParameters parameters)
    {
        LoadSceneContentEx(sceneName, false, false, rootType, softType, parameters, null);
    }

    /// <summary>
    /// Queues the request before starting the load, so it is already listed when the new scene's
    /// content wakes and calls ContentLoaded.
    /// </summary>
    public void LoadSceneContentEx(string sceneName, bool additive, bool asyncly, System.Type rootType, string softType, StateParameters parameters, ContentLoadedDelegate loadDelegate)
    {
        // validate the content root type so that its a state behavior (this is used in the state manager for a possible state type)
        System.Type requiredParent = typeof(LoadableSceneContent);
        // A null root type becomes LoadableSceneContent itself, which every content type
        // satisfies.
        if (null == rootType)
        {
            rootType = requiredParent;
        }

        // A type outside the LoadableSceneContent hierarchy is logged and not queued, but the
        // scene is still loaded. Its content then initializes as unrequested content unless an
        // older queued request matches it.
        if (rootType.Equals(requiredParent) || rootType.IsSubclassOf(requiredParent))
        {
            LoadRequest req;
            req.contentDelegate = loadDelegate;
            req.rootType = rootType;
            req.softType = softType;
            req.parameters = parameters;
            m_loadRequests.Add(req);
        }
        else
        {
            Debug.LogError("Invalid type given for scene content root - " + rootType);
        }

        // bonus points, these can be loading async
        if (!asyncly)
        {
            if (!additive)
            {
                Application.LoadLevel(sceneName);
            }
            else
            {
                Application.LoadLevelAdditive(sceneName);
            }
        }
        else
        {
            // set the parameters object's async object
            if (!additive)
            {
                parameters.AsyncOperation = Application.LoadLevelAsync(sceneName);
            }
            else
            {
                parameters.AsyncOperation = Application.LoadLevelAdditiveAsync(sceneName);
            }
        }
    }

    /// <summary>
    /// Matching walks the queue from oldest to newest. It takes the first request whose root type
    /// is the content's type or a base of it, and whose soft type is null or equal to the content's
    /// SoftType. Example: with requests [LoadableSceneContent/null, X/shop] queued, any content
    /// takes the first one.
    /// </summary>
    public void ContentLoaded(LoadableSceneContent content)
    {
        bool foundRequest = false;
        System.Type contentType = content.GetType();
        for (int i = 0; i < m_loadRequests.Count; ++i)
        {
            LoadRequest req = m_loadRequests[i];
            System.Type reqType = req.rootType;
            if (null != reqType)
            {
                if (contentType.Equals(reqType) || contentType.IsSubclassOf(reqType))
                {
                    if (null == req.softType || req.softType.Equals(content.SoftType))
                    {
                        foundRequest = true;
                        // Removal happens only right before the break, so the loop never reads a
                        // shifted index.
                        m_loadRequests.RemoveAt(i);

                        // Sprites and localized strings are loaded before Initialize, so the
                        // content starts with its visuals in place. The callback then runs on
                        // initialized content, and the transition manager hears last.
                        DoScaledLoad(content);
                        GameUtil.LoadLocalizedStrings(content.gameObject);
                        content.Initialize(req.parameters);

                        if (null != req.contentDelegate)
                        {
                            req.contentDelegate(content);
                        }

                        m_transitionManager.OnStateLoaded(content);
                        break;
                    }
                }
            }
        }

        // if we didn't find a request to load the content, maybe it is in the scene, just call initialize
        if (!foundRequest)
        {
            DoScaledLoad(content);
            GameUtil.LoadLocalizedStrings(content.gameObject);
            content.Initialize(null);
            m_transitionManager.OnStateLoaded(content);
        }
    }

    /// <summary>
    /// Visits every LoadSceneSprites under the content, inactive ones included. Each gets the
    /// UniqueId of the PrefabPath on its own object, or -1 when there is none.
    /// </summary>
    private void DoScaledLoad(LoadableSceneContent content)
    {
        LoadSceneSprites[] loaders = content.transform.gameObject.GetComponentsInChildren<LoadSceneSprites>(true);

        foreach (LoadSceneSprites lss in loaders)
        {
            if (null != lss)
            {
                PrefabPath pp = lss.gameObject.GetComponent<PrefabPath>();
                int id = pp == null ? -1 : pp.UniqueId;
                lss.LoadSprites(id, true);
            }
        }
    }
}
