/*
 * Walks the summon flow from clicks, checks the booster pack request through the log, and runs the
 * card unveil state directly with the player's existing units. The constructor subscribes to
 * Debug.OnLog after the world starts, so m_log holds what was logged during the test. Assertions
 * match m_log for the server request and for the unveil's transition-out. Without a gem change the
 * premium multiple summon leads to insufficientGemsPopup, so the ten-card test sets Gems to 50
 * first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Summoning: booster pack store, confirm, TRollBoosterPack on the server stand-in, card unveil, summary.
// The stand-in rolls nothing (its answer has no unit ids), so the unveil of real cards is driven from its state.
public class SummonJobTests
{
	private readonly List<string> m_log = new List<string>();

	public SummonJobTests()
	{
		GameWorld.Reset();
		GameWorld.StartAtMenu();
		Debug.OnLog += (text, type) => m_log.Add(text);
	}



	static void ClickThrough(string path, string nextState)
	{
		ExecuteEvents.Execute(StateBehavior.TopState.transform.Find(path).gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop(nextState), 600));
		Engine.RunFrames(30);
	}

	static string Text(string path)
	{
		return StateBehavior.TopState.transform.Find(path).GetComponent<TMPro.TextMeshProUGUI>().text;
	}

	[Fact]
	public void SummoningTenPremiumCardsRollsThePackOnTheServerAndEndsOnTheSummary()
	{
		GameWorld.Open("summon");
		Assert.Contains("Blaze Knight", Text("m_premiumSpecialText"));
		// Gems are set after summon opens and before the store, which then shows the cost and lets
		// the ten-roll purchase go ahead.
		GameMaster.Instance.LocalPlayerData.Stats.Gems = 50;

		ClickThrough("ButtonSummon", "boosterPackStore");
		Assert.Equal("50 crystals", Text("PremiumParent/Multiple/Cost"));
		ClickThrough("PremiumParent/Multiple/Button", "premiumUnitPopup");
		ClickThrough("ButtonSummon", "summonSummaryPopup");

		// The roll request must name premiumPack with numRolls 10.
		Assert.Contains(m_log, line => line.StartsWith("GameServer received TRollBoosterPack") && line.Contains("\"boosterPackId\":\"premiumPack\",\"numRolls\":10"));
		Assert.Equal("Premium Summon", Text("m_title"));
		ClickThrough("ButtonContinue", "boosterPackStore");
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void BackOnTheInsufficientGemsPopupClosesThePopupOnly()
	{
		GameWorld.Open("boosterPackStore");
		ClickThrough("PremiumParent/Multiple/Button", "insufficientGemsPopup");

		// Escape closes only the popup, leaving boosterPackStore on top.
		Input.PressKey(KeyCode.Escape);
		Engine.RunFrames(60);
		Assert.True(GameWorld.IsTop("boosterPackStore"));
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void ASingleSummonFinishesItsCardOnceAndEndsOnTheStore()
	{
		GameWorld.Open("boosterPackStore");
		ClickThrough("PremiumParent/Single/Button", "premiumUnitPopup");
		// A single summon returns straight to the store, without the summary popup.
		ClickThrough("ButtonSummon", "boosterPackStore");
		Engine.RunFrames(60);

		Assert.True(GameWorld.IsTop("boosterPackStore"));
		// Assert.Single requires exactly one transition-out line, so the unveiled card finishes
		// once.
		Assert.Single(m_log, line => line.StartsWith("CardUnveil OnTransitionOutFinished"));
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void BoosterPackStoreSendsAPlayerShortOfCrystalsToTheInsufficientGemsPopup()
	{
		GameWorld.Open("boosterPackStore");
		ClickThrough("PremiumParent/Multiple/Button", "insufficientGemsPopup");
		Assert.Equal("Insufficient Gems", Text("Title"));
		ClickThrough("OkayButton", "boosterPackStore");
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void CardUnveilShowsEachSummonedCardThenHandsBack()
	{
		PlayerDataDB player = GameMaster.Instance.LocalPlayerData;
		// Every unit already in the inventory is handed to the unveil as summoned. The first
		// unit's meta id is marked unseen.
		List<uint> ids = new List<uint>(player.UnitInventoryMap.Keys);
		SummonUnitsParameters parameters = new SummonUnitsParameters();
		parameters.inventoryIds = ids;
		parameters.unseenUnits = new List<string> { player.GetUnit(ids[0]).UnitMetaId };
		bool finished = false;
		parameters.summonUnitsFinished = () => finished = true;

		GameWorld.Open("boosterCardUnveilBasic", parameters);
		RawImage portrait = StateBehavior.TopState.transform.Find("Portrait").GetComponent<RawImage>();
		// The portrait texture is set after the state opens, so the test polls for it.
		Assert.True(GameWorld.RunUntil(() => portrait.texture != null, 300));

		// The wait bound grows with the number of cards, 300 per card: four units give 1200.
		Assert.True(GameWorld.RunUntil(() => finished, 300 * ids.Count));
		// Unveiling the unseen card removes it from unseenUnits. Once done, the unveil hands
		// control back to mainMenu.
		Assert.Empty(parameters.unseenUnits);
		Assert.True(GameWorld.IsTop("mainMenu"));
		Assert.Empty(GameWorld.Errors);
	}
}
