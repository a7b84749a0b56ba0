/*
 * Keeps a persistent object whose named children host the shared game services. It resolves each
 * service component once on Awake and exposes it through read-only properties. After the lookups
 * it registers itself with GameMaster and applies the saved music and effect volumes through
 * GameMaster's default players.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GameEssentials : MonoBehaviour
{
    SharedMusicPlayer m_musicPlayer;
    public SharedMusicPlayer MusicPlayer { get { return m_musicPlayer; } }

    SfxPlayer m_sfxPlayer;
    public SfxPlayer SfxPlayer { get { return m_sfxPlayer; } }

    AudioMixer m_audioMixer;
    public AudioMixer AudioMixer { get { return m_audioMixer; } }

    YahooNetworkManager m_networkManager;
    public YahooNetworkManager NetworkManager { get { return m_networkManager; } }

    FilePatcher m_filePatcher;
    public FilePatcher FilePatcher { get { return m_filePatcher; } }

    CardLoader m_cardLoader;
    public CardLoader CardLoader { get { return m_cardLoader; } }

    TransitionManager m_transitionManager;
    public TransitionManager TransitionManager { get { return m_transitionManager; } }

    PrefabFactory m_prefabFactory;
    public PrefabFactory PrefabFactory { get { return m_prefabFactory; } }

    GestureDetector m_gestureDetector;
    public GestureDetector GestureDetector { get { return m_gestureDetector; } }

    KeyDetector m_keyDetector;
    public KeyDetector KeyDetector { get { return m_keyDetector; } }

    EventSystem m_eventSystem;
    public EventSystem EventSystem { get { return m_eventSystem; } }

    DropdownConsole m_dropdownConsole;
    public DropdownConsole DropdownConsole { get { return m_dropdownConsole; } }

    VersionNumber m_versionNumber;
    public VersionNumber VersionNumber { get { return m_versionNumber; } }

    CardRenderFarm m_cardRenderFarm;
    public CardRenderFarm CardRenderFarm { get { return m_cardRenderFarm; } }

    ResourceObjects m_resourceObjects;
    public ResourceObjects ResourceObjects { get { return m_resourceObjects; } }

    TutorialManager m_tutorialManager;
    public TutorialManager TutorialManager { get { return m_tutorialManager; } }

    private void Awake()
    {
        // Keeps this object and every child service alive across scene loads, so the references
        // cached below stay valid.
        DontDestroyOnLoad(gameObject);
        FirstTimeAwake();
    }

    /// <summary>
    /// Public and callable apart from Awake; calling it again repeats the lookups, the registration
    /// and the volume restore.
    /// </summary>
    public void FirstTimeAwake()
    {
        // Each lookup goes by exact child name; a missing or renamed child makes FindChild return
        // null, and the GetComponent call on it then throws, which stops the rest of this method.
        m_musicPlayer = transform.FindChild("MusicPlayer").GetComponent<SharedMusicPlayer>();
        m_sfxPlayer = transform.FindChild("SfxPlayer").GetComponent<SfxPlayer>();
        m_audioMixer = transform.FindChild("AudioMixer").GetComponent<AudioMixer>();
        m_networkManager = transform.FindChild("NetworkManager").GetComponent<YahooNetworkManager>();
        m_filePatcher = transform.FindChild("FilePatcher").GetComponent<FilePatcher>();
        m_cardLoader = transform.FindChild("CardLoader").GetComponent<CardLoader>();
        m_transitionManager = transform.FindChild("TransitionManager").GetComponent<TransitionManager>();
        m_prefabFactory = transform.FindChild("PrefabFactory").GetComponent<PrefabFactory>();
        m_gestureDetector = transform.FindChild("GestureDetector").GetComponent<GestureDetector>();
        // KeyDetector and EventSystem are both taken from the child named EventSystem.
        m_keyDetector = transform.FindChild("EventSystem").GetComponent<KeyDetector>();
        m_eventSystem = transform.FindChild("EventSystem").GetComponent<EventSystem>();
        m_dropdownConsole = transform.FindChild("DropdownConsole").GetComponent<DropdownConsole>();
        m_versionNumber = transform.FindChild("VersionNumber").GetComponent<VersionNumber>();
        m_cardRenderFarm = transform.FindChild("CardRenderFarm").GetComponent<CardRenderFarm>();
        m_resourceObjects = transform.FindChild("ResourceObjects").GetComponent<ResourceObjects>();
        m_tutorialManager = transform.FindChild("TutorialManager").GetComponent<TutorialManager>();

        // Registration comes only after every field is filled, so GameMaster receives this object
        // with its services already resolved.
        GameMaster gameMaster = GameMaster.Instance;
        gameMaster.LoadGameEssentials(this);
        Debug.Log("Resolution Code: " + PatchConfig.Instance.ResolutionCode + ", width: " + Screen.width);

        DataStore dataStore = DataStore.Instance;
        // Volumes stored under musicVol and sfxVol default to 1.0 when nothing has been saved, and
        // they are applied only after registration with GameMaster.
        gameMaster.DefaultMusicPlayer.MasterVolume = dataStore.Get<float>("musicVol", 1.0f);
        gameMaster.DefaultSfxPlayer.MasterVolume = dataStore.Get<float>("sfxVol", 1.0f);
    }

    // Use this for initialization
    void Start()
    {

    }
}
