/*
 * Plays the story path from storySelect through act, chapter, helper and team selection to the
 * battle Loading state, then checks the parameters handed to it. A second test fills the inventory
 * past capacity to reach the capacity popup from storySelect and backs out of it. Each test starts
 * from a fresh world at the menu.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Story select to battle start. The server stand-in keeps no other players, so the test puts the visitor the real
// server would send into the player's data and TGetHelper's cache; it also sets the next end of day the real
// server's login would set, or story select sends the player back to the startup for the daily login.
public class StoryJobTests
{
	public StoryJobTests()
	{
		GameWorld.Reset();
		GameWorld.StartAtMenu();
		// Sets the end of day one day past the current server time.
		GameMaster.Instance.LocalPlayerData.Times.NextEndOfDayTime = GameMaster.Instance.NetworkManager.CurrentServerTime.AddDays(1);
	}


	static void ClickThrough(string path, string nextState)
	{
		ExecuteEvents.Execute(StateBehavior.TopState.transform.Find(path).gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop(nextState), 600));
		Engine.RunFrames(30);
	}

	[Fact]
	public void StoryActChapterHelperAndTeamStartTheBattleLoading()
	{
		// The helper record is built from JSON fields: playerId, a display name, inventoryId
		// passed as a long and basics holding the unit meta id "104". It is cached under its
		// playerId and listed as the player's only visitor, so friendSelect can show it.
		HelperUnitDataDB helper = new HelperUnitDataDB();
		helper.ImportFromJSON(new Dictionary<string, object> { { "playerId", "visitor1" }, { "display", "Vera" }, { "inventoryId", 7L }, { "basics", new Dictionary<string, object> { { "umd", "104" } } } });
		TGetHelper.HelperDict["visitor1"] = helper;
		GameMaster.Instance.LocalPlayerData.Visitors = new List<string> { "visitor1" };

		StateBehavior.RunState("storySelect");
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("storySelect")));
		Engine.RunFrames(30);
		ClickThrough("ScrollArea/ContentPanel/mainStory/Header", "normalActSelect");
		// The act header click keeps normalActSelect on top before its chapter button is used.
		ClickThrough("ScrollArea/ContentPanel/mainStory_act1/Header", "normalActSelect");
		ClickThrough("ScrollArea/ContentPanel/mainStory_act1/m_normalChaptersContentPanel/strStoryMainAct1Chapter1/Button", "friendSelect");
		// Find takes the first FriendListItem(Clone) child, which must be the visitor, as HelperId
		// asserts below.
		ClickThrough("ScrollRect/ContentPanel/FriendListItem(Clone)/m_button", "teamSelect");
		Assert.Equal("Forest Edge", StateBehavior.TopState.transform.Find("m_chapterNameText").GetComponent<TMPro.TextMeshProUGUI>().text);

		ExecuteEvents.Execute(StateBehavior.TopState.transform.Find("BattleButton").gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		Assert.True(GameWorld.RunUntil(() => StateBehavior.TopState is Loading, 600));
		// Loading keeps its parameters in a non-public field, so they are read here by reflection.
		BattleRootParameters brp = (BattleRootParameters)typeof(Loading).GetField("m_stateParameters", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(StateBehavior.TopState);
		Assert.Equal("mainStory", brp.DungeonStory.StoryId);
		// Act and chapter are zero-based indexes, so act 1, chapter 1 give 0 and 0.
		Assert.Equal(0, brp.Act);
		Assert.Equal(0, brp.Chapter);
		Assert.Equal("visitor1", brp.HelperId);
		// The party ends with the helper's unit, taken from the meta id in its basics.
		Assert.Equal(new[] { "100", "101", "102", "104" }, brp.Party.ConvertAll(u => u.UnitMetaId).ToArray());
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void BackOnTheCapacityPopupLeavesStorySelectWithoutShowingItAgain()
	{
		PlayerDataDB player = GameMaster.Instance.LocalPlayerData;
		// Adds units with fresh inventory ids, so no key is overwritten. The loop ends as soon as
		// OverInventoryCapacity is true; if it is already true, no unit is added.
		while (!player.OverInventoryCapacity())
		{
			InventoryUnitDataDB unit = new InventoryUnitDataDB();
			unit.UnitMetaId = "101";
			unit.InventoryUnitId = player.Stats.CreateNewInventoryUnitId();
			player.SetUnit(unit.InventoryUnitId, unit);
		}
		StateBehavior.RunState("storySelect");
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("capacityReachedPopup")));
		Engine.RunFrames(30);

		// Escape acts as back on the capacity popup. After it closes, storySelect is the top
		// state.
		Input.PressKey(KeyCode.Escape);
		Engine.RunFrames(60);
		Assert.True(GameWorld.IsTop("storySelect"));
		Assert.Empty(GameWorld.Errors);
	}
}
