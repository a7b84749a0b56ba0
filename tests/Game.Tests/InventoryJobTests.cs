/*
 * Drives the inventory, sell, expand, level-up and evolve screens with simulated pointer clicks
 * and frame steps, then checks both what the screens show and what the local player data holds
 * afterwards. The constructor starts each test from a fresh world at the main menu. The helpers
 * locate buttons, unit cards and labels under whichever state is on top of the StateBehavior
 * stack. Every click is followed by 30 frames, so a popup or state change can appear before the
 * next assertion runs.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Inventory, level up and evolve, walked from their states on the frame loop against the server stand-in.
public class InventoryJobTests
{
	public InventoryJobTests()
	{
		GameWorld.Reset();
		GameWorld.StartAtMenu();
		// Runs the menu for 30 more frames before the first click.
		Engine.RunFrames(30);
	}

	static PlayerDataDB Player
	{
		get { return GameMaster.Instance.LocalPlayerData; }
	}


	/// <summary>
	/// Sends the click straight to the target object with no raycast, so a covered or offscreen
	/// button still receives it.
	/// </summary>
	static void Click(GameObject target)
	{
		ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		Engine.RunFrames(30);
	}

	/// <summary>
	/// Matches the first descendant of the top state with this name. GetComponentsInChildren
	/// without includeInactive skips inactive objects, and First throws when nothing matches.
	/// </summary>
	static void ClickButton(string name)
	{
		Click(StateBehavior.TopState.GetComponentsInChildren<Transform>().First(t => t.name == name).gameObject);
	}

	/// <summary>
	/// Cards without inventory data are skipped. Last picks the final match when several cards show
	/// the same unit, and it throws when no card shows that unit.
	/// </summary>
	static UnitCardController Card(uint inventoryId)
	{
		return StateBehavior.TopState.GetComponentsInChildren<UnitCardController>()
			.Last(c => c.InventoryUnitData != null && c.InventoryUnitData.InventoryUnitId == inventoryId);
	}


	/// <summary>
	/// The path is relative to the top state's transform. If the path is wrong, Find returns null
	/// and the GetComponent call throws.
	/// </summary>
	static string Text(string path)
	{
		return StateBehavior.TopState.transform.Find(path).GetComponent<TMP_Text>().text;
	}

	/// <summary>
	/// Writes the unit straight into the local inventory under inventoryId, with no server request.
	/// Only the id and meta id are set, and every other field keeps its default.
	/// </summary>
	static InventoryUnitDataDB AddUnit(uint inventoryId, string metaId)
	{
		InventoryUnitDataDB unit = new InventoryUnitDataDB();
		unit.InventoryUnitId = inventoryId;
		unit.UnitMetaId = metaId;
		Player.SetUnit(inventoryId, unit);
		return unit;
	}

	[Fact]
	public void InventorySortsByCostAndSellsARareUnitAfterTheWarning()
	{
		// Unit 6 with meta "105" is the rare unit that the sell warning is expected to fire for.
		AddUnit(6, "105");
		GameWorld.Open("inventory");
		Assert.False(StateBehavior.TopState.transform.Find("ButtonSell").gameObject.activeSelf);
		// Before sorting, card 6 sits away from anchored position zero. Sorting by Cost must move
		// it there.
		Assert.NotEqual(0f, (Card(6).transform as RectTransform).anchoredPosition.x);
		ClickButton("ButtonFilter");
		Click(Object.FindObjectsOfType<FilterItem>().First(f => f.FilterText == "Cost").Button.gameObject);
		Assert.Equal("Cost", Text("m_filterCurrText"));
		Assert.Equal(Vector2.zero, (Card(6).transform as RectTransform).anchoredPosition);
		Assert.Empty(Object.FindObjectsOfType<FilterModal>());

		// The plain inventory screen is removed first, so the sell screen opens on top of the
		// menu.
		StateBehavior.RemoveTopState();
		GameWorld.Open("sellUnitInventory");
		OkraButton sell = StateBehavior.TopState.transform.Find("ButtonSell").GetComponent<OkraButton>();
		Click(Card(6).Button.gameObject);
		// Choosing a card is what enables the sell button.
		Assert.True(sell.interactable);
		ClickButton("ButtonSell");
		Assert.True(GameWorld.IsTop("sellWarningSmallPopup"));
		ClickButton("OkayButton");
		// The sale waits on a server answer, so the test polls for up to 300 frames. The sale has
		// ended once the screen is back on top and nothing is selected.
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("sellUnitInventory") && !sell.interactable, 300));
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void InventoryCardOpensItsOptionsThenItsDetailsCard()
	{
		GameWorld.Open("inventory");
		Click(Card(2).Button.gameObject);
		Assert.True(GameWorld.IsTop("unitOptionsPopup"));
		ClickButton("EvolveButton");
		// Evolve does nothing for this unit, so the options popup stays on top.
		Assert.True(GameWorld.IsTop("unitOptionsPopup"));
		ClickButton("DetailsButton");
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("detailsCard"), 300));
		TMP_Text[] labels = StateBehavior.TopState.GetComponentsInChildren<TMP_Text>();
		Assert.Equal("Tide Archer", labels.First(t => t.name == "m_unitNameText").text);
		// Unit 2 is the starting unit with meta "101", so its card shows level 1 of 30.
		Assert.Equal("Level 1/30", labels.First(t => t.name == "m_unitLevelText").text);
		Assert.Equal("Arc Shot", labels.First(t => t.name == "m_primaryAbilityNameLabel").text);
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void ExpandingTheInventoryBuysTheStoreItemAndConfirms()
	{
		GameWorld.Open("inventory");
		ClickButton("ButtonExpandInventory");
		Assert.True(GameWorld.IsTop("expandInventoryPopup"));
		Assert.Equal("Spend 1 crystal for 5 more inventory slots? You have 10 crystals.", Text("m_body"));
		ClickButton("OkayButton");
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("expandConfirmPopup"), 300));
		// The expansion adds 5 slots and reaches 50, so the capacity before was 45.
		Assert.Equal("Inventory expanded by 5 slots to 50.", Text("m_body"));
		ClickButton("OkayButton");
		// The confirm popup's OK is followed by a CancelButton click, which is expected to leave
		// the inventory on top.
		ClickButton("CancelButton");
		Assert.True(GameWorld.IsTop("inventory"));
		// The four starting units fill 4 of the 50 slots.
		Assert.Equal("4/50", Text("m_cardCountText"));
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void LevelUpFusesNothingWithoutAMaterialThenTheChosenOneIntoTheBaseUnit()
	{
		GameWorld.Open("levelUpUnitInventory");
		Click(Card(1).Button.gameObject);
		Assert.True(GameWorld.IsTop("levelUpUnit"));
		ClickButton("FuseButton");
		Assert.True(GameWorld.IsTop("levelUpUnit"));
		// With no material chosen, Fuse neither leaves the screen nor starts the fusion animation.
		Assert.Null(Object.FindObjectOfType<LevelUpTestController>());
		// The first child of the material panel is the first empty material slot, and its button
		// opens the material chooser.
		Click(StateBehavior.TopState.transform.Find("m_materialUnitsPanel").GetChild(0).Find("m_button").gameObject);
		Assert.True(GameWorld.IsTop("levelUpChooseMaterials"));
		Click(Card(4).Button.gameObject);
		ClickButton("ButtonOkay");
		Assert.True(GameWorld.IsTop("levelUpUnit"));
		// With unit 4 as material, the preview shows level 2 and no change in damage per second.
		Assert.Equal("2", Text("m_resultLevelText"));
		Assert.Equal("+0.0", Text("m_diffDpsText"));

		ClickButton("FuseButton");
		Assert.NotNull(Object.FindObjectOfType<LevelUpTestController>());
		// The animation controller exists while the fusion plays and is destroyed when it ends.
		// The test allows up to 600 frames for that.
		Assert.True(GameWorld.RunUntil(() => Object.FindObjectOfType<LevelUpTestController>() == null, 600));
		Assert.Null(Player.GetUnit(4));
		Assert.NotNull(Player.GetUnit(1));
		Assert.True(GameWorld.IsTop("levelUpUnit"));
		// Unit 4 has been used up, so the preview falls back to level 1.
		Assert.Equal("1", Text("m_resultLevelText"));
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void ClosingTheOptionsPopupAfterALevelUpShowsTheInventoryWithoutTheFusedMaterial()
	{
		GameWorld.Open("inventory");
		Click(Card(1).Button.gameObject);
		ClickButton("LevelUpButton");
		Assert.True(GameWorld.IsTop("levelUpUnit"));
		Click(StateBehavior.TopState.transform.Find("m_materialUnitsPanel").GetChild(0).Find("m_button").gameObject);
		Click(Card(4).Button.gameObject);
		ClickButton("ButtonOkay");
		ClickButton("FuseButton");
		Assert.True(GameWorld.RunUntil(() => Object.FindObjectOfType<LevelUpTestController>() == null, 600));
		ClickButton("ButtonBack");
		Assert.True(GameWorld.IsTop("unitOptionsPopup"));
		ClickButton("CancelButton");
		Assert.True(GameWorld.IsTop("inventory"));
		// One of the four starting units was fused away, which leaves 3 of the 50 slots used.
		Assert.Equal("3/50", Text("m_cardCountText"));
		Assert.DoesNotContain(StateBehavior.TopState.GetComponentsInChildren<UnitCardController>(),
			c => c.InventoryUnitData != null && c.InventoryUnitData.InventoryUnitId == 4);
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void EvolveIsOffWithoutItsMaterialThenPlaysTheAnimationAndComesBack()
	{
		InventoryUnitDataDB knight = Player.GetUnit(1);
		// Giving the knight the maximum level XP for its meta makes it eligible to evolve.
		knight.TotalXP = DataLibrary.Instance.GetUnitMeta("100").MaxLevelXp;
		GameWorld.Open("evolveUnitInventory");
		Click(Card(1).Button.gameObject);
		ClickButton("EvolveButton");
		Assert.True(GameWorld.IsTop("evolveUnit"));
		ClickButton("ButtonBack");
		// Unit 5 with meta "106" supplies the material that evolving needs.
		AddUnit(5, "106");
		Click(Card(1).Button.gameObject);
		Assert.True(GameWorld.IsTop("evolveUnit"));
		// The evolve screen shows a cost of 500 coins.
		Assert.Equal("500", Text("m_coinsRequiredText"));

		ClickButton("EvolveButton");
		Assert.NotNull(Object.FindObjectOfType<EvolveTestController>());
		Assert.True(GameWorld.RunUntil(() => Object.FindObjectOfType<EvolveTestController>() == null, 600));
		Assert.True(GameWorld.IsTop("evolveUnit"));
		// Once the evolve animation is gone, the screen shows the result card.
		Assert.True(StateBehavior.TopState.transform.Find("m_resultUnitCard").gameObject.activeSelf);
		Assert.Empty(GameWorld.Errors);
	}
}
