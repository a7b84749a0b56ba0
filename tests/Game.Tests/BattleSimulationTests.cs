/*
 * Runs BattleSimulation directly, without a scene. Setup builds the start parameters, either a
 * mainStory chapter or explicit enemy and party lists, attaches the shared EventLog and starts the
 * battle; Run executes one command and then steps until no step is accepted; Fight plays a battle
 * until a Finished event is logged. The tests cover wave-by-wave victory, repeatable sync hashes,
 * the order of damage modifiers, deaths and game end, a scripted ability and a burning status.
 * m_log is read by Fight, so it has to be replaced before a second battle in the same test.
 */
using System.Collections.Generic;
using Xunit;

public class BattleSimulationTests
{
	/// <summary>
	/// Records events in arrival order; Find returns the earliest event of a type, or null.
	/// </summary>
	private class EventLog : IBattleSimulationListener
	{
		public List<BattleEvent> Events = new List<BattleEvent>();

		public void OnBattleSimEvent(BattleEvent battleEvent)
		{
			Events.Add(battleEvent);
		}

		public BattleEvent Find(BattleEvent.Type type)
		{
			return Events.Find(e => e.EventType == type);
		}
	}

	private EventLog m_log = new EventLog();

	public BattleSimulationTests()
	{
		GameWorld.Reset();
		GameMaster gm = GameMaster.Instance;
		gm.LoadGameData();
		gm.ResetPlayerData();
	}

	/// <summary>
	/// With enemies given, StoryId is null and only the lists define the battle; without a party,
	/// slot 0 of the local player is used, each unit levelled from its total XP on its meta's curve
	/// and placed freely.
	/// </summary>
	private BattleSimulation Setup(int chapter, int seed, List<BattleInitializationPlayerUnit> enemies = null, List<BattleInitializationPlayerUnit> party = null)
	{
		BattleInitializationParams initParams = new BattleInitializationParams();
		initParams.DataLibrary = DataLibrary.Instance;
		initParams.StoryId = enemies == null ? "mainStory" : null;
		initParams.ChapterIndex = chapter;
		initParams.RNGSeed = seed;
		initParams.Player1Units = enemies;
		initParams.Player0Units = party;
		if (party == null)
		{
			initParams.Player0Units = new List<BattleInitializationPlayerUnit>();
			foreach (InventoryUnitDataDB ud in GameMaster.Instance.LocalPlayerData.GetPartyUnits(0))
			{
				UnitMetaData meta = DataLibrary.Instance.GetUnitMeta(ud.UnitMetaId);
				initParams.Player0Units.Add(Unit(ud.UnitMetaId, GameConstants.CalculateUnitLevelFromTotalXp(ud.TotalXP, meta.LevelCurveXp), null));
			}
		}
		BattleSimulation sim = new BattleSimulation();
		sim.Listener = m_log;
		Assert.True(sim.SetupBattle(initParams));
		Assert.True(sim.ExecuteCommand(CommandTokenUtil.CreateStartToken()));
		return sim;
	}

	/// <summary>
	/// Traits start empty; a null tile leaves placement to the simulation.
	/// </summary>
	private static BattleInitializationPlayerUnit Unit(string metaId, uint level, Vector2i? tile)
	{
		BattleInitializationPlayerUnit u = new BattleInitializationPlayerUnit();
		u.UnitMetaId = metaId;
		u.UnitLevel = level;
		u.Traits = new List<string>();
		u.PreferredTile = tile;
		return u;
	}

	/// <summary>
	/// The command must be accepted; afterwards single steps run until one is refused.
	/// </summary>
	private static void Run(BattleSimulation sim, ulong command)
	{
		Assert.True(sim.ExecuteCommand(command));
		while (sim.ExecuteCommand(CommandTokenUtil.CreateStepToken(1, true)))
		{
		}
	}

