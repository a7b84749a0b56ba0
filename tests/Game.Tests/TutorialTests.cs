using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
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

	[Fact]
	public void NewAccountSetupNamesThePlayerTakesTheChosenStarterAndStartsTheFirstBattleTutorial()
	{
		System.IO.Directory.CreateDirectory("/tmp/tut"); System.IO.File.Delete("/tmp/tut/log.txt"); Debug.OnLog += (t, ty) => System.IO.File.AppendAllText("/tmp/tut/log.txt", ty + ": " + t + "\n");
		Engine.LoadFirstScene("GameLauncher");
		Assert.True(GameWorld.RunUntil(() => Object.FindObjectOfType<ChangeUsernameScreen>() != null));
		ChangeUsernameScreen nameScreen = Object.FindObjectOfType<ChangeUsernameScreen>();
		nameScreen.transform.Find("m_usernameInput").GetComponent<InputField>().text = "Hero";
		Click(nameScreen, "OkayButton");
		Assert.True(GameWorld.RunUntil(() => nameScreen == null, 300));
		Assert.Equal("Hero", GameMaster.Instance.LocalPlayerData.DisplayName);

		NewAccountSetup setup = Object.FindObjectOfType<NewAccountSetup>();
		Assert.NotNull(setup);
		Click(setup, "ButtonContinue");
		Assert.True(GameWorld.RunUntil(() => Engine.ActiveSceneName == "Loading", 600));

		PlayerDataDB player = GameMaster.Instance.LocalPlayerData;
		Assert.Equal("starterKnight", player.TutorialData.StarterSet);
		Assert.Equal("tutorialBattle1", player.TutorialData.CurrentTutorial);
		Assert.Empty(GameWorld.Errors);
	}
}
