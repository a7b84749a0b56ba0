using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

// Puts the engine stand-in and the game's singletons back to a fresh start, with an empty persistent data folder (or the last one kept, for a second run).
public static class GameWorld
{
	/// <summary>
	/// Error and exception logs collect here. Reset empties the list, so each test sees only its
	/// own.
	/// </summary>
	public static List<string> Errors = new List<string>();

	static GameWorld()
	{
		// Hooked once per process, in the static constructor.
		Debug.OnLog += (text, type) =>
		{
			if (type == LogType.Error || type == LogType.Exception)
			{
				Errors.Add(text);
			}
		};
	}

	public static void Reset(bool keepPersistentData = false)
	{
		Engine.Reset();
		if (!keepPersistentData)
		{
			// Each test gets a new folder. keepPersistentData reuses the last one for a second
			// run.
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		}
		// A dropped DataStore's finalizer clears DataStore.Instance, which would lose the next test's unsaved values.
		object store = typeof(DataStore).GetField("s_instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		if (store != null)
		{
			GC.SuppressFinalize(store);
		}
		// Types without an s_instance field are skipped.
		foreach (Type type in new[] { typeof(GameMaster), typeof(DataLibrary), typeof(Localization), typeof(DataStore), typeof(PopupManager), typeof(PokeMaster), typeof(PatchConfig) })
		{
			FieldInfo instance = type.GetField("s_instance", BindingFlags.Static | BindingFlags.NonPublic);
			if (instance != null)
			{
				instance.SetValue(null, null);
			}
		}
		// Looked up by name through the assembly.
		Type server = typeof(PlayerIOClient.Connection).Assembly.GetType("PlayerIOClient.GameServer");
		server.GetField("s_playerData", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		typeof(TGetSocial).GetField("s_lastSocialCheck", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, DateTime.MinValue);
		LoadableSceneContent.LoadedScenes.Clear();
		LoadableSceneContent.s_anySceneContentLoaded = false;
		GameUtil.ClearCachedJSONs();
		Errors.Clear();
	}

	// Runs the game from its first scene through the startup (account, patching, game data) until a state is reached.
	public static void StartGame(string stateId)
	{
		Engine.LoadFirstScene("GameLauncher");
		RunUntil(() => StateBehavior.TopState != null && StateBehavior.TopState.StateId == stateId);
		Engine.RunFrames(60);
	}

	// Names the player Tester, locally and on the server stand-in, as the name popup does.
	public static void NamePlayer()
	{
		GameMaster.Instance.LocalPlayerData.DisplayName = "Tester";
		TSetDisplayName setName = new TSetDisplayName("Tester");
		GameMaster.Instance.NetworkManager.SendRequest(setName);
		RunUntil(() => setName.Done, 300);
	}

	// Starts the game and opens the menu for a player named Tester.
	public static void StartAtMenu()
	{
		StartGame("newAccountSetup");
		NamePlayer();
		StateBehavior.RunState("menu");
		Xunit.Assert.True(RunUntil(() => IsTop("mainMenu")));
	}

	public static bool IsTop(string stateId)
	{
		return StateBehavior.TopState != null && StateBehavior.TopState.StateId == stateId;
	}

	public static void Open(string stateId, StateParameters parameters = null)
	{
		StateBehavior.RunState(stateId, parameters);
		Xunit.Assert.True(RunUntil(() => IsTop(stateId), 300));
		Engine.RunFrames(30);
	}

	/// <summary>
	/// Checks before each frame and once more at the end. It returns false on timeout rather than
	/// throwing.
	/// </summary>
	public static bool RunUntil(Func<bool> condition, int maxFrames = 3000)
	{
		for (int i = 0; i < maxFrames; i++)
		{
			if (condition())
			{
				return true;
			}
			Engine.RunFrame();
		}
		return condition();
	}
}
