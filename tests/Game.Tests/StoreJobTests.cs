/*
 * Drives purchases in the coin and crystal stores from clicks and checks the server requests
 * through the log lines the game writes. The constructor subscribes to Debug.OnLog after the world
 * starts, so m_log holds every line logged during the test, and assertions search it for
 * "GameServer received" entries. Crystal purchases go through SoomlaStore. CompleteNextPurchase
 * primes it so that the next purchase succeeds.
 */
using System.Collections.Generic;
using Soomla.Store;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Coin store (store items bought through TBuyStoreItem) and crystal store (Soomla billing stand-in: cancels every
// purchase unless the test's own call completes the next one).
public class StoreJobTests
{
	/// <summary>
	/// Full hierarchy path for GameObject.Find. It names the first instantiated crystal store item
	/// under the store screen, so it resolves only while crystalStore is loaded.
	/// </summary>
	private const string CrystalItem = "ShellRoot/m_mainContentPanel/CrystalStoreScreen(Clone)/m_contentTransform/CrystalStoreItem(Clone)";

	private readonly List<string> m_log = new List<string>();

	public StoreJobTests()
	{
		GameWorld.Reset();
		GameWorld.StartAtMenu();
		Debug.OnLog += (text, type) => m_log.Add(text);
	}



	static void Click(GameObject target)
	{
		ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
	}

	static void ClickThrough(string path, string nextState)
	{
		Click(StateBehavior.TopState.transform.Find(path).gameObject);
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop(nextState), 600));
		Engine.RunFrames(30);
	}

	static void CompleteNextPurchase()
	{
		// Sets the receipt fields the next purchase reports: the original JSON, a signature and an
		// order id. It must run before the item is clicked.
		SoomlaStore.CompleteNextPurchaseForTest(new Dictionary<string, string>
		{
			{ "originalJson", "{\"productId\":\"gempack0\",\"purchaseState\":0}" },
			{ "signature", "signature" },
			{ "orderId", "order-1" }
		});
	}

	[Fact]
	public void CoinStoreExpandsTheInventoryThroughTBuyStoreItem()
	{
		GameWorld.Open("store");
		ClickThrough("m_contentTransform/ExpandInventory", "expandInventoryPopup");
		ClickThrough("OkayButton", "expandConfirmPopup");

		// The logged TBuyStoreItem request must carry inventorySpace as its itemId.
		Assert.Contains(m_log, line => line.StartsWith("GameServer received TBuyStoreItem") && line.Contains("{\"itemId\":\"inventorySpace\"}"));
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void CrystalStorePurchaseIsCancelledByTheBillingStandInAndTheLoadingPopupClosed()
	{
		GameWorld.Open("crystalStore");
		Click(GameObject.Find(CrystalItem));
		// The loading popup appears first, then the cancelled purchase closes it and crystalStore
		// is back on top.
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("loadingServerPopup"), 60));
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("crystalStore"), 300));

		// A long further run checks that nothing reopens and that no receipt verification is sent
		// in that time.
		Engine.RunFrames(31 * 30);
		Assert.True(GameWorld.IsTop("crystalStore"));
		Assert.DoesNotContain(m_log, line => line.StartsWith("GameServer received TVerifyPurchaseReceipt"));
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void CompletedCrystalPurchaseIsVerifiedOnTheServerAndShowsTheFeedbackPopup()
	{
		GameWorld.Open("crystalStore");
		CompleteNextPurchase();
		Click(GameObject.Find(CrystalItem));
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("crystalFeedbackPopup"), 300));

		// The verify request carries gemPack0 as its itemId. receiptsToVerify ends as an empty
		// JSON object, so no receipt is left pending.
		Assert.Contains(m_log, line => line.StartsWith("GameServer received TVerifyPurchaseReceipt") && line.Contains("\"itemId\":\"gemPack0\""));
		Assert.Equal("{}", DataStore.Instance.Get<string>("receiptsToVerify", null));
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void NoGemsPopupOpensThePurchasePopupWhichHandsACompletedPurchaseToItsCaller()
	{
		bool? purchased = null;
		NoGemsPopupParameters parameters = new NoGemsPopupParameters();
		// The callback stores the flag it is handed: HasValue shows that it ran, and the value
		// shows whether the purchase completed.
		parameters.purchaseFinishedCallback = done => purchased = done;
		GameWorld.Open("noGemsPopup", parameters);
		ClickThrough("ButtonContinue", "purchasePopup");

		CompleteNextPurchase();
		Click(StateBehavior.TopState.transform.Find("m_contentTransform/CrystalStoreItem(Clone)").gameObject);
		Assert.True(GameWorld.RunUntil(() => purchased.HasValue, 300));
		Assert.True(purchased);
		Engine.RunFrames(30);
		// After handing back the result, the purchase popup stays open on top.
		Assert.True(GameWorld.IsTop("purchasePopup"));
		Assert.Empty(GameWorld.Errors);
	}
}
