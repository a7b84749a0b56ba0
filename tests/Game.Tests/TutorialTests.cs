/*
 * Runs the new-player flow from the launcher scene, then the menu and first-battle tutorials, and
 * checks the stored player and tutorial data at the end of each. The constructor resets the world
 * before every test. The first and third tests share WalkTheNewAccountSetup. The menu test instead
 * starts at the setup state and writes the player fields directly. Click sends a pointer click to
 * a named child of the given component.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Xunit;

public class TutorialTests
{
	public TutorialTests()
	{
		GameWorld.Reset();
	}

	private static void Click(Component parent, string child)
	{
		ExecuteEvents.Execute(parent.transform.Find(child).gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
	}

	// From the first scene through the new account setup (name "Hero", the right-hand starter) to the Loading scene.
	private static void WalkTheNewAccountSetup()
	{
		Engine.LoadFirstScene("GameLauncher");
		Assert.True(GameWorld.RunUntil(() => Object.FindObjectOfType<ChangeUsernameScreen>() != null));
		ChangeUsernameScreen nameScreen = Object.FindObjectOfType<ChangeUsernameScreen>();
		nameScreen.transform.Find("m_usernameInput").GetComponent<InputField>().text = "Hero";
		Click(nameScreen, "OkayButton");
		// Unity's overloaded equality treats a destroyed object as null, so this waits until the
		// name screen is destroyed.
		Assert.True(GameWorld.RunUntil(() => nameScreen == null, 300));

		NewAccountSetup setup = Object.FindObjectOfType<NewAccountSetup>();
		GameObject carousel = setup.transform.Find("m_slidingWindow").gameObject;
		// A pointer down and up at 90% of the screen width and half its height acts as a tap on
		// the carousel's right-hand card.
		PointerEventData tapRightCard = new PointerEventData(EventSystem.current) { position = new Vector2(Screen.width * 0.9f, Screen.height * 0.5f) };
		ExecuteEvents.Execute(carousel, tapRightCard, ExecuteEvents.pointerDownHandler);
		ExecuteEvents.Execute(carousel, tapRightCard, ExecuteEvents.pointerUpHandler);
		Engine.RunFrames(30);
		Click(setup, "ButtonContinue");
		Assert.True(GameWorld.RunUntil(() => Engine.ActiveSceneName == "Loading", 600));
	}

	[Fact]
	public void NewAccountSetupNamesThePlayerTakesTheChosenStarterAndStartsTheFirstBattleTutorial()
	{
		WalkTheNewAccountSetup();
		Assert.Equal("Hero", GameMaster.Instance.LocalPlayerData.DisplayName);

		TutorialDataDB tutorial = GameMaster.Instance.LocalPlayerData.TutorialData;
		Assert.Equal("starterArcher", tutorial.StarterSet);
		Assert.Equal("tutorialBattle1", tutorial.CurrentTutorial);
		Assert.Equal("101", GameMaster.Instance.LocalPlayerData.GetUnit(tutorial.StarterUnits[0]).UnitMetaId);
		Assert.Empty(GameWorld.Errors);

		string saved = Path.Combine(Application.persistentDataPath, "PlayerIOPlayerData.json");
		string savedText = File.ReadAllText(saved);
		Assert.Contains("\"tutorialBattle1\"", savedText);
		// Changing the stored tutorial id to one that does not exist checks two things: loading
		// still reaches the main menu, and exactly one error is logged, naming that id.
		File.WriteAllText(saved, savedText.Replace("\"tutorialBattle1\"", "\"retiredTutorial\""));
		GameWorld.Reset(keepPersistentData: true);
		GameWorld.StartGame("mainMenu");
		Assert.True(GameWorld.IsTop("mainMenu"));
		Assert.Equal(new[] { "Could not find tutorial mission retiredTutorial" }, GameWorld.Errors);
	}

	[Fact]
	public void MenuTutorialShowsItsDialogsOverTheMainMenuAndFinishes()
	{
		GameWorld.StartGame("newAccountSetup");
		PlayerDataDB player = GameMaster.Instance.LocalPlayerData;
		player.DisplayName = "Hero";
		player.TutorialData.StarterSet = "starterKnight";
		player.TutorialData.CurrentMenuTutorial = "menuIntro";

		StateBehavior.RunState("menu");
		TutorialDialogMenus dialog = null;
		// The lambda keeps the found dialog in the outer variable. The wait also requires the
		// dialog to be active in the hierarchy, not just present.
		Assert.True(GameWorld.RunUntil(() => (dialog = Object.FindObjectOfType<TutorialDialogMenus>()) != null && dialog.gameObject.activeInHierarchy, 300));
		ShellRoot menu = LoadableSceneContent.GetLoadedScene<ShellRoot>();
		// Passing true includes inactive children, so the text is found even while its object is
		// hidden.
		TMP_Text text = dialog.GetComponentInChildren<TMP_Text>(true);
		Assert.Equal("Welcome back, hero! This is the main menu.", text.text);

		Engine.RunFrames(60);
		Click(dialog, "m_defaultButton");
		Assert.Equal("Build your team here, then head into the story.", text.text);
		// The tutorial is still running after the first press, and the second press ends it.
		Assert.True(menu.TutorialActive());

		Engine.RunFrames(60);
		Click(dialog, "m_defaultButton");
		Assert.True(GameWorld.RunUntil(() => !menu.TutorialActive(), 300));
		Assert.False(dialog.gameObject.activeSelf);
		Assert.Equal("mainMenu", menu.TopScreen.StateId);
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void FirstBattleTutorialHoldsEachStrikeForTheTapAndEndsOnTheMenu()
	{
		WalkTheNewAccountSetup();
		Assert.True(GameWorld.RunUntil(() => GameObject.Find("ContinueButton") != null, 900));
		Engine.RunFrames(30);
		ExecuteEvents.Execute(GameObject.Find("ContinueButton"), new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		SimulationMaster battle = null;
		Assert.True(GameWorld.RunUntil(() => (battle = Object.FindObjectOfType<SimulationMaster>()) != null && battle.TutorialManager.TutorialActive && battle.BattleUI.TutorialDialog.gameObject.activeInHierarchy, 900));
		TutorialDialog dialog = battle.BattleUI.TutorialDialog;
		TMP_Text text = dialog.GetComponentInChildren<TMP_Text>(true);
		Assert.Equal("Your hero is ready. Tap a unit when it glows to attack!", text.text);
		Click(dialog, "DefaultButton");

		BattleSimulation sim = battle.BattleSimulation;
		uint hero = sim.PlayerBoard.Units[0];
		int strikes = 0;
		// The cap of 20000 frames stops the loop if the rewards screen never appears.
		for (int f = 0; f < 20000 && Object.FindObjectOfType<BattleRewards>() == null; f++)
		{
			Engine.RunFrame();
			GenericMinigame minigame = battle.MinigameManager.CurrentMinigame as GenericMinigame;
			// When the strike prompt shows, the minigame must be frozen while it waits for the
			// tap. Each such prompt counts as one strike.
			if (dialog.gameObject.activeInHierarchy && text.text == "Now! Tap to strike the enemy.")
			{
				Assert.True(minigame.FreezeTime);
				Click(dialog, "DefaultButton");
				strikes++;
			}
			else if (sim.GetUnit(hero).AttackReady && sim.GetUnit(hero).HasValidAttackTarget())
			{
				Assert.True(Input.Tap(battle.GameBoard.GetUnitCard(hero).gameObject));
			}
		}
		Assert.True(strikes >= 2);
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("battleRewardsVictory"), 600));
		// Winning the battle clears the current tutorial to an empty string.
		Assert.Equal("", GameMaster.Instance.LocalPlayerData.TutorialData.CurrentTutorial);

		Assert.True(GameWorld.RunUntil(() => GameMaster.Instance.KeyDetector.enabled, 300));
		Input.PressKey(KeyCode.Escape);
		Engine.RunFrames(30);
		// Escape does not leave the rewards screen; only the background click below does.
		Assert.True(GameWorld.IsTop("battleRewardsVictory"));
		Click(StateBehavior.TopState, "BossVictoryBG");
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("mainMenu"), 900));
		// Reaching the menu sets the menu tutorial that the menu test above runs.
		Assert.Equal("menuIntro", GameMaster.Instance.LocalPlayerData.TutorialData.CurrentMenuTutorial);
		Assert.Empty(GameWorld.Errors);
	}
}
