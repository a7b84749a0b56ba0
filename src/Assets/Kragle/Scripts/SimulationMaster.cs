/*
 * Runs one battle. SetPlayerParty and SetStoryActChapter store the inputs. PrepareSimulation then
 * builds a live, shadow and replay BattleSimulation from identical parameters, and loads the
 * environment, pooled effects, cards and Kragle scripts in a coroutine. StartSimulation picks the
 * music and pushes the intro state. Each frame, Update advances the visual tasks, starts queued
 * ones that became unblocked, and then updates the top of the state stack. RunCommand executes
 * commands and replays them on the shadow simulation to compare sync hashes. Simulation events
 * reach visual tasks before the current state, while board input goes straight to the current
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SimulationMaster : MonoBehaviour, IBattleSimulationListener, GameBoardListener
{
	private BattleSimulation m_battleSim;

	[SerializeField]
	private GameBoardVisual m_gameBoard;

	[SerializeField]
	private SpecialEffectFactory m_effectFactory;

	[SerializeField]
	private MinigameManager m_minigameManager;

	[SerializeField]
	private EnvironmentRoomMover m_environmentMover;

	[SerializeField]
	private CommonBattleAssets m_commonAssets;

	[SerializeField]
	private BattleUI m_battleUI;

	[SerializeField]
	private Transform m_cameraHolder;

	[SerializeField]
	private Camera m_camera;

	[SerializeField]
	private Camera m_uiEffectsCamera;

	[SerializeField]
	private BattleCardRenderFarm m_battleCardRenderFarm;

	[SerializeField]
	[Range(0.01f, 20f)]
	private float m_cardMoveSpeed = 1f;

	private BattleVisualizerKragleNodeFactory m_kragleNodeFactory;
	private BattleCheats m_cheats;

	/// <summary>
	/// States, with the top at the end of the list. Only the top receives updates, input and events
	/// that no task consumed.
	/// </summary>
	private List<SimulationStateBase> m_stateStack;

	/// <summary>
	/// Running tasks. A queued task moves here only when every running task agrees it can run
	/// alongside.
	/// </summary>
	private List<AbstractVisualTask> m_activeVisualTasks;
	/// <summary>
	/// Tasks waiting to start, in order. CheckVisualTaskQueue only ever examines the head.
	/// </summary>
	private List<AbstractVisualTask> m_queuedVisualTasks;

	private bool m_commandQueueingEnabled;

	private CommandArchiver m_commandArchiver;

	private BattleTutorialManager m_tutorialManager;

	private bool m_hideCommandQueueFeedback;

	/// <summary>
	/// Built from the same parameters as the live simulation. It is fed every accepted command
	/// through m_shadowCommandArchiver, so the two sync hashes can be compared.
	/// </summary>
	private BattleSimulation m_shadowBattleSimulation;
	private CommandArchiver m_shadowCommandArchiver;

	private BattleSimulation m_replayBattleSimulation;

	private float m_timerTotal;
	/// <summary>
	/// These two accumulate the frame time of running visual tasks whose profiled unit is on board
	/// 0 (player) or on any other board (enemy).
	/// </summary>
	private float m_timerEnemyActions;
	private float m_timerPlayerActions;
	private float m_timerPaused;
	private float m_timerATB;
	private string m_gameTimeText;

	/// <summary>
	/// Result of the previous hash comparison. A desync is logged only on the change from in sync
	/// to out of sync. Because the field starts false, a mismatch on the very first comparison is
	/// not logged.
	/// </summary>
	private bool m_wasInSync;

	private List<InventoryUnitDataDB> m_playerParty;
	/// <summary>
	/// Matched to party members by index. A null or shorter list leaves the remaining members
	/// without a preferred tile.
	/// </summary>
	private List<Vector2i?> m_preferredSpawnTiles;

	private DungeonStory m_dungeonStory;
	private InventoryUnitDataDB m_helperUnitData;

	private int m_act;
	private int m_chapter;
	private string m_tutorialId;
	private bool m_playerUndying;
	private bool m_shouldAutoRevive;

	private uint m_localPlayerIndex;


	private int m_nextGroupingId;

	/// <summary>
	/// Maps an ability id to the summed action-point cost of that ability's activations by player
	/// units. Keys are fixed at setup.
	/// </summary>
	private Dictionary<string, int> m_abilityChargeTracker;

	private IntroFadeBurstEffect m_introEffect;

	private int m_minigamesSeen;

	private float m_elapsedTimeSeconds;

	public BattleVisualizerKragleNodeFactory KragleNodeFactory
	{
		get
		{
			return this.m_kragleNodeFactory;
		}
	}

	public BattleCheats Cheats
	{
		get
		{
			return this.m_cheats;
		}
	}

	public BattleSimulation BattleSimulation
	{
		get
		{
			return this.m_battleSim;
		}
	}

	public BattleSimulation ShadowSimulation
	{
		get
		{
			return this.m_shadowBattleSimulation;
		}
	}

	public BattleSimulation ReplaySimulation
	{
		get
		{
			return this.m_replayBattleSimulation;
		}
	}

	public GameBoardVisual GameBoard
	{
		get
		{
			return this.m_gameBoard;
		}
	}

	public SpecialEffectFactory EffectFactory
	{
		get
		{
			return this.m_effectFactory;
		}
	}

	public MinigameManager MinigameManager
	{
		get
		{
			return this.m_minigameManager;
		}
	}

	public CommonBattleAssets BattleAssets
	{
		get
		{
			return this.m_commonAssets;
		}
	}

	public EnvironmentRoomMover EnvironmentController
	{
		get
		{
			return this.m_environmentMover;
		}
	}

	public BattleUI BattleUI
	{
		get
		{
			return this.m_battleUI;
		}
	}

	public Transform BattleCameraHolder
	{
		get
		{
			return this.m_cameraHolder;
		}
	}

	public Camera BattleCamera
	{
		get
		{
			return this.m_camera;
		}
	}

	public Camera UIEffectsCamera
	{
		get
		{
			return this.m_uiEffectsCamera;
		}
	}

	public BattleCardRenderFarm BattleCardRenderFarm
	{
		get
		{
			return this.m_battleCardRenderFarm;
		}
	}

	public float CardMoveSpeed
	{
		get
		{
			return this.m_cardMoveSpeed;
		}
	}

	public bool CommandQueueingEnabled
	{
		get
		{
			return this.m_commandQueueingEnabled;
		}
	}

	public uint LocalPlayerIndex
	{
		get
		{
			return this.m_localPlayerIndex;
		}
	}

	public CommandArchiver CommandArchiver
	{
		get
		{
			return this.m_commandArchiver;
		}
	}

	public BattleTutorialManager TutorialManager
	{
		get
		{
			return this.m_tutorialManager;
		}
	}

	public float DebugTimerPaused
	{
		get
		{
			return this.m_timerPaused;
		}
		set
		{
			this.m_timerPaused = value;
		}
	}

	public float DebugTimerATB
	{
		get
		{
			return this.m_timerATB;
		}
		set
		{
			this.m_timerATB = value;
		}
	}

	public float DebugTimerTotal
	{
		get
		{
			return this.m_timerTotal;
		}
		set
		{
			this.m_timerTotal = value;
		}
	}

	public float ElapsedTime
	{
		get
		{
			return this.m_elapsedTimeSeconds;
		}
	}

	/// <summary>
	/// Null when the stack is empty.
	/// </summary>
	public SimulationStateBase CurrentState
	{
		get
		{
			return (this.m_stateStack.Count <= 0) ? null : this.m_stateStack[this.m_stateStack.Count - 1];
		}
	}

	public bool HideCommandQueueFeedback
	{
		get
		{
			return this.m_hideCommandQueueFeedback;
		}
		set
		{
			this.m_hideCommandQueueFeedback = value;
		}
	}

	public string TutorialId
	{
		get
		{
			return this.m_tutorialId;
		}
		set
		{
			this.m_tutorialId = value;
		}
	}

	public bool PlayerUndying
	{
		get
		{
			return this.m_playerUndying;
		}
		set
		{
			this.m_playerUndying = value;
		}
	}

	public DungeonStory DungeonStory
	{
		get
		{
			return this.m_dungeonStory;
		}
	}

	/// <summary>
	/// This and DungeonChapter look up the act and chapter from SetStoryActChapter in the stored
	/// story, and return null when no story was set.
	/// </summary>
	public DungeonAct DungeonAct
	{
		get
		{
			return (this.m_dungeonStory != null) ? this.m_dungeonStory.GetAct(this.m_act) : null;
		}
	}

	public DungeonChapter DungeonChapter
	{
		get
		{
			return (this.m_dungeonStory != null) ? this.m_dungeonStory.GetActChapter(this.m_act, this.m_chapter) : null;
		}
	}

	public int MinigamesSeen
	{
		get
		{
			return this.m_minigamesSeen;
		}
		set
		{
			this.m_minigamesSeen = value;
		}
	}

	public bool ShouldAutoRevive
	{
		get
		{
			return this.m_shouldAutoRevive;
		}
		set
		{
			this.m_shouldAutoRevive = value;
		}
	}

	/// <summary>
	/// Hands this instance to the node factory, UI, effect factory and board so they can reach each
	/// other through it. The battle camera stays off until OnTransitionInStart. BattleCheats must
	/// sit on the same GameObject, because RunCommand reports sync state to it.
	/// </summary>
	private void Awake()
	{
		this.m_kragleNodeFactory = new BattleVisualizerKragleNodeFactory();
		this.m_kragleNodeFactory.SimulationMaster = this;
		this.m_cheats = base.GetComponent<BattleCheats>();

		this.m_battleUI.SimulationMaster = this;
		this.m_effectFactory.SimulationMaster = this;
		this.m_gameBoard.SimulationMaster = this;

		this.m_stateStack = new List<SimulationStateBase>();
		this.m_activeVisualTasks = new List<AbstractVisualTask>();
		this.m_queuedVisualTasks = new List<AbstractVisualTask>();
		this.m_commandQueueingEnabled = true;

		this.m_camera.enabled = false;
		this.m_tutorialId = null;

		this.m_shouldAutoRevive = false;

		this.m_abilityChargeTracker = new Dictionary<string, int>();
	}

	/// <summary>
	/// SetupSimulation runs synchronously first because the loading coroutine needs the tutorial
	/// manager and simulation it creates.
	/// </summary>
	public Coroutine PrepareSimulation()
	{
		this.SetupSimulation();
		return base.StartCoroutine(this.LoadSimulationAssets());
	}

	public void OnTransitionInStart()
	{
		this.m_camera.enabled = true;
	}

	private IEnumerator LoadSimulationAssets()
	{
		this.m_camera.transparencySortMode = TransparencySortMode.Orthographic;

		// When the intro is skipped, m_introEffect is left as it is, and StartSimulation passes
		// that value to the intro state.
		if (!this.m_tutorialManager.SkipIntro)
		{
			this.m_introEffect = this.m_effectFactory.CreateNewEffect<IntroFadeBurstEffect>("IntroFadeBurst");
			this.m_introEffect.transform.parent = this.m_gameBoard.transform;
			this.m_introEffect.transform.localPosition = new Vector3(0f, 0f, -2.5f);
		}

		// Load Environment
		string environment = "caveRoom";
		// Precedence: the cheap-scenery cheat wins, then the chapter's non-empty environment, then
		// the default.
		DungeonChapter chapterData = this.DungeonChapter;

		if (chapterData != null && !String.IsNullOrEmpty(chapterData.Environment))
		{
			environment = chapterData.Environment;
		}

		if (BattleCheats.ForceCheapScenery)
		{
			environment = "cheapRoom";
		}
		yield return this.m_environmentMover.LoadEnvironment(environment);

		// Pre-spawn distinct effect types up to the max number so they do not have to instantiate them when needed.
		yield return this.m_effectFactory.PrepopulateWithEffect<DamageNumberEffect>("DamageNumberEffect", 5);
		yield return this.m_effectFactory.PrepopulateWithEffect<APCollectEffect>("APCollectEffect", 5);

		// Preload Card
		yield return base.StartCoroutine(this.helperPreloadCards());

		yield return base.StartCoroutine(this.helperPreloadKragleScripts());
	}

	/// <summary>
	/// Spawns one card per frame for each unit on the player board and, when there are several
	/// boards, on board 1. Boards beyond index 1 are not preloaded here. Only enemy cards start
	/// their pre-spawn.
	/// </summary>
	private IEnumerator helperPreloadCards()
	{
		List<UnitInstance> allUnits = this.m_battleSim.ScriptHelpers.GetUnitsOnBoard(
			this.m_battleSim.PlayerBoard);

		if (this.m_battleSim.NumBoards > 1)
		{
			allUnits.AddRange(this.m_battleSim.ScriptHelpers.GetUnitsOnBoard(this.m_battleSim.GetBoard(1)));
		}

		int cardId = 0;
		while (cardId < allUnits.Count)
		{
			UnitInstance unitInstance = allUnits[cardId];

			this.m_gameBoard.SpawnCard(unitInstance.Id);

			UnitCard unitCard = this.m_gameBoard.GetUnitCard(unitInstance.Id);

			if (unitCard != null && !unitInstance.IsPlayerUnit)
			{
				unitCard.StartPreSpawn();
			}

			yield return null;
			cardId++;
		}

		yield return null;
		yield return null;
	}

	/// <summary>
	/// The core and visuals files are parsed independently. A missing file or parse error logs and
	/// drops only that set, and whatever parsed is still passed to the node factory, possibly as an
	/// empty list.
	/// </summary>
	private IEnumerator helperPreloadKragleScripts()
	{
		// Kragle codes
		string coreScripts = GameMaster.Instance.FilePatcher.LoadStringFromFile(
			"Common/GameData/KragleScriptsCore.txt");
		string visualsScripts = GameMaster.Instance.FilePatcher.LoadStringFromFile(
			"Common/GameData/KragleScriptsVisuals.txt");

		List<KragleModuleDefinition> modules = new List<KragleModuleDefinition>();

		// kragle scripts
		if (coreScripts != null)
		{
			KragleModuleParser.ErrorOutput parsingError;

			List<KragleModuleDefinition> coreModules = KragleModuleParser.ParseKragleModules(
				coreScripts, out parsingError);

			if (parsingError == null)
			{
				modules.AddRange(coreModules);
			}
			else
			{
				Debug.LogError(parsingError);
			}
		}
		else
		{
			Debug.LogError("Could not load core kragle scripts");
		}

		if (visualsScripts != null)
		{
			KragleModuleParser.ErrorOutput parsingError;

			List<KragleModuleDefinition> visualModules = KragleModuleParser.ParseKragleModules(
				visualsScripts, out parsingError);

			if (parsingError == null)
			{
				modules.AddRange(visualModules);
			}
			else
			{
				Debug.LogError(parsingError);
			}
		}
		else
		{
			Debug.LogError("Could not load visuals kragle scripts");
		}

		this.m_kragleNodeFactory.AddModules(modules);

		yield return null;
	}

	/// <summary>
	/// m_battleSim is only created by PrepareSimulation, so this refuses to run before that call.
	/// </summary>
	public void StartSimulation()
	{
		if (this.m_battleSim == null)
		{
			Debug.LogError("Cannot start, the simulation has not finished loading!");
			return;
		}
		this.m_elapsedTimeSeconds = 0f;

		// Swap music out for wave
		uint boardId = this.m_battleSim.ActiveBoardIndex;
		DungeonChapter chapter = this.DungeonChapter;

		// Active board n selects Battles[n - 1], and the check admits n up to Battles.Count.
		// Example: with board 2 active and three battles, Battles[1] is read.
		DungeonBattle battle = (chapter != null) && (boardId < chapter.Battles.Count + 1)
			? chapter.Battles[(int)boardId - 1]
			: null;

		// Boss music needs both an assigned boss clip and a boss wave. Otherwise the regular clip
		// plays.
		if ((this.m_commonAssets.BgMusicBoss != null) && (battle != null) && battle.IsBossWave)
		{
			GameMaster.Instance.DefaultMusicPlayer.TransitionToClip(
				this.m_commonAssets.BgMusicBoss, 1f);
		}
		else
		{
			GameMaster.Instance.DefaultMusicPlayer.TransitionToClip(
				this.m_commonAssets.BgMusic, 1f);
		}

		this.PushState(new SimulationStateIntro(this.m_introEffect));
	}

	/// <summary>
	/// Rebuilds every per-battle object. m_dungeonStory must be set beforehand, because its StoryId
	/// is read directly.
	/// </summary>
	private void SetupSimulation()
	{
		this.m_hideCommandQueueFeedback = false;

		this.m_commandArchiver = new CommandArchiver();
		this.m_shadowCommandArchiver = new CommandArchiver();

		this.m_abilityChargeTracker = new Dictionary<string, int>();

		this.m_tutorialManager = new BattleTutorialManager();
		this.m_tutorialManager.SimulationMaster = this;

		if (!String.IsNullOrEmpty(this.m_tutorialId))
		{
			this.m_tutorialManager.LoadTutorial(this.m_tutorialId);
		}

		this.m_battleUI.TutorialDialog.OnDialogDismissed += this.OnDialogDismissed;

		this.m_battleSim = new BattleSimulation();
		this.m_battleSim.Listener = this;

		this.m_gameBoard.Reset();
		this.m_gameBoard.BattleSimulation = this.m_battleSim;
		this.m_gameBoard.Listener = this;

		this.m_shouldAutoRevive = false;

		this.m_nextGroupingId = 1;

		this.m_minigameManager.SimulationMaster = this;

		// Without SetPlayerParty, party 0 from the local player's data is used.
		if (this.m_playerParty == null)
		{
			Debug.LogWarning(
				"No party specified, trying to use a default player party");
			this.m_playerParty = GameMaster.Instance.LocalPlayerData.GetPartyUnits(0);
		}

		DataLibrary dataLibrary = DataLibrary.Instance;

		BattleInitializationParams initParams = new BattleInitializationParams();
		initParams.DataLibrary = dataLibrary;
		initParams.StoryId = this.m_dungeonStory.StoryId;
		initParams.ActIndex = this.m_act;
		initParams.ChapterIndex = this.m_chapter;
		// This single seed goes into all three simulations below, so they start from the same
		// parameters.
		initParams.RNGSeed = UnityEngine.Random.Range(0, Int32.MaxValue);
		initParams.Player0Units = new List<BattleInitializationPlayerUnit>();

		for (int i = 0; i < this.m_playerParty.Count; i++)
		{
			InventoryUnitDataDB ud = this.m_playerParty[i];

			Vector2i? preferredTile = null;
			if (this.m_preferredSpawnTiles != null && i < this.m_preferredSpawnTiles.Count)
			{
				preferredTile = this.m_preferredSpawnTiles[i];
			}

			BattleInitializationPlayerUnit u = new BattleInitializationPlayerUnit();
			UnitMetaData unitMeta = dataLibrary.GetUnitMeta(ud.UnitMetaId);

			// Level is derived from total XP on the unit's curve and capped at the meta maximum.
			// Example: XP worth level 12 with MaxLevel 10 gives 10.
			uint unitLevel = GameConstants.CalculateUnitLevelFromTotalXp(ud.TotalXP, unitMeta.LevelCurveXp);
			uint max_level = MathUtil.Min(unitLevel, unitMeta.MaxLevel);

			u.UnitMetaId = ud.UnitMetaId;
			u.UnitLevel = max_level;
			u.Traits = new List<string>(ud.Traits);
			// The helper is recognised by reference identity with the object passed to
			// SetPlayerParty.
			u.Helper = (ud == this.m_helperUnitData);
			u.Shiny = ud.IsFoil;
			u.Undying = this.m_playerUndying;
			u.PreferredTile = preferredTile;
			initParams.Player0Units.Add(u);

			// Note which abilities are in this battle
			foreach (string abilityId in unitMeta.Abilities)
			{
				AbilityMetaData meta = dataLibrary.GetAbilityMeta(abilityId);
				if (meta != null && meta.HasActive)
				{
					// Every active ability starts at 0, so it is still reported if never used. An
					// ability shared by several units keeps a single key.
					this.m_abilityChargeTracker[meta.AbilityId] = 0;
				}
			}
		}

		this.m_battleSim.SetupBattle(initParams);

		this.m_shadowBattleSimulation = new BattleSimulation();
		this.m_shadowBattleSimulation.SetupBattle(initParams);

		this.m_replayBattleSimulation = new BattleSimulation();
		this.m_replayBattleSimulation.SetupBattle(initParams);

		this.m_localPlayerIndex = 0u;
		this.m_battleUI.SetActionPoints(this.m_battleSim.GetPlayer(this.m_localPlayerIndex).ActionPoints);
		this.m_battleUI.SetHitStreak(0, (Fx)0);

		// Update treats board 0 as the player's, so NumBoards - 1 counts the enemy waves. Example:
		// 4 boards show wave 0 of 3.
		if (this.m_battleSim.NumBoards > 1)
		{
			this.m_battleUI.SetWave(0, this.m_battleSim.NumBoards - 1);
			this.m_gameBoard.SwitchEnemyBoard(this.m_battleSim.ActiveBoardIndex);
		}

		this.m_battleUI.CheatToggleObject.SetActive(this.m_gameBoard.AllowClientCheating());

		Debug.Log("Hashes: " + this.m_battleSim.GetSyncHash() + ", " + this.m_shadowBattleSimulation.GetSyncHash());
	}

	private void OnDialogDismissed(int messageInstance)
	{
		this.m_tutorialManager.OnTutorialEvent("eventDialogDismissed");
	}

	public void OnBackButton()
	{
		OnSettings();
	}

	/// <summary>
	/// The old top is inactivated first. The new state then gets its references, is pushed, and
	/// receives OnAdded and OnActivated. A state already anywhere on the stack is logged and
	/// ignored.
	/// </summary>
	public void PushState(SimulationStateBase state)
	{
		if (!this.m_stateStack.Contains(state))
		{
			SimulationStateBase lastState = this.CurrentState;

			if (lastState != null)
			{
				lastState.OnInactivated();
			}

			state.SimulationMaster = this;
			state.BattleSimulation = this.m_battleSim;
			this.m_stateStack.Add(state);

			state.OnAdded();
			state.OnActivated();
		}
		else
		{
			Debug.LogError("State stack already contains state " + state);
		}
	}

	/// <summary>
	/// Only the top can be popped. It is inactivated, removed and sent OnRemoved before the state
	/// below it is reactivated.
	/// </summary>
	public void PopState(SimulationStateBase state)
	{
		if (state == this.CurrentState)
		{
			state.OnInactivated();
			this.m_stateStack.Remove(state);
			state.OnRemoved();

			SimulationStateBase lastState = this.CurrentState;

			if (lastState != null)
			{
				lastState.OnActivated();
			}
		}
		else
		{
			Debug.LogError("Could not pop state " + state + ", was not found at top of state stack");
		}
	}

	/// <summary>
	/// Returns the current value, then increments it, so the first id after setup is 1.
	/// </summary>
	public int CreateGroupingId()
	{
		return this.m_nextGroupingId++;
	}

	/// <summary>
	/// Returns whether the live simulation accepted the command. An accepted command is archived,
	/// then pushed to the shadow archiver, which is drained into the shadow simulation so both have
	/// run the same commands. The two hashes are then compared and the result goes to the cheats
	/// component.
	/// </summary>
	public bool RunCommand(ulong commandToken)
	{
		uint oldHash = this.m_battleSim.GetSyncHash().Value;
		bool result = this.m_battleSim.ExecuteCommand(commandToken);

		if (result)
		{
			uint newHash = this.m_battleSim.GetSyncHash().Value;

			this.m_commandArchiver.PushCommand(commandToken);

			if (this.m_shadowCommandArchiver != null)
			{
				this.m_shadowCommandArchiver.PushCommand(commandToken);

				if (this.m_shadowBattleSimulation != null)
				{
					ulong shadowToken;

					while (this.m_shadowCommandArchiver.TryPopCommand(false, out shadowToken))
					{
						this.m_shadowBattleSimulation.ExecuteCommand(shadowToken);
					}

					uint shadowNewHash = this.m_shadowBattleSimulation.GetSyncHash().Value;

					bool isInSync = (newHash == shadowNewHash);
					this.m_cheats.SetInSync(isInSync);

					if (!isInSync && this.m_wasInSync)
					{
						Debug.LogWarning("Simulations out of sync! " + newHash + " != " + shadowNewHash +
							" cmd " + commandToken);
					}

					this.m_wasInSync = isInSync;
				}
			}
		}
		else
		{
			uint newHash = this.m_battleSim.GetSyncHash().Value;

			// A rejected command is expected to leave the hash unchanged. If the hash changed, the
			// same command is run on the shadow simulation and its before and after hashes are
			// logged for comparison.
			if (oldHash != newHash)
			{
				Debug.LogError("No progress yet hash different! " + oldHash + " != " + newHash +
					" cmd " + commandToken);
				uint shadowHash0 = this.m_shadowBattleSimulation.GetSyncHash().Value;
				this.m_shadowBattleSimulation.ExecuteCommand(commandToken);
				uint shadowHash1 = this.m_shadowBattleSimulation.GetSyncHash().Value;
				Debug.Log("Shadow sim: " + shadowHash0 + " -> " + shadowHash1);
			}
		}

		return result;
	}

	/// <summary>
	/// Per frame: advance time, handle a pending auto-revive (which ends the frame early), update
	/// running tasks, start unblocked queued tasks, and then update the current state.
	/// </summary>
	private void Update()
	{
		this.m_elapsedTimeSeconds += Time.deltaTime;

		// The flag is consumed once, and the current state resumes through the same
		// BattleRewardContinue call that BattleContinueCB makes. A current state must exist.
		if (this.m_shouldAutoRevive)
		{
			this.m_shouldAutoRevive = false;
			this.CurrentState.BattleRewardContinue();
			return;
		}

		bool checkProperties = false;

		// Check flags
		for (int i = 0; i < this.m_activeVisualTasks.Count; i++)
		{
			AbstractVisualTask task = this.m_activeVisualTasks[i];

			if (task.Done)
			{
				// Stepping i back keeps the next task from being skipped. A task is removed only
				// when it is found Done at the start of its check.
				this.m_activeVisualTasks.RemoveAt(i);
				i--;
				checkProperties = true;
			}
			else
			{
				task.Update();

				// A task's frame time is charged by the board of its profiled unit. An id of 0, or
				// a unit missing from the simulation, counts for neither side.
				uint unitId = task.ProfiledUnitId;

				// is the active profile?
				if (unitId != 0)
				{
					UnitInstance unit = this.m_battleSim.GetUnit(unitId);

					// is in the battleSim
					if (unit != null)
					{
						if (unit.Board.BoardIndex == 0)
						{
							this.m_timerPlayerActions += Time.deltaTime;
						}
						else
						{
							this.m_timerEnemyActions += Time.deltaTime;
						}
					}
				}
			}
		}

		// Only a finishing task can unblock the queue, so the queue is rechecked just then.
		if (checkProperties)
		{
			// Check visuals
			this.CheckVisualTaskQueue();
			this.CheckVisualProperties();
		}

		SimulationStateBase currentState = this.CurrentState;

		if (currentState != null)
		{
			currentState.Update();
		}
	}

	public void SetBriefPauseTime(float pauseTime)
	{
		SimulationStateBattle battleState = this.CurrentState as SimulationStateBattle;

		if (battleState != null)
		{
			battleState.SetBriefPauseTime(pauseTime);
		}
	}

	public void SetCommandQueueingEnabled(bool enabled)
	{
		if (this.m_commandQueueingEnabled != enabled)
		{
			this.m_commandQueueingEnabled = enabled;

			SimulationStateBase currentState = this.CurrentState;

			if (currentState != null)
			{
				currentState.OnCommandQueueingEnabledChanged(enabled);
			}
		}
	}

	/// <summary>
	/// Produces MM:SS:hundredths. Example: 75.5 gives millis 7550, seconds 75 and minutes 1; after
	/// subtraction that is seconds 15 and millis 50, so "01:15:50".
	/// </summary>
	private string formatTimer(float time)
	{
		int millis = (int)(time * 100.0f);
		int seconds = (int)time;
		int minutes = (int)(time / 60.0f);

		seconds -= minutes * 60;
		millis -= (int)time * 100;

		// MM:SS:mil
		return "" + (minutes / 10) + (minutes % 10) + ":" + (seconds / 10) + ((seconds % 10)) +
			":" + (millis / 10) + ((millis % 10));
	}

	/// <summary>
	/// Blocked while anything is queued, or while any running task is marked blocking.
	/// </summary>
	public bool IsTaskBlocked()
	{
		if (this.m_queuedVisualTasks.Count > 0)
		{
			return true;
		}

		for (int i = 0; i < this.m_activeVisualTasks.Count; i++)
		{
			if (this.m_activeVisualTasks[i].Blocking)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Only an entry into an empty queue triggers an immediate check. Later entries wait behind the
	/// head, which is rechecked when a running task finishes.
	/// </summary>
	public void EnqueueVisualTask(AbstractVisualTask task)
	{
		task.SimulationMaster = this;
		this.m_queuedVisualTasks.Add(task);

		if (this.m_queuedVisualTasks.Count == 1)
		{
			this.CheckVisualTaskQueue();
		}
	}

	/// <summary>
	/// Keeps starting the head while every running task accepts it. It stops at the first refusal,
	/// so tasks start strictly in queue order.
	/// </summary>
	public void CheckVisualTaskQueue()
	{
		while (this.m_queuedVisualTasks.Count > 0)
		{
			AbstractVisualTask nextTask = this.m_queuedVisualTasks[0];
			bool canStart = true;

			for (int i = 0; i < this.m_activeVisualTasks.Count; i++)
			{
				AbstractVisualTask activeTask = this.m_activeVisualTasks[i];

				if (!activeTask.CanWorkAlongsideTask(nextTask))
				{
					canStart = false;
					break;
				}
			}

			if (canStart)
			{
				this.m_queuedVisualTasks.RemoveAt(0);
				this.m_activeVisualTasks.Add(nextTask);

				// The new task is the last entry, so only the tasks that were already running are
				// told about it, and they are told before it starts.
				for (int i = 0; i < this.m_activeVisualTasks.Count - 1; i++)
				{
					this.m_activeVisualTasks[i].AnotherTaskStarted(nextTask);
				}

				nextTask.Start();
				this.CheckVisualProperties();
			}
			else
			{
				break;
			}
		}
	}

	public void CheckVisualProperties()
	{
		bool attackFade = false;
		for (int i = 0; i < this.m_activeVisualTasks.Count; i++)
		{
			attackFade |= this.m_activeVisualTasks[i].AttackFade;
		}
		// NOTE: We no longer Fade the Attack Menu
	}

	/// <summary>
	/// The values are only stored and take effect at the next PrepareSimulation, as do the values
	/// from SetStoryActChapter.
	/// </summary>
	public void SetPlayerParty(List<InventoryUnitDataDB> playerParty, InventoryUnitDataDB helperUnitData,
		List<Vector2i?> preferredPlayerTiles)
	{
		this.m_playerParty = playerParty;
		this.m_helperUnitData = helperUnitData;
		this.m_preferredSpawnTiles = preferredPlayerTiles;
	}

	public void SetStoryActChapter(DungeonStory dungeonStory, int act, int chapter)
	{
		this.m_dungeonStory = dungeonStory;
		this.m_act = act;
		this.m_chapter = chapter;
	}

	private void OnTogglePause()
	{
		TogglePause();
	}

	public void TogglePause()
	{
		if (CurrentState != null)
		{
			CurrentState.TogglePause();
		}
	}

	/// <summary>
	/// Turns on the breather pause if it is off and disables board input. It then hands control to
	/// the battle root's "battleSettings" flow with non-victory parameters, and BattleContinueCB is
	/// the route back into the current state. A story, act and chapter must be set, since their
	/// fields are read directly.
	/// </summary>
	public void OnSettings()
	{
		if (CurrentState == null)
		{
			return;
		}

		if (!CurrentState.IsBreatherPaused())
		{
			CurrentState.ToggleBreatherPause();
		}

		this.GameBoard.SetInputEnabled(false);

		BattleRewardsParameters rewardParams = new BattleRewardsParameters();
		rewardParams.Victory = false;
		rewardParams.DungeonStoryId = this.DungeonStory.StoryId;
		rewardParams.DungeonActIndex = this.DungeonAct.ActIndex;
		rewardParams.DungeonChapter = this.DungeonChapter;
		rewardParams.ContinueDelegate = BattleContinueCB;
		rewardParams.TutorialId = this.m_tutorialId;
		rewardParams.Duration = this.ElapsedTime;

		ShellRoot root = LoadableSceneContent.GetLoadedScene<ShellRoot>();
		BattleRoot battleRoot = root as BattleRoot;
		battleRoot.FinishBattle("battleSettings", rewardParams);
	}

	private void BattleContinueCB()
	{
		SimulationStateBase currentState = this.CurrentState;
		if (currentState != null)
		{
			currentState.BattleRewardContinue();
		}
	}

	public void Cleanup()
	{
		this.m_gameBoard.Cleanup();
	}

	#region GameBoardListener implementation

	/// <summary>
	/// Each board callback is forwarded to the current state and dropped when the stack is empty.
	/// In that case interaction start returns false.
	/// </summary>
	public void OnFeedbackMessageDone()
	{
		SimulationStateBase currentState = this.CurrentState;
		if (currentState != null)
		{
			currentState.OnFeedbackMessageDone();
		}
	}

	public void OnGameBoardFeedbackMessage(string strMessage, BattleConstants.FeedbackType type)
	{
		SimulationStateBase currentState = this.CurrentState;
		if (currentState != null)
		{
			currentState.OnGameBoardFeedbackMessage(strMessage, type);
		}
	}

	public bool OnGameBoardUnitInteractionStarted(uint unitId)
	{
		SimulationStateBase currentState = this.CurrentState;
		if (currentState != null)
		{
			return currentState.OnGameBoardUnitInteractionStarted(unitId);
		}
		return false;
	}

	public void OnGameBoardUnitTapped(uint unitId)
	{
		SimulationStateBase currentState = this.CurrentState;
		if (currentState != null)
		{
			currentState.OnGameBoardUnitTapped(unitId);
		}
	}

	public void OnGameBoardUnitDragged(uint unitId, Vector2i targetTile)
	{
		SimulationStateBase currentState = this.CurrentState;
		if (currentState != null)
		{
			currentState.OnGameBoardUnitDragged(unitId, targetTile);
		}
	}

	public void OnGameBoardUnitPathed(uint unitId, List<Vector2i> movementPath)
	{
		SimulationStateBase currentState = this.CurrentState;
		if (currentState != null)
		{
			currentState.OnGameBoardUnitPathed(unitId, movementPath);
		}
	}

	public void OnGameBoardUnitAbility(uint unitId, uint abilityInstanceId)
	{
		SimulationStateBase currentState = this.CurrentState;
		if (currentState != null)
		{
			currentState.OnGameBoardUnitAbility(unitId, abilityInstanceId);
		}
	}

	public void OnGameBoardUnitDetails(uint unitId)
	{
		SimulationStateBase currentState = this.CurrentState;
		if (currentState != null)
		{
			currentState.OnGameBoardUnitDetails(unitId);
		}
	}

	public void OnGameBoardUnitBuffs(uint unitId)
	{
		SimulationStateBase currentState = this.CurrentState;
		if (currentState != null)
		{
			currentState.OnGameBoardUnitBuffs(unitId);
		}
	}

	public void OnGameBoardUnitInteractionEnded(uint unitId)
	{
		SimulationStateBase currentState = this.CurrentState;
		if (currentState != null)
		{
			currentState.OnGameBoardUnitInteractionEnded(unitId);
		}
	}

	#endregion

	#region IBattleSimulationListener implementation

	/// <summary>
	/// Command errors are only logged and reach neither tasks nor states. Every other event first
	/// updates the ability analytics. It is then offered to running tasks and then to queued tasks,
	/// and the first one returning true consumes it. Only events no task consumed reach the current
	/// state.
	/// </summary>
	public void OnBattleSimEvent(BattleEvent battleEvent)
	{
		if (battleEvent.EventType == BattleEvent.Type.CommandError)
		{
			Debug.Log("CommandError: " + battleEvent.CommandError_Error);
		}
		else
		{
			if (battleEvent.EventType == BattleEvent.Type.UnitAbilityActivated)
			{
				uint unitId = battleEvent.UnitAbilityActivated_UnitId;
				uint abilityInstanceId = battleEvent.UnitAbilityActivated_AbilityInstanceId;
				UnitInstance unit = this.m_battleSim.GetUnit(unitId);

				// Only player units' activations of abilities registered at setup are counted.
				if ((unit != null) && unit.IsPlayerUnit)
				{
					AbilityBase ability = unit.GetAbility<AbilityBase>(null, abilityInstanceId, 0);

					if ((ability != null) && this.m_abilityChargeTracker.ContainsKey(ability.MetaData.AbilityId))
					{
						this.m_abilityChargeTracker[ability.MetaData.AbilityId] +=
							(int)ability.MetaData.ActionPointCost;
					}
				}
			}
			else if (battleEvent.EventType == BattleEvent.Type.Finished)
			{
				// Sends each ability's share of all tracked action points as its own AbilityUsed
				// event. Example: costs 6 and 2 give 0.75 and 0.25. The total is raised to at
				// least 1, so a battle with no activations reports 0 for each ability instead of
				// dividing by zero.
				int totalCost = 0;

				foreach (int cost in m_abilityChargeTracker.Values)
				{
					totalCost += cost;
				}

				totalCost = Mathf.Max(totalCost, 1);

				foreach (KeyValuePair<string, int> pair in m_abilityChargeTracker)
				{
					float divideByCost = ((float)pair.Value) / ((float)totalCost);

					Dictionary<string, object> data = new Dictionary<string, object>();
					data.Add(pair.Key, divideByCost);
					SendAnalytic.Send("AbilityUsed", data);
				}
			}

			// Let's go
			bool handled = false;

			for (int i = 0; i < this.m_activeVisualTasks.Count && !handled; i++)
			{
				handled = this.m_activeVisualTasks[i].HandleBattleEvent(battleEvent);
			}

			for (int i = 0; i < this.m_queuedVisualTasks.Count && !handled; i++)
			{
				handled = this.m_queuedVisualTasks[i].HandleBattleEvent(battleEvent);
			}

			if (!handled)
			{
				SimulationStateBase currentState = this.CurrentState;
				if (currentState != null)
				{
					currentState.OnBattleSimEvent(battleEvent);
				}
			}
		}
	}

	#endregion
}
