/*
 * Holds one battle: its boards, players, a unit lookup, a seeded RNG and a stack of coroutine
 * tasks ordered by priority group. SetupBattle loads Kragle modules, allocates boards and players,
 * places units (player units on board 0, one enemy board per story battle) and activates board 1.
 * After that, outside code drives the battle through ExecuteCommand, which decodes a ulong token
 * and routes it either to a Try* validator or to Tick. A Try* validator passes work to the top
 * task and resumes it once through StepTask; Tick advances the player board and the active enemy
 * board. Results go to a single listener through the Fire* methods, each event stamped with the id
 * of the task most recently resumed. GetSyncHash folds the counters, boards, players, tasks and
 * RNG seed into one value so machines can compare states.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the state of a Battle. Outside world should interact via its public methods.
/// This class should be 100% deterministic, with all details about randomness and yields
/// captured in the facilities of this class.
/// </summary>
public class BattleSimulation
{
    /// <summary>
    /// Single receiver of every BattleEvent; while it is null, FireBattleEvent builds events and
    /// drops them.
    /// </summary>
    private IBattleSimulationListener m_listener;
    /// <summary>
    /// Next unit id to hand out; starts at 1 because SpawnUnit treats a tile whose UnitId is 0 as
    /// empty.
    /// </summary>
    private uint m_nextUnitId;
    /// <summary>
    /// Next task id, assigned and incremented in PushTask.
    /// </summary>
    private uint m_nextTaskId;
    /// <summary>
    /// Id of the task StepTask last resumed, or 0 after a step found the stack empty;
    /// FireBattleEvent copies it into every event's ParentTaskId.
    /// </summary>
    private uint m_currentTaskId;
    /// <summary>
    /// Index of the enemy board being fought; board 0 is always the player's, and Tick and
    /// GetOpposingBoard pair board 0 with this one.
    /// </summary>
    private uint m_activeBoardIndex;
    /// <summary>
    /// True only while StepTask is inside MoveNext for a step that allows AI tasks; reset to false
    /// straight after, so tasks can read it only during their own step.
    /// </summary>
    private bool m_allowAITasks;
    /// <summary>
    /// The allowAITasks value of the most recent StepTask call; Tick logs an error when it is
    /// false, and StepTask compares against it to detect a change.
    /// </summary>
    private bool m_ranAIStep;
    /// <summary>
    /// Re-entrancy flag for ExecuteCommand; a nested call throws instead of running.
    /// </summary>
    private bool m_executingCommand;
    /// <summary>
    /// Board 0 holds the player's units; boards 1..n hold enemies, one per story battle, or player
    /// 1's units in the two-board test setup.
    /// </summary>
    private BattleBoard[] m_boards;
    private BattlePlayer[] m_players;
    /// <summary>
    /// Maps unit id to instance for every spawned unit until RecycleUnit removes it.
    /// </summary>
    private Dictionary<uint, UnitInstance> m_unitMap;
    /// <summary>
    /// Bottom is index 0 and the top is the last element; PushTask keeps PriorityGroup
    /// non-decreasing from bottom to top.
    /// </summary>
    private List<TaskState> m_taskStack;
    private BattleRNG m_battleRNG;
    private AbilityFactory m_abilityFactory;
    private AbilitiesKragleNodeFactory m_abilityKragleFactory;
    private DataLibrary m_dataLibrary;
    private AceScripter m_scriptHelpers;

    /// <summary>
    /// Pool of emptied lists, keyed by element type, shared by GetRecycledList and RecycleList.
    /// </summary>
    private Dictionary<Type, List<IList>> m_recycledLists;

    public BattleSimulation()
    {
        m_listener = null;
        m_taskStack = new List<TaskState>();
        m_nextUnitId = 1;
        m_nextTaskId = 1;
        m_currentTaskId = 0;
        m_activeBoardIndex = 0;
        m_allowAITasks = false;
        m_ranAIStep = false;
        m_executingCommand = false;
        // Empty until SetupBattle allocates them, so GetBoard and GetPlayer return null before
        // setup.
        m_boards = new BattleBoard[0];
        m_players = new BattlePlayer[0];
        m_unitMap = new Dictionary<uint, UnitInstance>();
        m_battleRNG = new BattleRNG();
        m_dataLibrary = null;
        // The script helper keeps a reference back to this simulation.
        m_scriptHelpers = new AceScripter(this);
        m_recycledLists = new Dictionary<Type, List<IList>>();
        m_abilityFactory = new AbilityFactory();
        m_abilityKragleFactory = new AbilitiesKragleNodeFactory();
    }

    public IBattleSimulationListener Listener
    {
        get { return m_listener; }
        set { m_listener = value; }
    }

    /// <summary>
    /// The setter writes the index directly, with no validation and no NewActiveBoard event;
    /// SetActiveBoard is the checked path.
    /// </summary>
    public uint ActiveBoardIndex
    {
        get { return m_activeBoardIndex; }
        set { m_activeBoardIndex = value; }
    }

    public int NumBoards { get { return m_boards.Length; } }
    public int NumPlayers { get { return m_players.Length; } }
    public AceScripter ScriptHelpers { get { return m_scriptHelpers; } }
    public uint CurrentTaskId { get { return m_currentTaskId; } }
    /// <summary>
    /// Tasks read this during their own step; outside StepTask it is false.
    /// </summary>
    public bool AllowAITasks { get { return m_allowAITasks; } }
    public BattleRNG BattleRNG { get { return m_battleRNG; } }
    public AbilityFactory AbilityFactory { get { return m_abilityFactory; } }
    public AbilitiesKragleNodeFactory AbilityKragleFactory { get { return m_abilityKragleFactory; } }

    public DataLibrary DataLibrary
    {
        get { return m_dataLibrary; }
        set { m_dataLibrary = value; }
    }
    
    public bool RealTimeStarted
    {
        // Checks the bottom of the stack rather than the top, so it stays true while other tasks
        // run above the real-time phase.
        get { return m_taskStack.Count > 0 && m_taskStack[0].Task as BattleTaskPhaseRealTime != null; }
    }

    public BattleBoard PlayerBoard
    {
        // Board 0 always belongs to the player.
        get { return GetBoard(0); }
    }

    public BattleBoard EnemyBoard
    {
        // Resolves to the active board, or null while the active index is still 0.
        get { return GetOpposingBoard(0); }
    }

    public BattleBoard GetBoard(uint boardIndex)
    {
        // Indices are unsigned, so this single check covers every out-of-range value, and those
        // return null instead of throwing.
        if (boardIndex < m_boards.Length)
        {
            return m_boards[boardIndex];
        }
        return null;
    }

    public BattlePlayer GetPlayer(uint playerIndex)
    {
        if (playerIndex < m_players.Length)
        {
            return m_players[playerIndex];
        }
        return null;
    }

    /// <summary>
    /// Returns null for ids never issued (0 included) and for ids already removed by RecycleUnit.
    /// </summary>
    public UnitInstance GetUnit(uint unitId)
    {
        UnitInstance unitInstance = null;
        if (m_unitMap.TryGetValue(unitId, out unitInstance))
        {
            return unitInstance;
        }
        return null;
    }

    /// <summary>
    /// Only drops the id from the lookup; the board tile and the board's own unit tracking are not
    /// touched here.
    /// </summary>
    public void RecycleUnit(uint unitId)
    {
        if (m_unitMap.ContainsKey(unitId))
        {
            m_unitMap.Remove(unitId);
        }
    }

    /// <summary>
    /// Pops the most recently recycled list of type T and clears it again; with no pooled list it
    /// allocates a new list with capacity 20, so callers always get an empty list.
    /// </summary>
    public List<T> GetRecycledList<T>()
    {
        List<IList> recycleBin;
        if (m_recycledLists.TryGetValue(typeof(T), out recycleBin))
        {
            if (recycleBin.Count > 0)
            {
                IList theList = recycleBin[recycleBin.Count - 1];
                recycleBin.RemoveAt(recycleBin.Count - 1);
                theList.Clear();

                return theList as List<T>;
            }
        }
        return new List<T>(20);
    }

    /// <summary>
    /// Recycling the same list twice stores it twice, and two later GetRecycledList calls would
    /// then hand the same instance to both callers.
    /// </summary>
    public void RecycleList<T>(List<T> list)
    {
        list.Clear();

        List<IList> recycleBin;
        if (!m_recycledLists.TryGetValue(typeof(T), out recycleBin))
        {
            recycleBin = new List<IList>();
            m_recycledLists.Add(typeof(T), recycleBin);
        }
        recycleBin.Add(list);
    }

    /// <summary>
    /// Clears ids, boards, players, units, tasks and the data library, then fires a reset event;
    /// the RNG, the ability factories, the list pool and the AI/command flags keep their values,
    /// and SetupBattle reseeds the RNG.
    /// </summary>
    public void Reset()
    {
        m_nextUnitId = 1;
        m_nextTaskId = 1;
        m_currentTaskId = 0;
        m_activeBoardIndex = 0;
        m_boards = new BattleBoard[0];
        m_players = new BattlePlayer[0];
        m_unitMap.Clear();
        m_taskStack.Clear();
        m_dataLibrary = null;

        FireReset();
    }

    /// <summary>
    /// Returns false when the story, act or chapter is missing or when there are no enemies to
    /// spawn; a Kragle file that fails to load or parse is only logged, and setup carries on
    /// without its modules.
    /// </summary>
    public bool SetupBattle(BattleInitializationParams initParams)
    {
        // Setup RNG
        m_dataLibrary = initParams.DataLibrary;
        // The seed must be set before any spawning, because tile choice, attack timers and ability
        // charge all draw from this RNG; the same seed and parameters give the same layout.
        m_battleRNG.Seed = initParams.RNGSeed;
        
        // Parse kragle stuff, set up factory
        string coreString = GameMaster.Instance.FilePatcher.LoadStringFromFile("Common/GameData/KragleScriptsCore.txt");        
        string abilitiesString = GameMaster.Instance.FilePatcher.LoadStringFromFile("Common/GameData/KragleScriptsAbilities.txt");
        List<KragleModuleDefinition> allKragleModules = new List<KragleModuleDefinition>();
        
        // Each file is handled separately: a missing file or a parse error skips only that file's
        // modules.
        if (coreString != null)
        {
            KragleModuleParser.ErrorOutput coreOut;
            List<KragleModuleDefinition> modules = KragleModuleParser.ParseKragleModules(coreString, out coreOut);
            if (coreOut == null)
            {
                allKragleModules.AddRange(modules);
            }
            else
            {
                Debug.LogError(coreOut);
            }
        }
        else
        {
            Debug.LogError("Could not load core kragle scripts");
        }
        
        if (abilitiesString != null)
        {
            KragleModuleParser.ErrorOutput abilitiesOut;
            List<KragleModuleDefinition> modules = KragleModuleParser.ParseKragleModules(abilitiesString, out abilitiesOut);
            if (abilitiesOut == null)
            {
                allKragleModules.AddRange(modules);
            }
            else
            {
                Debug.LogError(abilitiesOut);
            }
        }
        else
        {
            Debug.LogError("Could not load visuals kragle scripts");
        }

        // Modules from both files reach the factory in one call, and the list may be empty if both
        // failed.
        m_abilityKragleFactory.AddModules(allKragleModules);

        // Create a story run
        if (!string.IsNullOrEmpty(initParams.StoryId))
        {
            DungeonStory storyData = m_dataLibrary.GetDungeonStory(initParams.StoryId);
            if (storyData == null)
            {
                Debug.LogError("Could not find story " + initParams.StoryId);
                return false;
            }

            DungeonAct actData = storyData.GetAct(initParams.ActIndex);
            if (actData == null)
            {
                Debug.LogError("Could not find act " + initParams.ActIndex + " in story " + initParams.StoryId);
                return false;
            }

            DungeonChapter chapterData = actData.GetChapter(initParams.ChapterIndex);
            if (chapterData == null)
            {
                Debug.LogError("Could not find chapter " + initParams.ChapterIndex + " in act " + initParams.ActIndex + " in story " + initParams.StoryId);
                return false;
            }

            List<DungeonBattle> battles = chapterData.Battles;

            // One board for the player plus one per battle; a chapter with 3 battles gives boards
            // 0..3, and battle i goes on board i + 1.
            int numBoards = battles.Count + 1;
            AllocateBoards(numBoards);
            AllocatePlayers(numBoards);

            for (int i = 0; i < numBoards; i++)
            {
                // Only player 0 is real; every enemy board's player is not.
                m_players[i].IsRealPlayer = i == 0;
                m_boards[i].Player = m_players[i];
            }

            SpawnPlayerUnitsOnBoard(initParams.Player0Units, 0);

            for (int i = 0; i < battles.Count; i++)
            {
                SpawnEnemiesOnBoard(storyData, actData, chapterData, battles[i], (uint)(1 + i));
            }
        }
        // Used for testing non-story boards (like AI test squads)
        else if (initParams.Player1Units != null)
        {
            // Test mode: a fixed pair of boards, both owned by real players.
            int numBoards = 2;

            AllocateBoards(numBoards);
            AllocatePlayers(numBoards);

            for( int i = 0; i < numBoards; i++ )
            {
                m_players[i].IsRealPlayer = true;
                m_boards[i].Player = m_players[i];
            }
            
            SpawnPlayerUnitsOnBoard(initParams.Player0Units, 0);
            SpawnPlayerUnitsOnBoard(initParams.Player1Units, 1);
        }
        else
        {
            Debug.LogError("No enemies to spawn!");
            return false;
        }

        // Board 0 is active after construction or Reset, so this fires a NewActiveBoard event. A
        // chapter with no battles leaves only board 0, and the call then reports a command error
        // and leaves board 0 active while setup still returns true.
        SetActiveBoard(1);
        
        return true;
    }

    /// <summary>
    /// Lists every tile row by row, then gives each spawn its preferred tile when that tile is
    /// still free, or else a random free tile. Each chosen tile is removed so no two units share
    /// one; once the board is full, remaining spawns are skipped with a warning. On a 3x3 board the
    /// tenth spawn gets the warning. Always returns true.
    /// </summary>
    private bool SpawnPlayerUnitsOnBoard(List<BattleInitializationPlayerUnit> spawns, uint boardIndex)
    {
        BattleBoard board = m_boards[boardIndex];
        List<Vector2i> possibleTiles = new List<Vector2i>();

        Vector2i boardSize = board.Size;

        for (int r = 0; r < boardSize.y; r++)
        {
            for (int c = 0; c < boardSize.x; c++)
            {
                possibleTiles.Add(new Vector2i(c, r));
            }
        }

        for (int i = 0; i < spawns.Count; i++)
        {
            BattleInitializationPlayerUnit spawn = spawns[i];

            if (possibleTiles.Count > 0)
            {
                // The random index is drawn before the preference is checked, so each placed spawn
                // uses exactly one RNG draw whether or not its preference wins, and later draws
                // stay aligned.
                int randomTileIdx = m_battleRNG.NextInt(possibleTiles.Count);
                if (spawn.PreferredTile != null)
                {
                    // IndexOf only finds the preferred tile while it is still in the free list, so
                    // a tile taken earlier falls back to the random pick.
                    int desiredTile = possibleTiles.IndexOf(spawn.PreferredTile.Value);
                    if (desiredTile >= 0)
                    {
                        randomTileIdx = desiredTile;
                    }
                }
                Vector2i tile = possibleTiles[randomTileIdx];
                possibleTiles.RemoveAt(randomTileIdx);

                UnitMetaData unitMeta = DataLibrary.GetUnitMeta(spawn.UnitMetaId);
                // Stats come from the unit level; the spawn entry then adds its traits and its
                // Shiny, Helper and Undying flags.
                UnitStatsCard stats = unitMeta.CreateStatsCardByUnitLevel(spawn.UnitLevel);
                stats.Traits.AddRange(spawn.Traits);
                stats.Shiny = spawn.Shiny;
                stats.Helper = spawn.Helper;
                stats.Undying = spawn.Undying;

                SpawnUnit(unitMeta, stats, boardIndex, tile);
            }
            else
            {
                Debug.LogWarning("No more valid tiles left to spawn player units on");
            }
        }

        return true;
    }

    /// <summary>
    /// For each spawn rule, sorts the free tiles into three preference buckets, then spends the
    /// rule's knapsack budget. It picks random affordable items and places each on a random tile
    /// from the best non-empty bucket. allTiles is shared by all rules of this battle, so a tile
    /// filled by one rule is gone for the next.
    /// </summary>
    private void SpawnEnemiesOnBoard(DungeonStory storyData, DungeonAct actData, DungeonChapter chapterData, DungeonBattle battle, uint boardIndex)
    {
        // The chapter's power level is raised to at least 1 before any stats card is built from
        // it.
        uint powerLevel = (uint)Mathf.Max(1, chapterData.PowerLevel);
        BattleBoard board = m_boards[boardIndex];
        Vector2i boardSize = board.Size;
        List<Vector2i> allTiles = new List<Vector2i>();

        // Cache off all possible tiles in a list
        for (int r = 0; r < boardSize.y; r++)
        {
            for (int c = 0; c < boardSize.x; c++)
            {
                allTiles.Add(new Vector2i(c, r));
            }
        }

        // Populate tile buckets
        // top Bucket: matches both column and row
        // middle bucket: matches row or column, but not both
        // bottom bucket: matches neither
        List<List<Vector2i>> tileBuckets = new List<List<Vector2i>>();
        tileBuckets.Add(new List<Vector2i>());
        tileBuckets.Add(new List<Vector2i>());
        tileBuckets.Add(new List<Vector2i>());

        // Buckets are rebuilt from allTiles for every rule, so each rule only sees tiles still
        // free.
        for (int i = 0; i < battle.SpawnRules.Count; i++)
        {
            UnitSpawnRule spawnRule = battle.SpawnRules[i];
            UnitSpawnKnapsack knapsack = storyData.GetKnapsack(spawnRule.KnapsackId);
            
            foreach (List<Vector2i> bucket in tileBuckets)
            {
                bucket.Clear();
            }

            foreach (Vector2i tile in allTiles)
            {
                // With preferred rows {0} and columns {1}, tile (1,0) goes to bucket 0, (2,0) and
                // (1,2) go to bucket 1, and (2,2) goes to bucket 2.
                bool matchesRow = spawnRule.PreferredSpawnRows.Contains(tile.y);
                bool matchesCol = spawnRule.PreferredSpawnCols.Contains(tile.x);

                if (matchesRow && matchesCol)
                {
                    tileBuckets[0].Add(tile);
                }
                else if (matchesRow || matchesCol)
                {
                    tileBuckets[1].Add(tile);
                }
                else
                {
                    tileBuckets[2].Add(tile);
                }
            }

            // A missing knapsack logs an error and skips only this rule; the buckets were already
            // rebuilt, but no tile is used.
            if (knapsack == null)
            {
                Debug.LogError("Story " + storyData.StoryId + " does not have knapsack '" + spawnRule.KnapsackId + "'");
            }
            else
            {
                int remainingPoints = spawnRule.KnapsackBudget;
                // Working copy, so dropping unaffordable items does not change the knapsack
                // itself.
                List<UnitSpawnKnapsackItem> possibleItems = new List<UnitSpawnKnapsackItem>(knapsack.Items);

                // Ends when nothing is affordable or the board is full. Items stay in the list
                // after being picked, so one item can spawn repeatedly. Budget 10 with costs 4 and
                // 7: picking 7 leaves 3 and drops both items; picking 4 leaves 6, drops 7, and a
                // second 4 leaves 2. An item costing 0 is never dropped, so its rule keeps
                // spawning until allTiles is empty.
                while (possibleItems.Count > 0 && allTiles.Count > 0)
                {
                    for (int t = 0; t < possibleItems.Count; t++)
                    {
                        if (possibleItems[t].KnapsackCost > remainingPoints)
                        {
                            // After RemoveAt, t is stepped back so the item that shifted into slot
                            // t is checked too.
                            possibleItems.RemoveAt(t);
                            t--;
                        }
                    }

                    if (possibleItems.Count > 0)
                    {
                        UnitSpawnKnapsackItem spawnItem = possibleItems[m_battleRNG.NextInt(possibleItems.Count)];
                        // Points are spent before the tile is chosen and before the metadata
                        // lookup, so an item with unknown metadata still uses up budget and a
                        // tile.
                        remainingPoints -= spawnItem.KnapsackCost;

                        List<Vector2i> bucketToUse = null;

                        for (int t = 0; t < tileBuckets.Count; t++)
                        {
                            if (tileBuckets[t].Count > 0)
                            {
                                bucketToUse = tileBuckets[t];
                                break;
                            }
                        }

                        if (bucketToUse == null)
                        {
                            break;
                        }

                        int randomTileIndex = m_battleRNG.NextInt(bucketToUse.Count);
                        Vector2i spawnLocation = bucketToUse[randomTileIndex];

                        // The tile leaves both its bucket and allTiles, keeping the rule's buckets
                        // and the shared free list consistent.
                        bucketToUse.Remove(spawnLocation);
                        allTiles.Remove(spawnLocation);

                        UnitMetaData unitMeta = DataLibrary.GetUnitMeta(spawnItem.UnitMetaId);
                        if (unitMeta != null)
                        {
                            // Enemy stats scale with the chapter power level and the item's
                            // strength tier; both are also recorded on the card.
                            UnitStatsCard stats = unitMeta.CreateStatsCardByPowerLevel(powerLevel, spawnItem.StrengthTier);

                            stats.UntieredPowerLevel = powerLevel;
                            stats.StrengthTier = spawnItem.StrengthTier;

                            SpawnUnit(unitMeta, stats, boardIndex, spawnLocation);
                        }
                        else
                        {
                            Debug.LogError("No metadata found for '" + spawnItem.UnitMetaId + "' referenced in knapsack '" + spawnRule.KnapsackId + "'");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Replaces any earlier boards; each board is 3x3, gets its array index as BoardIndex, and
    /// points back to this simulation.
    /// </summary>
    private void AllocateBoards(int numBoards)
    {
        m_boards = new BattleBoard[numBoards];
        for (int i = 0; i < numBoards; i++)
        {
            Vector2i size = new Vector2i(3, 3);
            m_boards[i] = new BattleBoard((uint)i, size);
            m_boards[i].BattleSimulation = this;
        }
    }

    /// <summary>
    /// Each player's PlayerIndex equals its array slot, which lets SetupBattle pair board i with
    /// player i.
    /// </summary>
    private void AllocatePlayers(int numPlayers)
    {
        m_players = new BattlePlayer[numPlayers];
        for (int i = 0; i < numPlayers; i++)
        {
            m_players[i] = new BattlePlayer();
            m_players[i].PlayerIndex = (uint)i;
            m_players[i].BattleSimulation = this;
        }
    }

    /// <summary>
    /// An invalid index reports a command error and returns false, leaving the active board
    /// unchanged. Setting the index that is already active returns true without firing an event.
    /// </summary>
    public bool SetActiveBoard(uint boardIndex)
    {
        if (ValidateBoardIndex(boardIndex))
        {
            uint oldActiveBoardIndex = m_activeBoardIndex;
            m_activeBoardIndex = boardIndex;

            if (oldActiveBoardIndex != boardIndex)
            {
                FireNewActiveBoard(boardIndex);
            }
            return true;
        }
        return false;
    }

    #region Spawning...don't use these functions for story stuff.

    /// <summary>
    /// Convenience overload that discards the spawned instance.
    /// </summary>
    public bool SpawnUnit(UnitMetaData metaData, UnitStatsCard statsCard, uint boardIndex, Vector2i position)
    {
        UnitInstance spawndUnit = null;
        return SpawnUnit(metaData, statsCard, boardIndex, position, out spawndUnit);
    }

    /// <summary>
    /// Checks, in order, the metadata, the board index, the bounds and that the tile is free. Each
    /// failure reports a command error and returns false with spawnedUnit null. On success the unit
    /// is fully registered before any event or notification goes out.
    /// </summary>
    public bool SpawnUnit(UnitMetaData metaData, UnitStatsCard statsCard, uint boardIndex, Vector2i position, out UnitInstance spawnedUnit)
    {
        spawnedUnit = null;
        if (metaData != null)
        {
            if (ValidateBoardIndex(boardIndex))
            {
                BattleBoard board = m_boards[boardIndex];
                if (ValidateBoardPosition(board, position))
                {
                    BoardTile tile = board.GetTile(position);
                    if (tile.UnitId == 0)
                    {
                        BattlePlayer owner = board.Player;

                        spawnedUnit = new UnitInstance();
                        spawnedUnit.MetaData = metaData;
                        spawnedUnit.Board = board;
                        spawnedUnit.Owner = owner;
                        spawnedUnit.Position = position;
                        // Post-increment: the first unit gets 1, the next 2, and so on; ids are
                        // not reused within a battle, even after RecycleUnit, until Reset restarts
                        // the counter.
                        spawnedUnit.Id = m_nextUnitId++;

                        // Copy over base stats
                        spawnedUnit.StatsCard = statsCard;

                        // Initial stat setup
                        spawnedUnit.CurrentHealth = statsCard.MaxHealthFinal;

                        // Randomize initial charge amount
                        spawnedUnit.AttackTimer = m_battleRNG.NextFx(Fx.Zero, BattleConstants.ATBMaxStartPct);

                        // Spawn abilities
                        // Only monsters get abilities
                        if (statsCard.StrengthTier != UnitStrengthTier.Trivial)
                        {
                            for (int i = 0; i < metaData.Abilities.Count; i++)
                            {
                                AbilityBase ability = AbilityFactory.CreateBattleAbility(metaData.Abilities[i]);
                                if (ability != null)
                                {
                                    spawnedUnit.AddAbility(ability);

                                    // Abilities without a charge time start full at Fx.One;
                                    // charge-time abilities on non-player units start at a random
                                    // charge, and player units keep whatever value
                                    // CreateBattleAbility gave.
                                    if (!ability.HasChargeTime)
                                    {
                                        ability.ChargeTimer = Fx.One;
                                    }
                                    else if (!spawnedUnit.IsPlayerUnit)
                                    {
                                        ability.ChargeTimer = m_battleRNG.NextFx(Fx.Zero, BattleConstants.AIAbilityInitialChargeMax);
                                    }
                                }
                            }
                        }

                        // Add traits
                        List<string> traits = statsCard.Traits;
                        // Unknown trait names and traits whose ability cannot be created are
                        // skipped without an error.
                        if (traits != null)
                        {
                            foreach (string traitName in traits)
                            {
                                TraitData trait = GameConstants.GetTrait(traitName);
                                if (trait != null)
                                {
                                    AbilityBase ability = AbilityFactory.CreateBattleAbility(trait.AbilityId);
                                    if (ability != null)
                                    {
                                        spawnedUnit.AddAbility(ability);
                                    }
                                }
                            }
                        }

                        // Hook position up to unit
                        tile.UnitId = spawnedUnit.Id;

                        // Hook up units to traversal structures
                        board.AddUnit(spawnedUnit.Id);

                        // Assign in the lookup table
                        m_unitMap.Add(spawnedUnit.Id, spawnedUnit);

                        // If real time hasn't started, we need to do this here
                        if (!RealTimeStarted)
                        {
                            PlayerUnitHorcrux horcrux = new PlayerUnitHorcrux();
                            horcrux.UnitId = spawnedUnit.Id;
                            horcrux.UnitMetaData = metaData;
                            horcrux.LastTilePosition = new TilePosition(position, boardIndex);
                            horcrux.StatsCard = statsCard;
                            board.UnitHorcruxes.Add(horcrux);
                        }

                        // Fire event
                        FireUnitSpawned(spawnedUnit.Id);

                        // Once real time is running, a unit spawned mid-battle gets OnArrive and
                        // is told which board it now faces.
                        if (RealTimeStarted)
                        {
                            spawnedUnit.OnArrive();
                            spawnedUnit.OnNewOpposingBoard(GetOpposingBoard(spawnedUnit.Board.BoardIndex).BoardIndex);
                        }

                        // Safe to assume that all our existing units care about a unit that we've just spawned.
                        UnitInstance unitCopy = spawnedUnit;    // Copy is necessary because using for the lambda directly will be accessed outside the scope of this function
                        // Every unit on the player board and on the active enemy board hears about
                        // the spawn, including the new unit when it sits on one of those boards.
                        NotifyAllUnitsOfEvent((UnitInstance unitInstance) =>
                        {
                            unitInstance.OnUnitSpawned(unitCopy);
                        });

                        return true;
                    }
                    else
                    {
                        // Occupied tiles are rejected; this and the null-metadata case report
                        // their errors here, while index and bounds failures report through the
                        // validation helpers.
                        FireCommandError("Position " + position.x + "," + position.y + " on board " + boardIndex + " is already occupied");
                    }
                }
            }
        }
        else
        {
            FireCommandError("Null metaData");
        }

        return false;
    }

    #endregion Spawning

    /// <summary>
    /// This Hash must be identical across multiplay machines if they are to be in sync.  
    /// </summary>
    /// <returns></returns>
    public SyncHash GetSyncHash()
    {
        // Adds the scalar counters and flags, then each board and each player in index order, the
        // unit count, the task count and each task from bottom to top, then the RNG seed and the
        // ability factory's hash.
        SyncHash hash = new SyncHash(0);

        hash += m_nextUnitId;
        hash += m_nextTaskId;
        hash += m_currentTaskId;
        hash += m_activeBoardIndex;
        hash += m_allowAITasks;
        hash += m_ranAIStep;
        hash += m_executingCommand;

        for (int i = 0; i < m_boards.Length; i++)
        {
            hash += m_boards[i].GetSyncHash();
        }

        for (int i = 0; i < m_players.Length; i++)
        {
            hash += m_players[i].GetSyncHash();
        }

        hash += m_unitMap.Count;

        hash += m_taskStack.Count;
        for (int i = 0; i < m_taskStack.Count; i++)
        {
            hash += m_taskStack[i].Task.GetSyncHash();
        }

        hash += (Fx)m_battleRNG.Seed;
        hash += m_abilityFactory.GetSyncHash();

        return hash;
    }

    /// <summary>
    /// Returns true only when the token parses and its command does something; a token that parses
    /// to a kind matched by none of the branches returns false.
    /// </summary>
    public bool ExecuteCommand(ulong commandToken)
    {
        // A command issued from inside a running command (for example from a listener callback)
        // throws rather than running nested.
        if (m_executingCommand)
        {
            Debug.LogError("ERROR - DO NOT EXECUTE A COMMAND WITHIN A COMMAND");
            throw new UnityException("FIX NOW");
        }

        m_executingCommand = true;
        bool commandParsedSuccessfully = false;

        CommandToken command;
        if (!CommandTokenUtil.TryParseCommandToken(commandToken, out command))
        {
            commandParsedSuccessfully = false;
        }
        else if (command == CommandToken.Nop)
        {
            commandParsedSuccessfully = true;
        }
        else if (command == CommandToken.Attack)
        {
            uint unitId;
            if (!CommandTokenUtil.TryParseAttackToken(commandToken, out unitId))
            {
                commandParsedSuccessfully = false;
            }
            else
            {
                commandParsedSuccessfully = TryUnitAttack(unitId);
            }
        }
        else if (command == CommandToken.Move)
        {
            uint unitId;
            List<Vector2i> path;
            if (!CommandTokenUtil.TryParseMoveToken(commandToken, out unitId, out path))
            {
                commandParsedSuccessfully = false;
            }
            else
            {
                commandParsedSuccessfully = TryUnitMoveAlongPath(unitId, path);
            }
        }
        else if (command == CommandToken.Ability)
        {
            uint unitId, abilityStageId;
            if (!CommandTokenUtil.TryParseAbilityToken(commandToken, out unitId, out abilityStageId))
            {
                commandParsedSuccessfully = false;
            }
            else
            {
                commandParsedSuccessfully = TryUnitAbility(unitId, abilityStageId);
            }
        }
        else if (command == CommandToken.Step)
        {
            uint numSteps;
            bool allowAITasks;
            if (!CommandTokenUtil.TryParseStepToken(commandToken, out numSteps, out allowAITasks))
            {
                commandParsedSuccessfully = false;
            }
            else
            {
                bool feedbackFired = false;
                // Runs up to numSteps steps and stops at the first step without progress. With
                // numSteps 5, if steps 1 and 2 progress and step 3 does not, the loop stops after
                // step 3 and returns true; a first step without progress returns false.
                for (int i = 0; i < numSteps; i++)
                {
                    bool taskDidSomething = StepTask(allowAITasks);
                    feedbackFired = feedbackFired || taskDidSomething;
                    if (taskDidSomething == false)
                    {
                        break;
                    }
                }
                commandParsedSuccessfully = feedbackFired;
            }
        }
        else if (command == CommandToken.Score)
        {
            uint unitId;
            TimingScore score;
            if (!CommandTokenUtil.TryParseScoreToken(commandToken, out unitId, out score))
            {
                commandParsedSuccessfully = false;
            }
            else
            {
                commandParsedSuccessfully = TryUnitAttackScore(unitId, score);
            }
        }
        else if (command == CommandToken.Revive)
        {
            commandParsedSuccessfully = TryRevive();
        }
        else if (command == CommandToken.Tick)
        {
            uint numTicks;
            if (!CommandTokenUtil.TryParseTickToken(commandToken, out numTicks))
            {
                commandParsedSuccessfully = false;
            }
            else
            {
                // Runs every tick, with no early exit; since Tick returns true, the result is true
                // for one or more ticks and false for zero.
                bool ticked = false;
                Fx tickDt = BattleConstants.TickDT;
                for (int i = 0; i < numTicks; ++i)
                {
                    bool thisTick = Tick(tickDt);
                    ticked = ticked || thisTick;
                }
                commandParsedSuccessfully = ticked;
            }
        }
        else if (command == CommandToken.Start)
        {
            // Succeeds only when the task stack is empty, because this path is not a revive.
            commandParsedSuccessfully = StartRealTime(false);
        }
        else if (command == CommandToken.Meter)
        {
            uint meterPoints;
            if (!CommandTokenUtil.TryParseMeterToken(commandToken, out meterPoints))
            {
                commandParsedSuccessfully = false;
            }
            else
            {
                // Raises player 0's super points to at least meterPoints and never lowers them: 3
                // with a meter of 5 becomes 5, while 7 stays 7.
                if (m_players[0].SuperPoints < (Fx)meterPoints)
                {
                    m_players[0].SuperPoints = (Fx)meterPoints;
                }
                commandParsedSuccessfully = true;
            }
        }

        // Cleared on every normal exit, so the next top-level command is accepted.
        m_executingCommand = false;

        return commandParsedSuccessfully;
    }

    /// <summary>
    /// Allowed on an empty stack, or during a revive with exactly one task left; on success the
    /// real-time phase is pushed and a RealTimeStarted event fires.
    /// </summary>
    private bool StartRealTime(bool fromRevive)
    {
        if (m_taskStack.Count == 0 || (m_taskStack.Count == 1 && fromRevive))
        {
            PushTask(new BattleTaskPhaseRealTime());
            FireRealTimeStarted(fromRevive);
            return true;
        }
        else
        {
            FireCommandError("Cannot begin RealTime, stuff is happening on the stack");
            return false;
        }
    }

    //only do in situations in which it is currently unknown whether a non-standard StartRealTime has been called
    //for example: Tutorial battle cannot start right away, needs chance to put things on the stack
    public void RestartRealTime(bool fromRevive)
    {
        // The result is discarded; a refusal shows up only as the command error event.
        StartRealTime(fromRevive);
    }

    /// <summary>
    /// Moves each side's action points toward MaxCharges by dt / TimePerChargeInSeconds and then
    /// ticks that board; with dt 0.1 and 2 seconds per charge, each tick adds 0.05. A non-positive
    /// time per charge leaves action points unchanged.
    /// </summary>
    private bool Tick(Fx dt)
    {
        // This only logs; the tick still goes ahead.
        if (!m_ranAIStep)
        {
            Debug.LogError("Did not give AI a chance to run!");
        }

        BattleBoard playerBoard = GetBoard(0);
        BattleBoard enemyBoard = GetBoard(m_activeBoardIndex);

        Fx maxCharges = BattleConstants.MaxCharges;
        Fx chargeDelta = Fx.Zero;
        if (BattleConstants.TimePerChargeInSeconds > Fx.Zero)
        {
            chargeDelta = dt / BattleConstants.TimePerChargeInSeconds;
        }

        if (playerBoard != null)
        {
            playerBoard.Player.ActionPoints = MathUtil.MoveTowards(playerBoard.Player.ActionPoints, maxCharges, chargeDelta);
            playerBoard.Tick(dt);
        }

        if (enemyBoard != null)
        {
            enemyBoard.Player.ActionPoints = MathUtil.MoveTowards(enemyBoard.Player.ActionPoints, maxCharges, chargeDelta);
            enemyBoard.Tick(dt);
        }

        return true;
    }

    /// <summary>
    /// Only while the real-time phase is the top task. The path is passed on unchecked here, and
    /// one StepTask(false) lets the phase act on it at once. An unknown unit returns false with no
    /// feedback.
    /// </summary>
    private bool TryUnitMoveAlongPath(uint unitId, List<Vector2i> path)
    {
        BattleTaskPhaseRealTime task = TopTask as BattleTaskPhaseRealTime;
        if (task != null)
        {
            UnitInstance unit = GetUnit(unitId);
            if (unit != null)
            {
                if (unit.CanMove)
                {
                    task.DoUnitMoveAlongPath(unitId, path);
                    StepTask(false);
                    return true;
                }
                else
                {
                    FireFeedbackMessage("strFeedbackCannotMove");
                }
            }
        }
        return false;
    }

    /// <summary>
    /// A unit that is unknown or not AttackReady fails with no feedback. The attacker chooses its
    /// own target on the opposing board, and feedback messages go only to player units.
    /// </summary>
    private bool TryUnitAttack(uint unitId)
    {
        BattleTaskPhaseRealTime task = TopTask as BattleTaskPhaseRealTime;
        if (task != null)
        {
            UnitInstance attacker = GetUnit(unitId);
            if (attacker != null && attacker.AttackReady)
            {
                if (attacker.CanAttack)
                {
                    UnitInstance defender = attacker.FindAttackTarget(GetOpposingBoard(attacker.Board.BoardIndex));
                    if (defender != null)
                    {
                        bool canAttack = true;
                        if (canAttack)
                        {
                            task.DoUnitAttack(attacker.Id, defender.Id);
                            StepTask(false);
                            return true;
                        }
                    }
                    else if (attacker.IsPlayerUnit)
                    {
                        FireFeedbackMessage("strFeedbackNoAttackTarget");
                    }
                }
                else if (attacker.IsPlayerUnit)
                {
                    FireFeedbackMessage("strFeedbackCannotAttack");
                }
            }
        }

        return false;    
    }

    /// <summary>
    /// Scores are accepted only while an attack-unit task is on top; unitId is not checked against
    /// that task here.
    /// </summary>
    private bool TryUnitAttackScore(uint unitId, TimingScore score)
    {
        BattleTaskAttackUnit task = TopTask as BattleTaskAttackUnit;
        if (task != null)
        {
            return task.SubmitTimingScore(score);
        }
        return false;
    }

    /// <summary>
    /// The ability is looked up by instance id on the unit. Non-player units skip the uses, streak
    /// and super point checks, while charge, paralysis and target are checked for every unit. On
    /// success casting starts and the stack is stepped once.
    /// </summary>
    private bool TryUnitAbility(uint unitId, uint abilityInstanceId)
    {
        BattleTaskPhaseRealTime task = TopTask as BattleTaskPhaseRealTime;
        if (task != null)
        {
            UnitInstance attacker = GetUnit(unitId);
            if (attacker != null)
            {
                AbilityBase ability = attacker.GetAbility<AbilityBase>(null, abilityInstanceId, 0);
                if (ability != null)
                {
                    // The ability's ActionPointCost is compared against the owner's SuperPoints,
                    // not its ActionPoints.
                    Fx superCost = Fx.FromInt((int)ability.ActionPointCost);
                    bool isParalyzed = !attacker.CanAbility;
                    bool hasEnoughUsesLeft = !attacker.IsPlayerUnit || ability.HasEnoughUsesToCast;
                    // The owner's hit streak is turned into a tier and compared with the ability's
                    // MinStreakReq.
                    int streakTier = BattleConstants.CalculateTierForHitStreak(attacker.Owner.HitStreak);
                    bool hasEnoughHitStreak = !attacker.IsPlayerUnit || streakTier >= ability.MetaData.MinStreakReq;
                    bool hasValidTarget = attacker.CanActivateAbility(ability);
                    bool hasEnoughSuperPoints = !attacker.IsPlayerUnit || superCost <= attacker.Owner.SuperPoints;
                    bool isChargeReady = ability.IsChargeReady;

                    if (hasEnoughUsesLeft && hasEnoughHitStreak && hasValidTarget && hasEnoughSuperPoints && isChargeReady && !isParalyzed)
                    {
                        attacker.StartCastingActiveAbility(abilityInstanceId);
                        StepTask(false);
                        return true;
                    }

                    // Only the first failing reason is reported, in this order: paralysis, uses,
                    // charge, super points, streak, target.
                    if (attacker.IsPlayerUnit)
                    {
                        if (isParalyzed)
                        {
                            FireFeedbackMessage("strFeedbackParalyzed");
                        }
                        else if (!hasEnoughUsesLeft)
                        {
                            FireFeedbackMessage("strFeedbackAbilityNoUses");
                        }
                        else if (!isChargeReady)
                        {
                            FireFeedbackMessage("strFeedbackAbilityNoCharge");
                        }
                        else if (!hasEnoughSuperPoints)
                        {
                            FireFeedbackMessage("strFeedbackAbilityNoSuper");
                        }
                        else if (!hasEnoughHitStreak)
                        {
                            FireFeedbackMessage("strFeedbackAbilityNoStreak");
                        }
                        else if (!hasValidTarget)
                        {
                            FireFeedbackMessage("strFeedbackAbilityNoTarget");
                        }
                    }
                }
            }
        }

        return false;
    }

    private bool TryRevive()
    {
        // A revive is only accepted while the game-end task is on top.
        BattleTaskGameEnd task = TopTask as BattleTaskGameEnd;
        if (task != null)
        {
            task.DoRevive();
            return true;
        }
        return false;    
    }

    /// <summary>
    /// Gives the task a fresh id and inserts it above every task with a lower or equal
    /// PriorityGroup but below the run of higher-group tasks at the top. Groups [0,1,3,3] plus a
    /// new 2: the scan passes both 3s, stops at 1 and inserts at index 2, giving [0,1,2,3,3]. The
    /// enumerator is taken now but advanced only by StepTask.
    /// </summary>
    public void PushTask(AbstractBattleTask task)
    {
        task.BattleSimulation = this;
        task.TaskId = m_nextTaskId;
        m_nextTaskId++;

        int taskInsertIndex = m_taskStack.Count;

        for (int i = m_taskStack.Count - 1; i >= 0; i--)
        {
            if (m_taskStack[i].Task.PriorityGroup > task.PriorityGroup)
            {
                taskInsertIndex = i;
            }
            else
            {
                break;
            }
        }

        m_taskStack.Insert(taskInsertIndex, new TaskState(task, task.RunTask()));
    }

    /// <summary>
    /// The top is the last list element; null when no task is pending.
    /// </summary>
    public AbstractBattleTask TopTask
    {
        get
        {
            if (m_taskStack.Count > 0)
            {
                return m_taskStack[m_taskStack.Count - 1].Task;
            }
            return null;
        }
    }

    /// <summary>
    /// Linear search from the bottom; returns null once a task has finished, since StepTask removes
    /// finished tasks.
    /// </summary>
    public AbstractBattleTask FindTaskById(uint taskId)
    {
        for (int i = 0; i < m_taskStack.Count; i++)
        {
            AbstractBattleTask task = m_taskStack[i].Task;
            if (task.TaskId == taskId)
            {
                return task;
            }
        }
        return null;
    }

    /// <summary>
    /// Resumes the top task by one MoveNext. The step counts as progress if the top task changed
    /// since the last step, the task yielded Progress, the task finished, or allowAITasks differs
    /// from the previous call.
    /// </summary>
    private bool StepTask(bool allowAITasks)
    {
        bool restartedAI = m_ranAIStep;
        m_ranAIStep = allowAITasks;

        // Example: after a call with true, a call with false sets this and reports progress even
        // if the task yields no Progress.
        bool sneakyAI = restartedAI != allowAITasks; // The thread might "miss" the opportunity to run AI so if this flag changes then we need to return progress

        // Start/resume tasks
        if (m_taskStack.Count > 0)
        {
            m_allowAITasks = allowAITasks;
            TaskState thisTask = m_taskStack[m_taskStack.Count - 1];
            uint oldTaskId = m_currentTaskId;
            // Set before MoveNext so events fired during the step carry this task's id.
            m_currentTaskId = thisTask.Task.TaskId;
            bool progressMade = false;
            progressMade |= (oldTaskId != m_currentTaskId);

            IEnumerator<BattleTaskProgress> thread = thisTask.Thread;
            if (thread.MoveNext())
            {
                progressMade |= (thread.Current == BattleTaskProgress.Progress);
            }
            else
            {
                progressMade = true;
                // Removal by value still finds this entry if the task pushed other tasks above
                // itself during MoveNext.
                m_taskStack.Remove(thisTask);
            }
            m_allowAITasks = false;

            progressMade |= sneakyAI;

            return progressMade;
        }

        // No tasks?  OK.
        m_currentTaskId = 0;
        return sneakyAI;
    }

    /// <summary>
    /// Ignores null units and units above 0 health. Deaths are batched: if a destroy-unit task is
    /// already anywhere on the stack, the id joins the first one found from the bottom; otherwise a
    /// new task is pushed.
    /// </summary>
    public void EnqueueDeadUnit(UnitInstance unit)
    {
        if (unit != null && unit.CurrentHealth <= 0)
        {
            BattleTaskDestroyUnit deadUnitTask = null;
            for (var i = 0; i < m_taskStack.Count; i++)
            {
                if (m_taskStack[i].Task as BattleTaskDestroyUnit != null)
                {
                    deadUnitTask = m_taskStack[i].Task as BattleTaskDestroyUnit;
                    break;
                }
            }

            if (deadUnitTask != null)
            {
                deadUnitTask.UnitIds.Add(unit.Id);
            }
            else
            {
                PushTask(new BattleTaskDestroyUnit(unit.Id));
            }
        }
    }

    /// <summary>
    /// Board 0 faces the active board, or null while the active index is 0; every other index faces
    /// board 0, which is null only before boards exist.
    /// </summary>
    public BattleBoard GetOpposingBoard(uint boardIndex)
    {
        if (boardIndex == 0) // Player
        {
            if (m_activeBoardIndex > 0) // Enemy, dummy
            {
                return GetBoard(m_activeBoardIndex);
            }
            return null; // Tutorial, no enemy board yet
        }
        // Enemy and dummy attack the player
        return GetBoard(0);
    }

    /// <summary>
    /// An attack is direct when attacker and defender share a column. Player units get the Critical
    /// timing function, which enables timing scores and super charge later, and everyone else gets
    /// Instant.
    /// </summary>
    public SkirmishParameters CalculateSkirmishParams(UnitInstance attacker, UnitInstance defender)
    {
        SkirmishParameters skirmishParams = new SkirmishParameters();

        skirmishParams.AttackerId = attacker.Id;
        skirmishParams.DefenderId = defender.Id;

        skirmishParams.IsDirectAttack = attacker.Position.x == defender.Position.x;

        skirmishParams.DamageType = attacker.UnitTypeFinal;
        skirmishParams.BaseDamage = attacker.AttackDamageFinal;
        skirmishParams.NumAttacks = attacker.NumAttacksFinal;

        skirmishParams.TypeEffectiveness = BattleConstants.GetTypeEffectiveness(attacker.UnitTypeFinal, defender.UnitTypeFinal);
        skirmishParams.HitStreak = attacker.Owner.HitStreak;

        skirmishParams.TimingFunction = attacker.IsPlayerUnit ? TimingFunction.Critical : TimingFunction.Instant;

        return skirmishParams;
    }

    /// <summary>
    /// Returns a percentage multiplier and updates the owner's hit streak and super points. Only
    /// attackers on board 0 using Critical timing change the streak or gain super points. With a
    /// crit multiplier of 50: Perfect gives 150 * 200 / 100 = 300, Good gives 150 * 100 / 100 =
    /// 150, and Miss gives 0. Any other non-Miss case returns 100.
    /// </summary>
    public uint CalculateAndAccumulateCriticalMultiplier(SkirmishParameters skirmishParams, TimingScore timingScore, uint critStreakSnapshot, bool allowedToDropCrit)
    {
        uint finalDamageMultiplier = 100; // Base

        UnitInstance attacker = GetUnit(skirmishParams.AttackerId);
        BattlePlayer attackingPlayer = attacker.Owner;
        uint hitStreak = attackingPlayer.HitStreak;

        uint scoreBonus = 100; // Base
        bool unitIsOnPlayerSide = attacker.Board.BoardIndex == 0;
        bool shouldDoSuperCharge = skirmishParams.TimingFunction == TimingFunction.Critical;
        Fx superPointsGained = 0;
        
        if (unitIsOnPlayerSide && shouldDoSuperCharge)
        {
            // The crit bonus comes from the streak snapshot passed in, not from the streak as
            // updated below.
            uint critMultiplier = BattleConstants.CalculateCriticalMultiplier(critStreakSnapshot);
            if (timingScore == TimingScore.Good || timingScore == TimingScore.Perfect)
            {
                superPointsGained = BattleConstants.SuperPointsGainedOnHit;

                // Increment by one for each successful score
                if (timingScore == TimingScore.Good)
                {
                    hitStreak += 1;
                    scoreBonus += critMultiplier;
                }
                else if (timingScore == TimingScore.Perfect)
                {
                    hitStreak += 2;

                    // Add a 100% multiplier to final damage if you hit a perfect
                    finalDamageMultiplier += 100;
                    scoreBonus += critMultiplier;
                    superPointsGained *= BattleConstants.SuperPointsMultiplierOnCrit;
                }

                // Clamp hit streak to six digits
                if (hitStreak > 999999)
                {
                    hitStreak = 999999;
                }

                // Tiered super points
                superPointsGained = superPointsGained * BattleConstants.CalculateSuperPointsMultiplierFromStreakTier(BattleConstants.CalculateTierForHitStreak(hitStreak));
            }
            else if (allowedToDropCrit) // A good or perfect does not break your streak - but a miss does.
            {
                // Knock off some combo
                hitStreak = (uint)((Fx)hitStreak * (Fx.One - BattleConstants.HitStreakMissPenalty));
            }
        }

        if (timingScore == TimingScore.Miss)
        {
            scoreBonus = 0;
        }

        // Calculate how many super points are applied to each unit
        Fx numSuperPoints = Fx.One / (BattleConstants.StandardUnitInterval_ForChargeSystem * attacker.StatsCard.ActionSpeedBase * (Fx)attacker.StatsCard.NumAttacksBase);

        // Subtract super points per missing unit (none missing when board is full)
        numSuperPoints = (Fx.One - BattleConstants.FewerUnitsSuperChargeTax * ((int)GameConstants.MaxPartySizeWithHelper - attacker.Board.Units.Count)) / attacker.Board.Units.Count;

        // Mutate the player
        attackingPlayer.HitStreak = hitStreak;
        // Super points are capped at MaxSuperPoints; attacks that gained nothing add 0.
        attackingPlayer.SuperPoints = MathUtil.Min(attackingPlayer.SuperPoints + superPointsGained * numSuperPoints, BattleConstants.MaxSuperPoints);

        // Integer division, so results round down to whole percent.
        uint totalMultiplier = (scoreBonus * finalDamageMultiplier) / 100;

        return totalMultiplier;
    }

    #region Private Validation Helpers

    /// <summary>
    /// Reports a command error as well as returning false, so callers need not report again.
    /// </summary>
    private bool ValidateBoardIndex(uint boardIndex)
    {
        if (boardIndex >= m_boards.Length)
        {
            FireCommandError("Invalid boardIndex " + boardIndex + ", numBoards is " + m_boards.Length);
            return false;
        }
        return true;
    }

    private bool ValidateBoardPosition(BattleBoard board, Vector2i position)
    {
        if (!board.IsWithinBounds(position))
        {
            FireCommandError("Position " + position.x + "," + position.y + " out of board bounds " + board.Size.x + "x" + board.Size.y );
            return false;
        }
        return true;
    }

    /// <summary>
    /// Throws a UnityException carrying msg when expr is false.
    /// </summary>
    private void Assert(bool expr,string msg)
    {
        if( expr == false )
        {
            throw new UnityException(msg);
        }
    }

    #endregion Private Validation Helpers

    #region Event Dispatching (Unicast-to-Multicast Conversion)



    /// <summary>
    /// Only the player board and the active enemy board are notified; units on inactive enemy
    /// boards hear nothing, and while the active index is 0 only board 0 is notified.
    /// </summary>
    public void NotifyAllUnitsOfEvent(BattleBoard.UnitNotifier unitNotifier)
    {
        BattleBoard playerBoard = PlayerBoard;
        if (playerBoard != null)
        {
            playerBoard.NotifyUnitsOfEvent(unitNotifier);
        }

        BattleBoard enemyBoard = EnemyBoard;
        if (enemyBoard != null)
        {
            enemyBoard.NotifyUnitsOfEvent(unitNotifier);
        }
    }

    /// <summary>
    /// Every real-time phase task on the stack is told, not just the top one.
    /// </summary>
    public void NotifyBossDeath(uint unitId)
    {
        for (int i = 0; i < m_taskStack.Count; i++)
        {
            var battleTaskPhaseRealTime = m_taskStack[i].Task as BattleTaskPhaseRealTime;
            if (battleTaskPhaseRealTime != null)
            {
                battleTaskPhaseRealTime.OnBossDeath();
            }
        }
    }

    #endregion Event Dispatching (Unicast-to-Multicast Conversion)

    #region Feedback and Action Events
    /// <summary>
    /// Each Fire* helper builds a new event, fills it through the matching Init* call and passes it
    /// to FireBattleEvent.
    /// </summary>
    public void FireCommandError(string error)
    {
        FireBattleEvent(CreateBattleEvent().InitCommandError(error));
    }

    public void FireFeedbackMessage(string strMessage)
    {
        FireBattleEvent(CreateBattleEvent().InitFeedbackMessage(strMessage));
    }

    public void FireReset()
    {
        FireBattleEvent(CreateBattleEvent().InitReset());
    }

    public void FireNewActiveTask(uint taskId)
    {
        FireBattleEvent(CreateBattleEvent().InitNewActiveTask(taskId));
    }

    public void FireNewActiveBoard(uint boardIndex)
    {
        FireBattleEvent(CreateBattleEvent().InitNewActiveBoard(boardIndex));
    }

    public void FireUnitSpawned(uint unitId)
    {
        FireBattleEvent(CreateBattleEvent().InitUnitSpawned(unitId));
    }

    public void FireRealTimeStarted(bool revived)
    {
        FireBattleEvent(CreateBattleEvent().InitRealTimeStarted(revived));
    }

    public void FireUnitMovedAlongPath(uint unitId, List<UnitMoveEvent> path)
    {
        FireBattleEvent(CreateBattleEvent().InitUnitMovedAlongPath(unitId, path));
    }

    public void FireUnitReady(uint unitId)
    {
        FireBattleEvent(CreateBattleEvent().InitUnitReady(unitId));
    }

    public void FireUnitAbilityCharged(uint unitId, uint abilityInstanceId)
    {
        FireBattleEvent(CreateBattleEvent().InitUnitAbilityCharged(unitId, abilityInstanceId));
    }

    public void FireUnitAbilityCastStarted(uint unitId, uint abilityInstanceId)
    {
        FireBattleEvent(CreateBattleEvent().InitUnitAbilityCastStarted(unitId, abilityInstanceId));
    }

    public void FireUnitAbilityCastEnded(uint unitId, uint abilityInstanceId)
    {
        FireBattleEvent(CreateBattleEvent().InitUnitAbilityCastEnded(unitId, abilityInstanceId));
    }

    public void FireUnitAbilityActivated(uint unitId, uint abilityInstanceId)
    {
        FireBattleEvent(CreateBattleEvent().InitUnitAbilityActivated(unitId, abilityInstanceId));
    }

    public void FireUnitAbilityEffect(uint unitId, uint abilityInstanceId, AbstractVisualTask suggestedVisualTask)
    {
        FireBattleEvent(CreateBattleEvent().InitUnitAbilityEffect(unitId, abilityInstanceId, suggestedVisualTask));
    }

    public void FireUnitAttackStarted(uint attackerId, uint defenderId, SkirmishParameters skirmishParameters)
    {
        FireBattleEvent(CreateBattleEvent().InitUnitAttackStarted(attackerId, defenderId, skirmishParameters));
    }

    public void FireUnitComboUpdated(TimingScore score, uint oldStreak, uint newStreak)
    {
        FireBattleEvent(CreateBattleEvent().InitUnitComboUpdated(score, oldStreak, newStreak));
    }

    public void FireUnitAttackEnded(uint attackerId, uint defenderId, SkirmishParameters skirmishParameters)
    {
        FireBattleEvent(CreateBattleEvent().InitUnitAttackEnded(attackerId, defenderId, skirmishParameters));
    }

    public void FireUnitTookDamage(uint unitId, DamagePacket damagePacket)
    {
        FireBattleEvent(CreateBattleEvent().InitUnitTookDamage(unitId, damagePacket));
    }

    public void FireUnitHealed(uint unitId, uint newHealth, uint healing)
    {
        FireBattleEvent(CreateBattleEvent().InitUnitHealed(unitId, newHealth, healing));
    }

    public void FireUnitHealthChanged(uint unitId, uint newHealth, uint newArmor, uint newBarrier)
    {
        FireBattleEvent(CreateBattleEvent().InitUnitHealthChanged(unitId, newHealth, newArmor, newBarrier));
    }

    public void FireUnitTransformed(uint unitId, UnitMetaData oldMetaData, UnitMetaData newMetaData)
    {
        FireBattleEvent(CreateBattleEvent().InitUnitTransformed(unitId, oldMetaData, newMetaData));
    }

    public void FireUnitElementChanged(uint unitId, DamageType newElement)
    {
        FireBattleEvent(CreateBattleEvent().InitUnitElementChanged(unitId, newElement));
    }

    public void FireUnitBuffChanged(uint unitId, bool hasBuff)
    {
        FireBattleEvent(CreateBattleEvent().InitUnitBuffChanged(unitId, hasBuff));
    }

    public void FireUnitsDied(List<uint> deadUnitIds, uint killerUnitId)
    {
        FireBattleEvent(CreateBattleEvent().InitUnitsDied(deadUnitIds, killerUnitId));
    }

    public void FireFinished(bool playerVictory)
    {
        FireBattleEvent(CreateBattleEvent().InitFinished(playerVictory));
    }

    public BattleEvent CreateBattleEvent()
    {
        // A new event for every call; nothing is pooled.
        return new BattleEvent();
    }

    public void FireBattleEvent(BattleEvent battleEvent)
    {
        // Events fired outside StepTask carry the id of the last task stepped, or 0 if the last
        // step found the stack empty.
        battleEvent.ParentTaskId = CurrentTaskId;
        if (m_listener != null) m_listener.OnBattleSimEvent(battleEvent);
    }

    #endregion Feedback and Action Events

    #region Helper Structs

    /// <summary>
    /// Pairs a task with the enumerator that runs it; as a struct it is stored by value, and
    /// List.Remove matches entries by comparing both fields.
    /// </summary>
    private struct TaskState
    {
        public AbstractBattleTask Task;
        public IEnumerator<BattleTaskProgress> Thread;

        public TaskState(AbstractBattleTask task, IEnumerator<BattleTaskProgress> thread)
        {
            Task = task;
            Thread = thread;
        }
    }

    #endregion Helper Structs
}
