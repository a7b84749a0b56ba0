/*
 * Checks two main-menu widgets on a fresh world started at the menu. The inventory's page swipe
 * must turn the page only on a long drag, and a search from page two must show its single page of
 * results. The Escape key must back out of the settings screen. Drags are sent as raw pointer
 * events, and frames are stepped between steps so the screens can update.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class MenuWidgetTests
{
	public MenuWidgetTests()
	{
		GameWorld.Reset();
		GameWorld.StartAtMenu();
		Engine.RunFrames(30);
	}

	/// <summary>
	/// Sends one begin-drag, one drag step carrying the whole horizontal distance as its delta, and
	/// one end-drag, all at height 500.
	/// </summary>
	static void Drag(GameObject target, float fromX, float toX)
	{
		PointerEventData data = new PointerEventData(EventSystem.current);
		data.position = new Vector2(fromX, 500);
		ExecuteEvents.Execute(target, data, ExecuteEvents.beginDragHandler);
		data.delta = new Vector2(toX - fromX, 0);
		data.position = new Vector2(toX, 500);
		ExecuteEvents.Execute(target, data, ExecuteEvents.dragHandler);
		ExecuteEvents.Execute(target, data, ExecuteEvents.endDragHandler);
	}

	[Fact]
	public void InventoryPageTurnsOnALongSwipeOnlyAndASearchFromPageTwoShowsTheOnePageFound()
	{
		PlayerDataDB player = GameMaster.Instance.LocalPlayerData;
		// Adds 40 copies of the helper unit's meta under freshly created ids, so the inventory
		// spans more than one page.
		for (int i = 0; i < 40; i++)
		{
			InventoryUnitDataDB unit = new InventoryUnitDataDB();
			unit.UnitMetaId = player.GetUnit(player.HelperInventoryUnitId).UnitMetaId;
			unit.InventoryUnitId = player.Stats.CreateNewInventoryUnitId();
			player.SetUnit(unit.InventoryUnitId, unit);
		}
		StateBehavior.RunState("inventory");
		Assert.True(GameWorld.RunUntil(() => StateBehavior.TopState.StateId == "inventory", 300));
		Engine.RunFrames(60);
		Transform inventory = StateBehavior.TopState.transform;
		GameObject swipe = inventory.Find("m_pageSwipe").gameObject;

		// A 20-pixel drag is too short to turn the page, so page 1 stays.
		Drag(swipe, 400, 380);
		Engine.RunFrames(60);
		Assert.StartsWith("1/", inventory.Find("m_pageText").GetComponent<TMPro.TMP_Text>().text);
		// A 400-pixel leftward drag moves to page 2.
		Drag(swipe, 500, 100);
		Engine.RunFrames(60);
		Assert.StartsWith("2/", inventory.Find("m_pageText").GetComponent<TMPro.TMP_Text>().text);

		StateBehavior.TopState.ActionKey("SearchButton");
		// The search opens the on-screen keyboard, and submitting "Druid" applies the search.
		TouchScreenKeyboard.Submit("Druid");
		Engine.RunFrames(60);
		Assert.Equal("1/1", inventory.Find("m_pageText").GetComponent<TMPro.TMP_Text>().text);
		// The search result includes a card for meta "102".
		Assert.Contains(inventory.GetComponentsInChildren<UnitCardController>(), c => c.InventoryUnitData != null && c.InventoryUnitData.UnitMetaId == "102");
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void EscapeBacksOutOfTheTopScreen()
	{
		StateBehavior.RunState("settings");
		Assert.True(GameWorld.RunUntil(() => StateBehavior.TopState.StateId == "settings", 300));
		Engine.RunFrames(30);

		// Only the Escape key is pressed. The test then polls until the main menu is back on top.
		Input.PressKey(KeyCode.Escape);
		Assert.True(GameWorld.RunUntil(() => StateBehavior.TopState.StateId == "mainMenu", 300));
		Assert.Empty(GameWorld.Errors);
	}
}
