/*
 * Opens every state listed in the states JSON from the main menu, one at a time, and records each
 * state that throws, logs an error or does not lead back to mainMenu. The constructor starts a
 * fresh session with a named player, and the test fetches helper data for "friend1" before any
 * state is opened, because the friend popups' parameters read it. ParametersFor builds the
 * parameter object a state needs, and Open runs the state, steps frames and unwinds the stack.
 * Entries with a "scene" key are opened after all others and are not closed; "game" is skipped.
 * Failures are collected and reported together in one assertion.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AllStatesTests
{
	public AllStatesTests()
	{
		GameWorld.Reset();
		GameWorld.StartGame("newAccountSetup");
		GameWorld.NamePlayer();
	}

	static DungeonStory FirstStory()
	{
		return DataLibrary.Instance.GetAllDungeonStories()[0];
	}

	/// <summary>
	/// Reads helper data for "friend1", so it only works once the test's TGetHelper request has
	/// answered.
	/// </summary>
	static FriendListItemController FriendItem()
	{
		FriendListItemController item = GameMaster.Instance.PrefabFactory.GetOrCreatePrefab("FriendListItem").GetComponent<FriendListItemController>();
		item.HelperData = TGetHelper.GetHelperDataFromPlayerId("friend1");
		return item;
	}

	/// <summary>
	/// Several states share a parameter type and most use the local player's helper unit; any state
	/// not listed here gets null parameters.
	/// </summary>
	static StateParameters ParametersFor(string stateId)
	{
		PlayerDataDB player = GameMaster.Instance.LocalPlayerData;
		InventoryUnitDataDB unit = player.GetUnit(player.HelperInventoryUnitId);
		switch (stateId)
		{
			case "normalActSelect":
				return new ActSelectParameters { storyId = FirstStory().StoryId };
			case "teamSelect":
				DungeonStory story = FirstStory();
				return new TeamSelectParameters { dungeonStory = story, dungeonAct = story.Acts[0], dungeonChapter = story.Acts[0].Chapters[0], helperId = "friend1" };
			case "friendActivePopup":
			case "friendInactivePopup":
				return new HelperOptionsPopupParameters { friendListItem = FriendItem() };
			case "reactivateHelper":
				FriendListItemController friend = FriendItem();
				return new ReactivateHelperPopupParameters { state = FriendListItemController.FriendState.Inactive, unitData = friend.InventoryUnitData, friendName = friend.FriendNameText, friendId = "friend1" };
			case "gameLoading":
				return new BattleRootParameters { Party = player.GetPartyUnits(0), DungeonStory = FirstStory() };
			case "levelUpChooseMaterials":
			case "evolveChooseMaterial":
				return new InventoryScreenParameters { selectedInventoryUnits = new List<InventoryUnitDataDB>(), invalidUnits = new List<InventoryUnitDataDB>() };
			case "detailsCard":
				UnitMetaData meta = DataLibrary.Instance.GetUnitMeta(unit.UnitMetaId);
				return new DetailsCardParameters { metaData = meta, statsCard = meta.CreateStatsCardByUnitLevel(1) };
			case "levelUpUnit":
			case "levelUpUnitNoPush":
				return new LevelUpUnitParameters { unitData = unit };
			case "evolveUnit":
			case "evolveUnitNoPush":
				return new EvolveUnitScreenParameters { baseUnit = unit };
			case "unitOptionsPopup":
				return new UnitOptionsPopupParameters { unit = unit };
			case "debugActPreview":
				return new DebugActPreviewParameters { baseUnit = unit };
			case "xpValuePopup":
				return new XpValuePopupParameters { xpEarned = 10, xpFillImage = new GameObject().AddComponent<Image>(), rankText = new GameObject().AddComponent<TextMeshProUGUI>(), rankProgressText = new GameObject().AddComponent<TextMeshProUGUI>() };
			case "rankUpPopup":
				return new RankUpMessagingPopupParameters { remainingRewards = new List<GameConstants.RankUpRewards> { new GameConstants.RankUpRewards { PlayerRank = 2, BonusCoins = 100 } } };
			default:
				return null;
		}
	}

	[Fact]
	public void EveryStateOpensFromTheMenuAndClosesWithoutAnError()
	{
		Dictionary<string, object> states = GameUtil.GetJSON(StateBehavior.StatesJsonPath);
		List<string> failures = new List<string>();
		StateBehavior.RunState("menu");
		Assert.True(GameWorld.RunUntil(() => StateBehavior.TopState != null && StateBehavior.TopState.StateId == "mainMenu", 600));
		// FriendItem and the friend popups' parameters depend on this helper data, so it is
		// awaited before any state is opened.
		GameMaster.Instance.NetworkManager.SendRequest(new TGetHelper(new[] { "friend1" }, null, null));
		Assert.True(GameWorld.RunUntil(() => TGetHelper.GetHelperDataFromPlayerId("friend1") != null, 300));
		Engine.RunFrames(30);
		List<string> scenes = new List<string>();
		foreach (KeyValuePair<string, object> state in states)
		{
			// Each entry's value is cast to a dictionary; a value of any other type throws here
			// and aborts the whole test instead of being recorded as a failure.
			if (((Dictionary<string, object>)state.Value).ContainsKey("scene"))
			{
				if (state.Key != "game")
				{
					scenes.Add(state.Key);
				}
				continue;
			}
			// For states marked "replace", settings is opened first and given 30 frames; Open's
			// cleanup loop later pops whatever is left above mainMenu.
			if (((Dictionary<string, object>)state.Value).ContainsKey("replace"))
			{
				StateBehavior.RunState("settings");
				Engine.RunFrames(30);
			}
			Open(state.Key, true, failures);
		}
		foreach (string scene in scenes)
		{
			Open(scene, false, failures);
		}
		Assert.True(failures.Count == 0, string.Join("\n", failures));
	}

	/// <summary>
	/// Errors are cleared first, so a failure is charged only to the state that produced it;
	/// exceptions are folded into the same error list as logged errors.
	/// </summary>
	static void Open(string stateId, bool close, List<string> failures)
	{
		GameWorld.Errors.Clear();
		try
		{
			StateBehavior.RunState(stateId, ParametersFor(stateId));
			Engine.RunFrames(60);
			if (close)
			{
				// Pops only if the state is still on top; a state that closed itself or pushed
				// another is left to the checks below.
				if (StateBehavior.TopState.StateId == stateId)
				{
					StateBehavior.RemoveTopState();
				}
				GameWorld.RunUntil(() => StateBehavior.TopState.StateId == "mainMenu", 120);
				if (StateBehavior.TopState.StateId != "mainMenu")
				{
					// The failure is recorded before the cleanup below, so the next state still
					// starts from mainMenu.
					failures.Add(stateId + ": left " + StateBehavior.TopState.StateId + " on top");
				}
				// Pops at most three more states and stops at mainMenu or menu, so the root menu
				// is never removed.
				for (int i = 0; i < 3 && StateBehavior.TopState.StateId != "mainMenu" && StateBehavior.TopState.StateId != "menu"; i++)
				{
					StateBehavior.RemoveTopState();
					GameWorld.RunUntil(() => StateBehavior.TopState.StateId == "mainMenu", 120);
				}
				// When unwinding stopped at menu, mainMenu is run again so the next state opens
				// from the same place.
				if (StateBehavior.TopState.StateId == "menu")
				{
					StateBehavior.RunState("mainMenu");
					GameWorld.RunUntil(() => StateBehavior.TopState.StateId == "mainMenu", 120);
				}
			}
		}
		catch (System.Exception e)
		{
			GameWorld.Errors.Add(e.ToString());
		}
		if (GameWorld.Errors.Count > 0)
		{
			// Only the first line of the first error is kept; for an exception that is its type
			// and message, without the stack trace.
			failures.Add(stateId + ": " + GameWorld.Errors[0].Split('\n')[0]);
		}
	}
}
