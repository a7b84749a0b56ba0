/*
 * Checks the shell's state stack. Screens and popups started with StateBehavior.RunState are kept
 * by the loaded ShellRoot. A covered screen is deactivated, while a popup leaves the screen
 * beneath it visible, and RemoveTopState unwinds the stack. Each test starts from a freshly named
 * new account.
 */
using UnityEngine;
using Xunit;

public class StateFrameworkTests
{
	public StateFrameworkTests()
	{
		GameWorld.Reset();
		GameWorld.StartGame("newAccountSetup");
		// StartGame enters at newAccountSetup, and NamePlayer completes it before any test runs
		// the menu.
		GameWorld.NamePlayer();
	}

	static ShellRoot Menu()
	{
		// Returns null until the menu scene is loaded, which is why the first wait checks for null
		// before reading StateId.
		return LoadableSceneContent.GetLoadedScene<ShellRoot>();
	}

	[Fact]
	public void MenuRunsItsDefaultScreenThenScreensAndPopupsStackAndBackOut()
	{
		StateBehavior.RunState("menu");
		// Running menu puts its default screen, mainMenu, on the ShellRoot's stack.
		Assert.True(GameWorld.RunUntil(() => Menu() != null && Menu().StateId == "menu" && Menu().TopScreen != null, 300));
		BaseShellScreen mainMenu = Menu().TopScreen;
		Assert.Equal("mainMenu", mainMenu.StateId);

		StateBehavior.RunState("inventory");
		Engine.RunFrames(30);
		Assert.Equal(new[] { "mainMenu", "inventory" }, Menu().ScreenStack.ConvertAll(s => s.StateId).ToArray());
		Assert.False(mainMenu.gameObject.activeSelf);

		StateBehavior.RunState("errorPopup", new ErrorPopupParameters());
		Engine.RunFrames(30);
		Assert.Equal("errorPopup", Menu().TopScreen.StateId);
		// A popup leaves the screen below it, inventory at index 1, active.
		Assert.True(Menu().ScreenStack[1].gameObject.activeSelf);

		StateBehavior.RemoveTopState();
		// The two pops remove the popup and then inventory, bringing mainMenu back on top and
		// active.
		StateBehavior.RemoveTopState();
		Engine.RunFrames(5);
		Assert.Same(mainMenu, Menu().TopScreen);
		Assert.True(mainMenu.gameObject.activeSelf);
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void AConfirmPopupConfirmsAndFinishesOnceAsItCloses()
	{
		StateBehavior.RunState("menu");
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("mainMenu"), 300));
		int confirmed = 0;
		int finished = 0;
		GenericConfirmPopupParameters parameters = new GenericConfirmPopupParameters();
		// Each delegate is counted so that a single Okay must give exactly one confirm call and
		// one transition-out call.
		parameters.confirmDelegate = confirm => confirmed++;
		parameters.transitionOutFinishedDelegate = ignore => finished++;
		StateBehavior.RunState("acceptAllPopup", parameters);
		Engine.RunFrames(30);

		StateBehavior.TopState.ActionKey("OkayButton");
		Engine.RunFrames(30);
		Assert.Equal(1, confirmed);
		Assert.Equal(1, finished);
		Assert.True(GameWorld.IsTop("mainMenu"));
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}
}