	// Plays as a player would: ready units attack what is ahead or walk to an enemy's column; every hit is timed Good.
	private void Fight(BattleSimulation sim, List<uint> hashes)
	{
		// Bounded at 20000 rounds or until a Finished event is logged.
		for (int t = 0; t < 20000 && m_log.Find(BattleEvent.Type.Finished) == null; t++)
		{
			while (sim.ExecuteCommand(CommandTokenUtil.CreateStepToken(1, true)))
			{
			}
			// The sync hash is recorded after each drain, so equal seeds and commands must give
			// equal lists.
			hashes.Add(sim.GetSyncHash().Value);
			if (sim.TopTask is BattleTaskAttackUnit)
			{
				// A pending attack is always resolved with a Good score for index 0.
				Run(sim, CommandTokenUtil.CreateScoreToken(0, TimingScore.Good));
				continue;
			}
			// When no unit qualifies, the round just ticks once.
			ulong command = CommandTokenUtil.CreateTickToken(1);
			// Each qualifying unit overwrites command, so only the last one in board order acts
			// this round.
			foreach (uint unitId in sim.PlayerBoard.Units)
			{
				UnitInstance unit = sim.GetUnit(unitId);
				if (unit.AttackReady && unit.HasValidAttackTarget())
				{
					command = CommandTokenUtil.CreateAttackToken(unitId);
				}
				else if (unit.AttackReady && sim.EnemyBoard.UnitCount > 0)
				{
					int column = sim.GetUnit(sim.EnemyBoard.Units[0]).Position.x;
					List<Vector2i> path = new List<Vector2i>();
					// Path runs along the unit's row to the first enemy's column, inclusive: x 0
					// to column 2 gives (0,y), (1,y), (2,y); a unit already in that column gets
					// only its own tile.
					for (int x = unit.Position.x; x != column; x += column > x ? 1 : -1)
					{
						path.Add(new Vector2i(x, unit.Position.y));
					}
					path.Add(new Vector2i(column, unit.Position.y));
					// Moves only when every tile is empty on the player board or is the unit's own
					// tile.
					if (path.TrueForAll(tile => tile == unit.Position || sim.PlayerBoard.GetUnitIdOnTile(tile) == 0))
					{
						command = CommandTokenUtil.CreateMoveToken(unitId, path);
					}
				}
			}
			Run(sim, command);
		}
	}

