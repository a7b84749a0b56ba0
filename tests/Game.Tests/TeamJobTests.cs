/*
 * Drives the team editing screens through pointer events and frame stepping, then checks the first
 * party's member ids, the cost label and the popups reached. The constructor resets the world and
 * starts at the menu, so each test begins fresh. OpenTeamEdit must run before any Find path under
 * TeamPanel or InventoryArea can resolve. Drag sends pointer down and up to a card's portrait and
 * moves Input.mousePosition between them. Frames run between the steps so the per-frame drag code
 * sees each position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class TeamJobTests
{
	public TeamJobTests()
	{
		GameWorld.Reset();
		GameWorld.StartAtMenu();
	}


	/// <summary>
	/// Paths are relative to whichever state is on top, so the same path finds different objects as
	/// states are pushed.
	/// </summary>
	static Transform Find(string path)
	{
		return StateBehavior.TopState.transform.Find(path);
	}

	static void Click(string path)
	{
		ExecuteEvents.Execute(Find(path).gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
	}

	static void ClickThrough(string path, string nextState)
	{
		Click(path);
		// Fails the test if the expected state is not on top within the limit. The extra 30 frames
		// let the new screen settle before the next input.
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop(nextState), 600));
		Engine.RunFrames(30);
	}

	static Vector3 Center(Transform t)
	{
		RectTransform rt = (RectTransform)t;
		// Converts the rect's local center to world space, where the pointer is placed for a drag.
		return rt.localToWorldMatrix.MultiplyPoint(rt.rect.center);
	}

	static void Drag(Transform card, Vector3 to)
	{
		GameObject portrait = card.GetComponent<UnitCardController>().PortraitLongClick.gameObject;
		Input.mousePosition = Center(card);
		ExecuteEvents.Execute(portrait, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
		Engine.RunFrames(1);
		Input.mousePosition = to;
		Engine.RunFrames(2);
		ExecuteEvents.Execute(portrait, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
		Engine.RunFrames(1);
	}

	static List<uint> Party
	{
		get { return GameMaster.Instance.LocalPlayerData.Parties[0].PartyMemberIds; }
	}

	static void OpenTeamEdit()
	{
		StateBehavior.RunState("teamMenu");
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("teamMenu")));
		Engine.RunFrames(30);
		ClickThrough("ScrollRect/ContentPanel/EditTeam", "teamUnitSelect");
	}

	[Fact]
	public void EditingAPartyMovesUnitsOutAndInAndSendsItToTheServer()
	{
		OpenTeamEdit();
		Transform team = Find("TeamPanel");
		Transform inventory = Find("InventoryArea/InventoryPanel");

		// Dragging the third team card onto the inventory takes that member out, which leaves ids
		// 1 and 2.
		Drag(team.GetChild(2), Center(inventory));
		Assert.Equal(new uint[] { 1, 2 }, Party);
		// Clicking the slot that was just emptied must not leave the edit screen.
		ExecuteEvents.Execute(team.GetChild(2).GetComponent<UnitCardController>().Button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		Engine.RunFrames(30);
		Assert.True(GameWorld.IsTop("teamUnitSelect"));
		// Dropping the fourth card of the inventory's first row into the freed slot adds id 4.
		Drag(inventory.GetChild(0).GetChild(3), Center(team.GetChild(2)));
		Assert.Equal(new uint[] { 1, 2, 4 }, Party);
		Assert.Equal("9/12", Find("m_teamCostText").GetComponent<TMPro.TextMeshProUGUI>().text);

		Click("OkayButton");
		// Saving shows the server loading popup and then returns to the edit screen with the party
		// unchanged.
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("loadingServerPopup"), 60));
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("teamUnitSelect"), 300));
		Assert.Equal(new uint[] { 1, 2, 4 }, Party);
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void AnOverCostTeamIsNotSavedAndAnEmptyTeamCannotGoToBattle()
	{
		// Raising this unit's cost pushes the team total shown below to 15, against a limit of 12.
		DataLibrary.Instance.GetUnitMeta("103").TeamCost = 9;
		OpenTeamEdit();
		Transform team = Find("TeamPanel");
		Drag(Find("InventoryArea/InventoryPanel").GetChild(0).GetChild(3), Center(team.GetChild(2)));
		Assert.Equal("15/12", Find("m_teamCostText").GetComponent<TMPro.TextMeshProUGUI>().text);
		// A drop that goes over the cost limit leaves the party unchanged.
		Assert.Equal(new uint[] { 1, 2, 3 }, Party);

		ClickThrough("ButtonBack", "teamOverCostPopup");
		// 15 minus the limit of 12 gives the 3 named in the message.
		Assert.Equal("Your team is 3 over its cost limit of 12.", Find("m_overCostBody").GetComponent<TMPro.TextMeshProUGUI>().text);
		ClickThrough("OkayButton", "teamUnitSelect");

		// Resetting and confirming empties the party, and the battle check below relies on that.
		ClickThrough("ResetButton", "resetTeam");
		ClickThrough("OkayButton", "teamUnitSelect");
		Assert.Empty(Party);

		HelperUnitDataDB helper = new HelperUnitDataDB();
		helper.ImportFromJSON(new Dictionary<string, object> { { "playerId", "visitor1" }, { "basics", new Dictionary<string, object> { { "umd", "104" } } } });
		// The helper is registered under the same key that is set as helperId below, so team
		// select can find it.
		TGetHelper.HelperDict["visitor1"] = helper;
		DungeonStory story = DataLibrary.Instance.GetDungeonStory("mainStory");
		TeamSelectParameters tsp = new TeamSelectParameters();
		tsp.dungeonStory = story;
		tsp.dungeonAct = story.Acts[0];
		tsp.dungeonChapter = story.Acts[0].Chapters[0];
		tsp.helperId = "visitor1";
		StateBehavior.RunState("teamSelect", tsp);
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("teamSelect")));
		Engine.RunFrames(30);
		// With an empty party, the Battle button asks for confirmation instead of starting.
		ClickThrough("BattleButton", "teamEmptyConfirmPopup");
		ClickThrough("OkayButton", "teamSelect");

		// Adding members straight to the list and reopening team select tests the over-cost
		// warning without the editing UI.
		Party.AddRange(new uint[] { 4, 1, 2 });
		GameWorld.Open("teamSelect", tsp);
		Assert.True(Find("m_teamOverCostMessage").gameObject.activeSelf);
		Assert.Equal("This team is over its cost limit. Edit the team to battle with it.", Find("m_teamOverCostMessage").GetComponent<TMPro.TextMeshProUGUI>().text);
		Assert.Empty(GameWorld.Errors);
	}
}
