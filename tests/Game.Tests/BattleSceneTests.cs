/*
 * Drives a real battle scene frame by frame. The constructor signs up a new account, runs
 * gameLoading with party slot 0 in mainStory chapter 1, waits for the continue button and a
 * SimulationMaster with a simulation, clicks continue, and waits for the battle state. Each test
 * then steps the engine and acts as a player would, through Click, Input presses or Play, which
 * taps units and minigame zones. The tests check the unit cards, damage numbers, pausing, giving
 * up, a scripted ability, reviving and the reward screens. Play's progress carries across frames
 * in m_tappedZones and m_minigameTaps.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The battle scene loaded through "gameLoading", played by tapping ready units and the minigame's mark button.
public class BattleSceneTests
{
	/// <summary>
	/// Assigned inside the constructor's wait condition, which stores the SimulationMaster it
	/// finds.
	/// </summary>
	private SimulationMaster m_simulationMaster;
	/// <summary>
	/// Zones already tapped in the current minigame, so each zone gets at most one tap; cleared as
	/// soon as no mark button is active.
	/// </summary>
	private HashSet<Transform> m_tappedZones = new HashSet<Transform>();
	/// <summary>
	/// Counts mark-button taps so the first test can show a minigame was actually played.
	/// </summary>
	private int m_minigameTaps;

	public BattleSceneTests()
	{
		GameWorld.Reset();
		GameMaster gm = GameMaster.Instance;
		gm.LoadGameData();
		gm.ResetPlayerData();
		TNewAccount signUp = new TNewAccount("battler", "secret");
		gm.NetworkManager.SendRequest(signUp);
		Assert.True(GameWorld.RunUntil(() => signUp.Done, 300));

		BattleRootParameters brp = new BattleRootParameters();
		brp.Party = gm.LocalPlayerData.GetPartyUnits(0);
		brp.DungeonStory = DataLibrary.Instance.GetDungeonStory("mainStory");
		brp.Chapter = 1;
		brp.InstanceCode = 7; // as TStartBattle's answer gives it
		StateBehavior.RunState("gameLoading", brp);
		// The assignment sits after the ContinueButton check in the && chain, so it only runs once
		// that button exists.
		Assert.True(GameWorld.RunUntil(() => GameObject.Find("ContinueButton") != null && (m_simulationMaster = Object.FindObjectOfType<SimulationMaster>()) != null && m_simulationMaster.BattleSimulation != null, 900));
		Engine.RunFrames(30);
		Click(GameObject.Find("ContinueButton"));
		Assert.True(GameWorld.RunUntil(() => m_simulationMaster.CurrentState is SimulationStateBattle, 900));
	}

	private static void Click(GameObject go)
	{
		// Calls the click handler on this object directly, with no raycast, so the tap does not
		// depend on what lies on top of it.
		ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
	}

	// Taps units that are ready and face an enemy; in a minigame, taps the mark button while the cursor is on a zone's perfect part.
	private void Play()
	{
		// Only the first minigame with an active mark button is handled, and the early return
		// means no units are tapped on that frame.
		foreach (GenericMinigame minigame in Object.FindObjectsOfType<GenericMinigame>())
		{
			GameObject button = minigame.transform.Find("MarkButton").gameObject;
			if (button.activeInHierarchy)
			{
				Transform cursor = minigame.transform.Find("Holder/CursorContainer/Cursor");
				foreach (BaseZoneController zone in minigame.GetComponentsInChildren<BaseZoneController>())
				{
					Transform perfect = zone.transform.Find("Perfect");
					// The cursor must lie within half of Perfect's x scale of the zone's x plus
					// Perfect's x offset: zone at 100, Perfect at 10 with scale 20 accepts 100 < x
					// < 120.
					if (!m_tappedZones.Contains(zone.transform) && Mathf.Abs(cursor.localPosition.x - zone.transform.localPosition.x - perfect.localPosition.x) < perfect.localScale.x * 0.5f)
					{
						// The mark button is triggered through SendMessage("OnMouseDown"), not
						// through a pointer click.
						button.SendMessage("OnMouseDown");
						m_tappedZones.Add(zone.transform);
						m_minigameTaps++;
					}
				}
				return;
			}
		}
		// No minigame is active now, so the next minigame can tap the same zone transforms again.
		m_tappedZones.Clear();
		BattleSimulation sim = m_simulationMaster.BattleSimulation;
		foreach (uint unitId in sim.PlayerBoard.Units)
		{
			UnitInstance unit = sim.GetUnit(unitId);
			// Every ready unit with a valid target is tapped, so several units can act on one
			// frame.
			if (unit.AttackReady && unit.HasValidAttackTarget())
			{
				m_simulationMaster.OnGameBoardUnitTapped(unitId);
			}
		}
	}

	[Fact]
	public void ChapterBattleIsPlayedThroughItsMinigamesToTheRewards()
	{
		BattleSimulation sim = m_simulationMaster.BattleSimulation;
		// Expects exactly one UnitCard in the scene for each unit on both boards.
		Assert.Equal((int)(sim.PlayerBoard.UnitCount + sim.EnemyBoard.UnitCount), Object.FindObjectsOfType<UnitCard>().Length);
		foreach (uint unitId in sim.EnemyBoard.Units)
		{
			Assert.NotNull(m_simulationMaster.GameBoard.GetUnitCard(unitId));
		}

		List<string> damageShown = new List<string>();
		// Runs for at most 12000 frames, stopping as soon as a BattleRewards object exists.
		for (int f = 0; f < 12000 && Object.FindObjectOfType<BattleRewards>() == null; f++)
		{
			Engine.RunFrame();
			if (m_simulationMaster != null)
			{
				Play();
			}
			// Damage numbers are sampled every frame, so one effect that lives several frames is
			// added several times.
			foreach (DamageNumberEffect effect in Object.FindObjectsOfType<DamageNumberEffect>())
			{
				damageShown.Add(effect.GetComponentInChildren<TMPro.TextMeshPro>().text);
			}
		}

		Assert.True(m_minigameTaps > 0);
		// At least one shown damage number must parse as a positive integer.
		Assert.Contains(damageShown, text => int.TryParse(text, out int damage) && damage > 0);
		Assert.True(GameWorld.IsTop("battleRewardsVictory") || GameWorld.IsTop("battleRewardsDefeat"));
		// Victory must show exactly when the last board is active and emptied; with NumBoards 3
		// that means ActiveBoardIndex 2 and no enemies left.
		Assert.Equal(GameWorld.IsTop("battleRewardsVictory"), sim.ActiveBoardIndex == sim.NumBoards - 1 && sim.EnemyBoard.UnitCount == 0);
	}

	// With the enemies at one health the party wins; the boss victory screen offers no revive or give up, only its tap on.
	[Fact]
	public void WonBattlesRewardsOfferOnlyTheTapThatLeadsToTheMenu()
	{
		BattleSimulation sim = m_simulationMaster.BattleSimulation;
		for (int f = 0; f < 12000 && Object.FindObjectOfType<BattleRewards>() == null; f++)
		{
			foreach (uint unitId in sim.EnemyBoard.Units)
			{
				// The cap is reapplied every frame, so units that appear on EnemyBoard later are
				// held at one health as well.
				sim.GetUnit(unitId).CurrentHealth = System.Math.Min(sim.GetUnit(unitId).CurrentHealth, 1);
			}
			Engine.RunFrame();
			Play();
		}
		// Only the boss variant of the victory screen counts here.
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("battleRewardsVictoryBoss"), 600));
		Transform rewards = StateBehavior.TopState.transform;
		Assert.Null(rewards.Find("ButtonContinue"));
		Assert.Null(rewards.Find("ButtonCancel"));
		Engine.RunFrames(30);
		Click(rewards.Find("BossVictoryBG").gameObject);
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("mainMenu"), 900));
	}

	[Fact]
	public void PauseButtonStopsTheClockAndGivingUpLeavesTheBattle()
	{
		BattleSimulation sim = m_simulationMaster.BattleSimulation;
		Transform battleUI = m_simulationMaster.transform.Find("BattleUI");

		Click(battleUI.Find("PauseButton").gameObject);
		// The timer is sampled after 5 paused frames and must be unchanged 30 frames later, then
		// larger 30 frames after unpausing.
		Engine.RunFrames(5);
		UnitInstance unit = sim.GetUnit(sim.PlayerBoard.Units[0]);
		Fx timer = unit.AttackTimer;
		Engine.RunFrames(30);
		Assert.True(m_simulationMaster.BattleUI.Paused);
		Assert.True(battleUI.Find("PauseDisplay/Paused").gameObject.activeSelf);
		Assert.Equal(timer, unit.AttackTimer);

		Click(battleUI.Find("PauseButton").gameObject);
		Engine.RunFrames(30);
		Assert.False(m_simulationMaster.BattleUI.Paused);
		Assert.True(unit.AttackTimer > timer);

		Click(battleUI.Find("SettingsButton").gameObject);
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("battleSettings"), 300));
		// On the settings screen ButtonCancel opens the give-up confirmation; on that popup,
		// ButtonCancel is what leaves the battle.
		Click(StateBehavior.TopState.transform.Find("ButtonCancel").gameObject);
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("giveUpConfirmPopup"), 300));
		Assert.Equal("Give up this battle and go back to the menu?", StateBehavior.TopState.transform.Find("Body").GetComponent<TMPro.TextMeshProUGUI>().text);
		Click(StateBehavior.TopState.transform.Find("ButtonCancel").gameObject);
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("mainMenu"), 900));
		// Leaving the battle must destroy the SimulationMaster.
		Assert.Null(Object.FindObjectOfType<SimulationMaster>());
	}

	// The druid's ability, cast from its ability menu, is Kode-scripted: it heals the druid.
	[Fact]
	public void DruidsMenuAbilityRunsItsKodeInTheBattle()
	{
		BattleSimulation sim = m_simulationMaster.BattleSimulation;
		UnitInstance druid = sim.GetUnit(sim.PlayerBoard.Units.Find(id => sim.GetUnit(id).MetaData.MetaId == "102"));
		AbilityBase ability = druid.ActiveAbility;
		Assert.IsType<AbilityKragleScript>(ability);
		// Waits for the real-time phase and for the druid to be allowed to use the ability, for up
		// to 3000.
		Assert.True(GameWorld.RunUntil(() => sim.TopTask is BattleTaskPhaseRealTime && druid.CanActivateAbility(ability), 3000));
		// Forces a full charge, exactly the ability's action point cost in super points, and one
		// health, so any heal is visible.
		ability.ChargeTimer = Fx.One;
		druid.Owner.SuperPoints = Fx.FromInt((int)ability.MetaData.ActionPointCost);
		druid.CurrentHealth = 1;
		Assert.True(GameWorld.RunUntil(() => ability.IsChargeReady && !m_simulationMaster.IsTaskBlocked(), 600));

		// The cast is a drag: press on the druid's card, hold 10 frames, move 60 up, one more
		// frame, release.
		Assert.True(Input.Press(m_simulationMaster.GameBoard.GetUnitCard(druid.Id).gameObject));
		Vector3 druidPoint = Input.mousePosition;
		Engine.RunFrames(10);
		Input.mousePosition = druidPoint + new Vector3(0f, 60f, 0f);
		Engine.RunFrame();
		Input.Release();
		Assert.True(GameWorld.RunUntil(() => druid.CurrentHealth > 1, 600));
		// Errors ending in "not listed anywhere" are tolerated; any other error fails the test.
		Assert.DoesNotContain(GameWorld.Errors, error => !error.EndsWith("not listed anywhere"));
	}

	// Not tapping loses the battle; the defeat screen offers the revive at the combat's cost.
	[Fact]
	public void LostBattleIsRevivedForCrystalsAndGoesOn()
	{
		List<string> log = new List<string>();
		// Collects every log line so the revive request sent to the server can be checked.
		Debug.OnLog += (text, type) => log.Add(text);
		// Sets the revive cost that the defeat screen's text must quote.
		GameMaster.Instance.LocalPlayerData.CombatSaveData.ReviveCost = 3;
		BattleSimulation sim = m_simulationMaster.BattleSimulation;
		uint partySize = sim.PlayerBoard.UnitCount;
		// Nothing is tapped, so the party is left to lose, within a bound of 6000.
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("battleRewardsDefeat"), 6000));
		Assert.Equal(0u, sim.PlayerBoard.UnitCount);
		Transform rewards = StateBehavior.TopState.transform;
		Assert.Equal("Continue the battle for 3 crystals?", rewards.Find("m_continueCostText").GetComponent<TMPro.TMP_Text>().text);

		Click(rewards.Find("ButtonContinue").gameObject);
		// Reviving must bring the board back to the party's starting size.
		Assert.True(GameWorld.RunUntil(() => sim.PlayerBoard.UnitCount == partySize, 300));
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("game"), 300));
		// The server request must carry instance code 7, the value set in the constructor.
		Assert.Contains(log, line => line.StartsWith("GameServer received TReviveInBattle") && line.Contains("{\"instanceCode\":7}"));
		UnitInstance unit = sim.GetUnit(sim.PlayerBoard.Units[0]);
		Fx timer = unit.AttackTimer;
		// A rising attack timer shows the battle runs again after the revive.
		Assert.True(GameWorld.RunUntil(() => unit.AttackTimer > timer, 300));
		Assert.DoesNotContain(GameWorld.Errors, error => !error.EndsWith("not listed anywhere")); // portraits: this setup skips patching
	}
}