	[Fact]
	public void ChapterBattleIsFoughtWaveByWaveToVictory()
	{
		BattleSimulation sim = Setup(0, 1234);
		// Chapter 0 yields three boards; boards 1 and 2 are checked as the enemy waves below.
		Assert.Equal(3, sim.NumBoards);
		uint firstWaveUnits = sim.GetBoard(1).UnitCount;

		Fight(sim, new List<uint>());

		Assert.True(m_log.Find(BattleEvent.Type.Finished).Finished_PlayerVictory);
		Assert.Equal(2u, sim.ActiveBoardIndex);
		Assert.Equal(0u, sim.GetBoard(1).UnitCount);
		Assert.Equal(0u, sim.GetBoard(2).UnitCount);
		Assert.True(sim.PlayerBoard.UnitCount > 0);
		// Every UnitDied id logged before the switch to board 2 is counted, and the total must
		// equal the first wave's starting size.
		int switched = m_log.Events.FindIndex(e => e.EventType == BattleEvent.Type.NewActiveBoard && e.NewActiveBoard_NewActiveBoardIndex == 2);
		List<uint> diedBeforeSwitch = new List<uint>();
		foreach (BattleEvent e in m_log.Events.GetRange(0, switched))
		{
			if (e.EventType == BattleEvent.Type.UnitDied)
			{
				diedBeforeSwitch.AddRange(e.UnitDied_UnitIds);
			}
		}
		Assert.Equal((int)firstWaveUnits, diedBeforeSwitch.Count);
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void SameSeedAndCommandsGiveTheSameSyncHashes()
	{
		List<uint> first = new List<uint>();
		Fight(Setup(0, 99), first);
		// A fresh log is needed, or Fight would see the earlier battle's Finished event and stop
		// at once.
		m_log = new EventLog();
		List<uint> second = new List<uint>();
		Fight(Setup(0, 99), second);
		m_log = new EventLog();
		List<uint> otherSeed = new List<uint>();
		Fight(Setup(0, 100), otherSeed);

		Assert.Equal(first, second);
		// A different seed must change at least one hash.
		Assert.NotEqual(first, otherSeed);
	}

	[Fact]
	public void AttackDamageFollowsTypeEffectivenessThenBarrierThenArmor()
	{
		List<BattleInitializationPlayerUnit> knights = new List<BattleInitializationPlayerUnit>();
		List<BattleInitializationPlayerUnit> goblins = new List<BattleInitializationPlayerUnit>();
		// One knight per column faces a goblin; column 0 gets "-2", columns 1 and 2 get "-1".
		for (int x = 0; x < 3; x++)
		{
			knights.Add(Unit("100", 1, new Vector2i(x, 0)));
			goblins.Add(Unit(x == 0 ? "-2" : "-1", 1, new Vector2i(x, 0)));
		}
		BattleSimulation sim = Setup(0, 5, goblins, knights);
		// Every ability is removed from every unit, so only the armor and barrier added below
		// change damage, and every attack timer is set to Fx.One.
		foreach (BattleBoard board in new[] { sim.PlayerBoard, sim.EnemyBoard })
		{
			foreach (uint unitId in board.Units)
			{
				UnitInstance unit = sim.GetUnit(unitId);
				foreach (AbilityBase ability in unit.Abilities.ToArray())
				{
					unit.RemoveAbility(ability);
				}
				unit.AttackTimer = Fx.One;
			}
		}
		UnitInstance[] defenders = new UnitInstance[3];
		for (int x = 0; x < 3; x++)
		{
			defenders[x] = sim.GetUnit(sim.EnemyBoard.GetUnitIdOnTile(new Vector2i(x, 0)));
		}
		AbilityKeywordArmor armor = sim.ScriptHelpers.CreateAbility<AbilityKeywordArmor>("Armor");
		armor.ArmorValue = (Fx)15;
		defenders[2].AddAbility(armor);
		AbilityKeywordBarrier barrier = sim.ScriptHelpers.CreateAbility<AbilityKeywordBarrier>("Barrier");
		barrier.BarrierValue = (Fx)10;
		defenders[2].AddAbility(barrier);

		for (int x = 0; x < 3; x++)
		{
			// Each knight, in column order, attacks and is scored Good.
			Run(sim, CommandTokenUtil.CreateAttackToken(sim.PlayerBoard.GetUnitIdOnTile(new Vector2i(x, 0))));
			Run(sim, CommandTokenUtil.CreateScoreToken(0, TimingScore.Good));
		}

		// Fire knights hit for 20: halved on fire, doubled on nature, then 10 barrier and 15 armor soak it up.
		Assert.Equal(30u - 10, defenders[0].CurrentHealth);
		Assert.Equal(60u - 40, defenders[1].CurrentHealth);
		Assert.Equal(60u - 15, defenders[2].CurrentHealth);
		// The hit used up the armor: its ability is gone and the stats card shows none.
		Assert.Null(defenders[2].GetAbility<AbilityKeywordArmor>());
		Assert.Equal(0u, defenders[2].StatsCard.ArmorAmount);
	}

	[Fact]
	public void KilledUnitLeavesItsTileAndTheLastKillEndsTheBattle()
	{
		List<BattleInitializationPlayerUnit> enemies = new List<BattleInitializationPlayerUnit>
		{
			Unit("106", 1, new Vector2i(0, 0)),
			Unit("106", 1, new Vector2i(0, 1)),
		};
		// One knight faces two "106" units stacked in column 0, rows 0 and 1.
		BattleSimulation sim = Setup(0, 5, enemies, new List<BattleInitializationPlayerUnit> { Unit("100", 1, new Vector2i(0, 0)) });
		UnitInstance knight = sim.GetUnit(sim.PlayerBoard.Units[0]);
		uint front = sim.EnemyBoard.GetUnitIdOnTile(new Vector2i(0, 0));

		knight.AttackTimer = Fx.One;
		Run(sim, CommandTokenUtil.CreateAttackToken(knight.Id));
		Run(sim, CommandTokenUtil.CreateScoreToken(0, TimingScore.Good));

		// Only the unit on the front tile dies; it leaves the simulation and its tile reads 0.
		Assert.Equal(new List<uint> { front }, m_log.Find(BattleEvent.Type.UnitDied).UnitDied_UnitIds);
		Assert.Null(sim.GetUnit(front));
		Assert.Equal(0u, sim.EnemyBoard.GetUnitIdOnTile(new Vector2i(0, 0)));
		Assert.Null(m_log.Find(BattleEvent.Type.Finished));

		knight.AttackTimer = Fx.One;
		Run(sim, CommandTokenUtil.CreateAttackToken(knight.Id));
		Run(sim, CommandTokenUtil.CreateScoreToken(0, TimingScore.Good));

		Assert.True(m_log.Find(BattleEvent.Type.Finished).Finished_PlayerVictory);
		Assert.IsType<BattleTaskGameEnd>(sim.TopTask);
		// Once the game has ended, further commands are refused.
		Assert.False(sim.ExecuteCommand(CommandTokenUtil.CreateAttackToken(knight.Id)));
	}

	[Fact]
	public void KragleScriptedAbilityDoesWhatItsModuleSays()
	{
		// A level 30 druid faces a single "106" unit in the same column.
		BattleSimulation sim = Setup(0, 5, new List<BattleInitializationPlayerUnit> { Unit("106", 1, new Vector2i(1, 0)) },
			new List<BattleInitializationPlayerUnit> { Unit("102", 30, new Vector2i(1, 0)) });
		UnitInstance druid = sim.GetUnit(sim.PlayerBoard.Units[0]);
		AbilityBase mend = druid.Abilities.Find(a => a.MetaData.AbilityId == "Mend");
		Assert.IsType<AbilityKragleScript>(mend);
		druid.CurrentHealth = 50;
		// Ticks for up to 400 until Mend is charged.
		for (int t = 0; t < 400 && !mend.IsChargeReady; t++)
		{
			Run(sim, CommandTokenUtil.CreateTickToken(1));
		}
		Run(sim, CommandTokenUtil.CreateMeterToken(3));

		Run(sim, CommandTokenUtil.CreateAbilityToken(druid.Id, mend.AbilityInstanceId));
		// Ticks for up to 60 until an ability activation is logged.
		for (int t = 0; t < 60 && m_log.Find(BattleEvent.Type.UnitAbilityActivated) == null; t++)
		{
			Run(sim, CommandTokenUtil.CreateTickToken(1));
		}

		// Health goes from 50 to 150, so Mend heals 100 here.
		Assert.Equal(150u, druid.CurrentHealth);
	}

	[Fact]
	public void TemporaryStatusBurnsAtItsHealthRatioAndDoublesOnlyAfterItsTime()
	{
		BattleSimulation sim = Setup(0, 5, new List<BattleInitializationPlayerUnit> { Unit("-2", 1, new Vector2i(0, 2)) },
			new List<BattleInitializationPlayerUnit> { Unit("100", 30, new Vector2i(2, 2)) });
		UnitInstance knight = sim.GetUnit(sim.PlayerBoard.Units[0]);
		knight.AddAbility(new AbilityFactory().CreateBattleAbility("Temporary"));
		List<uint> burns = new List<uint>();
		uint health = knight.CurrentHealth;
		// Every change in health is logged as its difference from the previous reading, until six
		// changes or 300 ticks.
		for (int t = 0; t < 300 && burns.Count < 6; t++)
		{
			Run(sim, CommandTokenUtil.CreateTickToken(1));
			if (knight.CurrentHealth != health)
			{
				burns.Add(health - knight.CurrentHealth);
				health = knight.CurrentHealth;
			}
		}

		// 5% of 260 health a second, a third of it each burn; twice that once DoubleTimeInSecs has passed.
		Assert.Equal(3u, burns[0]);
		Assert.Equal(7u, burns[burns.Count - 1]);
	}
}
