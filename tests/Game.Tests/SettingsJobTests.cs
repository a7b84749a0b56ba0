/*
 * Walks the settings, name change, help, contact, debug, rank-up and console screens from the main
 * menu and checks what they show and what they save. The constructor only starts the game and
 * names the player Tester, so each test opens the menu itself through Menu or Open. The local
 * Click sends the event without stepping frames, so immediate effects can be asserted right after
 * it. Later effects need frames or RunUntil. Saved values are checked by opening a second
 * DataStore over "GameData".
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class SettingsJobTests
{
	/// <summary>
	/// No menu is opened here, because some tests first change data that the menu reads when it
	/// opens.
	/// </summary>
	public SettingsJobTests()
	{
		GameWorld.Reset();
		GameWorld.StartGame("newAccountSetup");
		GameWorld.NamePlayer();
	}

	static void Menu()
	{
		// The default wait allows up to 3000 frames, which covers the first opening of the menu.
		StateBehavior.RunState("menu");
		Assert.True(GameWorld.RunUntil(() => StateBehavior.TopState != null && StateBehavior.TopState.StateId == "mainMenu"));
		Engine.RunFrames(30);
	}

	/// <summary>
	/// Unlike the inventory tests' helper, this one runs no frames afterwards.
	/// </summary>
	static void Click(GameObject target)
	{
		ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
	}

	/// <summary>
	/// Always passes through the main menu first. Null parameters are replaced with an empty
	/// StateParameters.
	/// </summary>
	static Transform Open(string stateId, StateParameters parameters = null)
	{
		Menu();
		StateBehavior.RunState(stateId, parameters ?? new StateParameters());
		Assert.True(GameWorld.RunUntil(() => StateBehavior.TopState != null && StateBehavior.TopState.StateId == stateId, 300));
		Engine.RunFrames(30);
		return StateBehavior.TopState.transform;
	}

	static string Text(Transform screen, string path)
	{
		return screen.Find(path).GetComponent<TMP_Text>().text;
	}

	[Fact]
	public void SoundAndMusicSlidersSetThePlayersAndAreKeptInTheDataStore()
	{
		Transform settings = Open("settings");
		// Setting a Unity Slider's value invokes its onValueChanged listeners, so the players'
		// volumes change at once.
		settings.Find("m_sfxSlider").GetComponent<Slider>().value = 0.25f;
		settings.Find("m_musicSlider").GetComponent<Slider>().value = 0f;

		Assert.Equal(0.25f, GameMaster.Instance.DefaultSfxPlayer.MasterVolume);
		Assert.Equal(0f, GameMaster.Instance.DefaultMusicPlayer.MasterVolume);
		// The volumes are expected to be stored once the settings screen is removed and a few
		// frames have run.
		StateBehavior.RemoveTopState();
		Engine.RunFrames(30);
		DataStore saved = new DataStore("GameData");
		// A dropped DataStore's finalizer would clear DataStore.Instance, so finalization of this
		// reader is suppressed.
		GC.SuppressFinalize(saved);
		// The default of 1 means a missing key fails the check instead of passing.
		Assert.Equal(0.25f, saved.Get<float>(GameSettingsScreen.DS_SFX_VOLUME, 1f));
		Assert.Equal(0f, saved.Get<float>(GameSettingsScreen.DS_MUSIC_VOLUME, 1f));

		settings = Open("settings");
		// When the screen opens again it reads back the saved values: music at 0 shows the off
		// icon, and sound effects at 0.25 still read "On".
		Assert.True(settings.Find("m_iconMusicOff").gameObject.activeSelf);
		Assert.False(settings.Find("m_iconMusicOn").gameObject.activeSelf);
		Assert.Equal("On", Text(settings, "m_fxOnText"));
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void MusicSetOnTheSettingsScreenIsSavedWhenTheGameQuitsThere()
	{
		Transform settings = Open("settings");
		settings.Find("m_musicSlider").GetComponent<Slider>().value = 0f;
		// One frame after Quit has to be enough for the music volume to be saved.
		Application.Quit();
		Engine.RunFrames(1);

		DataStore saved = new DataStore("GameData");
		GC.SuppressFinalize(saved);
		Assert.Equal(0f, saved.Get<float>(GameSettingsScreen.DS_MUSIC_VOLUME, 1f));
	}

	[Fact]
	public void ChangingTheNameSendsItAndGoesBack()
	{
		Transform screen = Open("changeUsername");
		// The field starts with the name that NamePlayer set.
		Assert.Equal("Tester", screen.Find("m_usernameInput").GetComponent<InputField>().text);
		screen.Find("m_usernameInput").GetComponent<InputField>().text = "Okra Fan";
		Click(screen.Find("OkayButton").gameObject);

		Assert.True(GameWorld.RunUntil(() => StateBehavior.TopState.StateId == "mainMenu", 300));
		Assert.Equal("Okra Fan", GameMaster.Instance.LocalPlayerData.DisplayName);
		// A successful name change also clears the firstTimeUser flag in the data store.
		Assert.False(DataStore.Instance.Get<bool>("firstTimeUser", true));
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void HelpGoesFromGroupToTopicToItsText()
	{
		Menu();
		Transform menu = StateBehavior.TopState.transform;
		Click(menu.Find("m_contentTransform/Help").gameObject);
		Assert.True(GameWorld.RunUntil(() => StateBehavior.TopState.StateId == "help", 300));
		Engine.RunFrames(30);
		Click(StateBehavior.TopState.transform.Find("m_contentTransform/Basics").gameObject);
		// Help topic screens are recognized by their type rather than by a state id.
		Assert.True(GameWorld.RunUntil(() => StateBehavior.TopState is HelpTopicScreen, 300));
		Engine.RunFrames(30);
		Click(StateBehavior.TopState.transform.Find("m_contentTransform/Units").gameObject);
		Assert.True(GameWorld.RunUntil(() => StateBehavior.TopState is HelpTopicItemScreen, 300));

		Transform topic = StateBehavior.TopState.transform;
		// The title and text shown must be the localized Units help strings.
		Assert.Equal(Localization.Instance.Get("strHelpUnitsTitle"), Text(topic, "m_helpTitle"));
		Assert.Equal(Localization.Instance.Get("strHelpUnitsDetails"), Text(topic, "m_helpText"));
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void ContactShowsItsQuestionAndAnswer()
	{
		Transform contact = Open("contact");
		Assert.Equal(Localization.Instance.Get("strContactQuestion"), Text(contact, "m_contactQuestion"));
		Assert.Equal(Localization.Instance.Get("strContactAnswer"), Text(contact, "m_contactAnswer"));
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void DebugSyncButtonIsOffUntilAValueChangesThenSendsItWithTheClickSound()
	{
		Transform debug = Open("debug");
		OkraButton sync = debug.Find("SyncButton").GetComponent<OkraButton>();
		AudioSource sfx = GameMaster.Instance.DefaultSfxPlayer.GetComponent<AudioSource>();
		AudioClip before = sfx.clip;
		Click(sync.gameObject);
		// While nothing has changed, clicking Sync plays no sound and leaves the debug screen on
		// top.
		Assert.Same(before, sfx.clip);
		Assert.Equal("debug", StateBehavior.TopState.StateId);

		Click(debug.Find("CoinsButton").gameObject);
		Engine.RunFrames(2);
		// The Coins button opens the keyboard, and submitting 5000 sets the coins and refreshes
		// the label.
		TouchScreenKeyboard.Submit("5000");
		Engine.RunFrames(2);
		Assert.Equal(5000L, GameMaster.Instance.LocalPlayerData.Stats.Coins);
		Assert.Equal("5000", Text(debug, "m_coinsValue"));
		Assert.True(sync.interactable);

		Click(sync.gameObject);
		Assert.Equal("ButtonClick", sfx.clip.name);
		Assert.Equal("loadingServerPopup", StateBehavior.TopState.StateId);
		// The sync shows the loading popup until the answer arrives. The debug screen then comes
		// back with Sync turned off again.
		Assert.True(GameWorld.RunUntil(() => StateBehavior.TopState.StateId == "debug" && !sync.interactable, 300));
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void ActPreviewShowsTheFirstActWithItsChaptersForTheChosenUnit()
	{
		Transform inventory = Open("debugActInventory");
		// Clicks the first unit card on the first page of the debug act inventory.
		Click(inventory.Find("m_inventoryPanel/page_1/UnitCard(Clone)/m_button").gameObject);
		Assert.True(GameWorld.RunUntil(() => StateBehavior.TopState.StateId == "debugActPreview", 300));
		Engine.RunFrames(30);

		DungeonAct act = DataLibrary.Instance.GetAllDungeonStories()[0].Acts[0];
		Transform actItem = StateBehavior.TopState.transform.Find("m_parent/" + act.ActId);
		Assert.NotNull(actItem);
		// The act preview shows one chapter item for each chapter in the first act of the first
		// story.
		Assert.Equal(act.Chapters.Count, actItem.GetComponentsInChildren<ChapterItemController>().Length);

		Click(actItem.Find("LoreButton").gameObject);
		Assert.True(GameWorld.RunUntil(() => StateBehavior.TopState.StateId == "lorePopup", 300));
		Assert.Equal("Goblins and slimes roam the forest, and beyond its edge a dragon waits in its lair.", Text(StateBehavior.TopState.transform, "m_actDescription"));
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void EarnedXpFillsTheRankBarThenShowsTheRankUpRewards()
	{
		// Sets up 150 earned XP waiting to be shown, plus a stored reward of 100 coins for rank 2.
		GameMaster.Instance.LocalPlayerData.Stats.TotalXP += 150;
		DataStore.Instance.Save(ShellRoot.DS_XP_EARNED, 150L);
		DataStore.Instance.Save("rankUpRewards", new Dictionary<string, object> { { "2", new Dictionary<string, object> { { "coins", 100L } } } });
		StateBehavior.RunState("menu");
		// The menu turns the stored earnings into the rank-up popup.
		Assert.True(GameWorld.RunUntil(() => StateBehavior.TopState != null && StateBehavior.TopState.StateId == "rankUpPopup"));
		Engine.RunFrames(30);

		// The pending XP is shown but not added a second time, and its key is removed from the
		// data store.
		Assert.Equal(150L, GameMaster.Instance.LocalPlayerData.Stats.TotalXP);
		Assert.False(DataStore.Instance.ContainsKey(ShellRoot.DS_XP_EARNED));
		Transform popup = StateBehavior.TopState.transform;
		Assert.Equal(string.Format(Localization.Instance.Get("strRankUpGoldReceived"), 100), Text(popup, "m_coinsParent/m_coinsEarned"));
		// The reward has no energy, so the energy row stays hidden.
		Assert.False(popup.Find("m_energyParent").gameObject.activeSelf);
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void TwoFingersSwipingDownFromTheTopHalfDropTheConsoleAndSwipingUpRaisesIt()
	{
		Menu();
		RectTransform panel = (RectTransform)GameMaster.Instance.DropdownConsole.transform.Find("m_panel");
		float hiddenY = panel.anchoredPosition.y;
		// Screen y grows upward, so a swipe that starts at 0.4 of the height begins in the bottom
		// half and leaves the console where it is.
		Swipe(Screen.height * 0.4f, Screen.height * 0.1f);
		Assert.Equal(hiddenY, panel.anchoredPosition.y);

		// Starting at 0.9 of the height is in the top half, so swiping down drops the panel to y
		// 0. Swiping back up restores the hidden height.
		Swipe(Screen.height * 0.9f, Screen.height * 0.6f);
		Assert.Equal(0f, panel.anchoredPosition.y);
		Swipe(Screen.height * 0.6f, Screen.height * 0.9f);
		Assert.Equal(hiddenY, panel.anchoredPosition.y);
	}

	[Fact]
	public void ALineTypedIntoTheConsoleIsShownInIt()
	{
		Menu();
		InputField input = GameMaster.Instance.DropdownConsole.transform.Find("m_panel/Input").GetComponent<InputField>();
		input.ActivateInputField();
		input.text = "hello";
		// The line is submitted when the field is deactivated. Two frames later the console shows
		// it with a ">" prefix and a trailing newline.
		input.DeactivateInputField();
		Engine.RunFrames(2);
		Assert.Equal(">hello\n", GameMaster.Instance.DropdownConsole.transform.Find("m_text").GetComponent<TMP_Text>().text);
	}

	/// <summary>
	/// Two touches, at x 200 and 400, begin at fromY and end at toY one frame later. Touches are
	/// then cleared, and 15 more frames run before the caller reads the panel position.
	/// </summary>
	static void Swipe(float fromY, float toY)
	{
		Input.SetTouches(new Touch { position = new Vector2(200, fromY), phase = TouchPhase.Began }, new Touch { position = new Vector2(400, fromY), phase = TouchPhase.Began });
		Engine.RunFrame();
		Input.SetTouches(new Touch { position = new Vector2(200, toY), phase = TouchPhase.Ended }, new Touch { position = new Vector2(400, toY), phase = TouchPhase.Ended });
		Engine.RunFrame();
		Input.SetTouches();
		Engine.RunFrames(15);
	}
}
