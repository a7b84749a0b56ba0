/*
 * Runs the crystal store. Initialize builds one item per in-app purchase entry, either from
 * prefabs or by filling premade items, then starts the store's billing service and subscribes to
 * its purchase events. A tap runs StartSoomlaPurchase, which shows a loading popup, asks the store
 * to buy, then waits out a timeout; each store event handler stops that coroutine through
 * m_purchaseStarted. A completed market purchase has its receipt verified by the server in
 * DoPurchaseTransaction, which offers a retry on failure. Cleanup reverses what Initialize set up,
 * so the two must stay paired.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Soomla.Store;

public class CrystalStoreScreen : GenericMenuScreen {
	/// <summary>
	/// Seconds StartSoomlaPurchase waits before showing a timeout error, unless a store event stops
	/// it first.
	/// </summary>
	private const float PURCHASE_TIMEOUT = 30f;

	/// <summary>
	/// Holds only the items created from prefabs; Cleanup recycles these, while premade items are
	/// just cleaned.
	/// </summary>
	private List<CrystalStoreItem> m_crystalMenuItems;

#pragma warning disable 0649
	[SerializeField]
	private string m_headerClothString;

	[SerializeField]
	private List<CrystalStoreItem> m_premadeStoreItems;
#pragma warning restore 0649

	/// <summary>
	/// Handle to the running StartSoomlaPurchase coroutine, set by PurchaseItem and nulled by each
	/// store event handler after stopping it.
	/// </summary>
	private Coroutine m_purchaseStarted;
	/// <summary>
	/// When set, a verified purchase calls this with true instead of opening the crystal feedback
	/// popup.
	/// </summary>
	private System.Action<bool> m_purchaseFinishedCallback;

	protected override void Awake() {
		base.Awake();

		m_crystalMenuItems = new List<CrystalStoreItem>();
	}

	public override void Initialize(StateParameters parameters) {
		base.Initialize(parameters);

		// Falls back to the default store header when no header key is assigned.
		if (m_headerClothString == null) {
			m_headerClothString = "headerClothStore";
		}

		if (m_headerClothString != null && m_header != null) {
			m_header.HeaderCloth = ResourceObjects.Load(m_headerClothString);
		}

		string csiPrefab = "CrystalStoreItem";

		List<InAppPurchaseItem> iaps = DataLibrary.Instance.GetAllIAPItems();
		// With no premade items, one prefab item is created per IAP entry and added to the menu
		// transforms. Otherwise premade items are filled in order and surplus ones are hidden: 4
		// premade and 3 entries hide the fourth. Entries beyond the premade count get no item.
		if (m_premadeStoreItems == null || m_premadeStoreItems.Count == 0) {
			foreach (InAppPurchaseItem iap in iaps) {
				CrystalStoreItem csi = CreateNewStoreItem(csiPrefab);
				UpdateItem(csi, iap);
				m_menuItemTransforms.Add(csi.transform as RectTransform);
			}
		} else {
			for (int i = 0; i < m_premadeStoreItems.Count; i++) {
				CrystalStoreItem csi = m_premadeStoreItems[i];

				if (i >= iaps.Count) {
					csi.gameObject.SetActive(false);
				} else {
					InAppPurchaseItem iap = iaps[i];
					csi.gameObject.SetActive(true);

					UpdateItem(csi, iap);

					// Premade items replace the localized title with the bare count in grouped
					// form, such as 1,200 under an en-US culture.
					csi.Title = string.Format("{0:n0}", csi.NumberOfCrystals);
				}
			}
		}

		// Each event subscribed here is removed again in Cleanup; both lists must change together.
		SoomlaStore.StartIabServiceInBg();

		StoreEvents.OnMarketPurchaseStarted += OnMarketPurchaseStarted;
		StoreEvents.OnMarketPurchase += OnMarketPurchase;
		StoreEvents.OnMarketPurchaseCancelled += OnMarketPurchaseCancelled;
		StoreEvents.OnUnexpectedErrorInStore += OnMarketError;

		m_purchaseStarted = null;
		m_purchaseFinishedCallback = null;

		CrystalStoreScreenParameters cssp = parameters as CrystalStoreScreenParameters;
		if (cssp != null) {
			m_purchaseFinishedCallback = cssp.purchaseFinishedCallback;
		}
	}

	/// <summary>
	/// Subscribes PurchaseItem on every call; Cleanup nulls OnMenuClicked on all items, so handlers
	/// don't pile up across visits.
	/// </summary>
	void UpdateItem(CrystalStoreItem csi, InAppPurchaseItem iap) {
		csi.NumberOfCrystals = iap.Rewards.Gems;
		csi.IsDeal = iap.IsDeal;
		if (iap.IsDeal) {
			InAppPurchaseItem.InAppPurchaseDealInfo dealInfo = iap.DealInfo;
			csi.TimeDealEnd = dealInfo.EndTime;
		}
		MarketItem mi = DataLibrary.Instance.GetMarketItem(iap.ItemId);
		csi.MarketItem = mi;
		csi.PackId = iap.ItemId;
		csi.OnMenuClicked += PurchaseItem;
	}

	/// <summary>
	/// The new item is placed one canvas width to the right, at the current bottom of the content,
	/// and then the content grows by the item's height. For example, with content 300 tall and an
	/// item 100 tall, the item sits at y = -300 and the content becomes 400.
	/// </summary>
	protected CrystalStoreItem CreateNewStoreItem(string prefabName) {
		//grab the menu item prefab, assign to a RectTransform
		GameObject menuItemPrefab = GameMaster.Instance.PrefabFactory.GetOrCreatePrefab(prefabName);

		CrystalStoreItem theCSI = menuItemPrefab.GetComponent<CrystalStoreItem>();
		
		RectTransform rt = theCSI.transform as RectTransform;
		//set its parent to the scrollview content
		RectTransform content = ContentTransform;
		rt.SetParent(content, false);
		
		//offset it so it can be slid into view from the bottom
		rt.anchoredPosition = new Vector2(m_shellRoot.CanvasReferenceWidth, -content.sizeDelta.y);
		
		//add a delta to the overall content size
		content.sizeDelta = new Vector2(content.sizeDelta.x, content.sizeDelta.y + rt.sizeDelta.y);

		//set some stats
		m_crystalMenuItems.Add(theCSI);

		return theCSI;
	}

	/// <summary>
	/// Without billing support no coroutine starts and an error popup opens instead.
	/// </summary>
	void PurchaseItem(CrystalStoreItem csi) {
		if (DataLibrary.Instance.IsBillingSupported) {
			m_purchaseStarted = m_shellRoot.StartCoroutine(StartSoomlaPurchase(csi));
		} else {
			ErrorPopupParameters epp = new ErrorPopupParameters();
			epp.title = Localization.Instance.Get("strErrorPurchaseGemsTitle");
			epp.failReason = Localization.Instance.Get("strErrorPurchaseGemsDisabledBody");
			
			StateBehavior.RunState("errorPopup", epp);
		}
	}

	/// <summary>
	/// Opens a non-cancellable loading popup, waits for transitions to finish, then asks the store
	/// to buy. Reaching the end of the wait means no store event stopped this coroutine, so it
	/// opens the timeout error through "errorPopupNoPush" with code -1.
	/// </summary>
	IEnumerator StartSoomlaPurchase(CrystalStoreItem csi) {
		LoadingServerPopupParameters lspp = new LoadingServerPopupParameters();
		lspp.allowCancel = false;
		lspp.loadingBody = Localization.Instance.Get("strLoadingPurchaseGems");
		StateBehavior.RunState("loadingServerPopup", lspp);

		//wait for any transitions to completely finish, in case we were previously transitioning before
		while (m_shellRoot.ActiveTransitions.Count > 0) {
			yield return null;
		}

		Debug.Log("start buymarketitem: " + csi.MarketItem.ProductId + ", " + csi.PackId);
		SoomlaStore.BuyMarketItem(csi.MarketItem.ProductId, csi.PackId);
		yield return new WaitForSeconds(PURCHASE_TIMEOUT);

		Debug.Log("buymarketitem timed out, show error");
		ErrorPopupParameters epp = new ErrorPopupParameters();
		epp.title = Localization.Instance.Get("strErrorPurchaseGemsTitle");
		epp.failReason = string.Format(Localization.Instance.Get("strErrorPurchaseGemsBody"), -1);
		
		StateBehavior.RunState("errorPopupNoPush", epp);
	}

	/// <summary>
	/// Only the timeout is stopped here; the loading popup stays up until a later event removes it.
	/// </summary>
	void OnMarketPurchaseStarted(PurchasableVirtualItem pvi) {
		Debug.Log("OnMarketPurchaseStarted");
		if (m_purchaseStarted != null) {
			m_shellRoot.StopCoroutine(m_purchaseStarted);
			m_purchaseStarted = null;
		}
	}

	void OnMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra) {
		Debug.Log("OnMarketPurchase");
		if (m_purchaseStarted != null) {
			m_shellRoot.StopCoroutine(m_purchaseStarted);
			m_purchaseStarted = null;
		}

		// A fresh id per market purchase; retries below reuse the same id, payload and extra data.
		string purchaseId = System.Guid.NewGuid().ToString();
		// The payload is passed in DoPurchaseTransaction's packId position.
		m_shellRoot.StartCoroutine(DoPurchaseTransaction(payload, extra, purchaseId));
	}

	void OnMarketPurchaseCancelled(PurchasableVirtualItem pvi) {
		Debug.Log("OnMarketPurchaseCancelled");
		if (m_purchaseStarted != null) {
			m_shellRoot.StopCoroutine(m_purchaseStarted);
			m_purchaseStarted = null;
		}

		// Removes the loading popup opened by StartSoomlaPurchase.
		StateBehavior.RemoveTopState();
	}

	void OnMarketError(string message) {
		Debug.Log("OnMarketError (started " + m_purchaseStarted + "): " + message);
		// An empty message becomes "-1", so the error body still shows a code.
		if (string.IsNullOrEmpty(message)) {
			message = "-1";
		}
		if (m_purchaseStarted != null) {
			m_shellRoot.StopCoroutine(m_purchaseStarted);
			m_purchaseStarted = null;
		}

		StateBehavior.RemoveTopState();

		ErrorPopupParameters epp = new ErrorPopupParameters();
		epp.title = Localization.Instance.Get("strErrorPurchaseGemsTitle");
		epp.failReason = string.Format(Localization.Instance.Get("strErrorPurchaseGemsBody"), message);
	
		StateBehavior.RunState("errorPopup", epp);
	}

	/// <summary>
	/// Splits the store's extra data into iOS and Android receipts and sends them with the pack id
	/// and purchase id for server verification.
	/// </summary>
	IEnumerator DoPurchaseTransaction(string packId, Dictionary<string, string> extra, string purchaseId) {
		Debug.Log("DoPurchaseTransaction: " + packId + ", extra: " + extra);

		string iosReceipt = null;
		string androidReceipt = null;
		DataLibrary.GetReceiptData(extra, out iosReceipt, out androidReceipt);

		TVerifyPurchaseReceipt transaction = new TVerifyPurchaseReceipt(packId, iosReceipt, androidReceipt, purchaseId);
		YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
		Coroutine netRequest = networkManager.SendRequest(transaction);
		yield return netRequest;

		// The loading popup is removed whatever the outcome, before any success or failure state
		// opens.
		StateBehavior.RemoveTopState();

		if (transaction.Success) {
			if (m_purchaseFinishedCallback != null) {
				m_purchaseFinishedCallback(true);
			} else {
				StateBehavior.RunState("crystalFeedbackPopup");
			}
		} else {
			RetryPopupParameters rpp = new RetryPopupParameters();
			rpp.title = Localization.Instance.Get("strErrorPurchaseGemsTitle");
			rpp.failReason = string.Format(Localization.Instance.Get("strErrorPurchaseGemsBody"), transaction.ErrorCodeString);
			// Accepting reopens the loading popup and reruns this method with the same arguments;
			// declining opens nothing further.
			rpp.retryFunction = delegate(bool retry) {
				if (retry) {
					LoadingServerPopupParameters lspp = new LoadingServerPopupParameters();
					lspp.allowCancel = false;
					lspp.loadingBody = Localization.Instance.Get("strLoadingPurchaseGems");
					StateBehavior.RunState("loadingServerPopup", lspp);

					m_shellRoot.StartCoroutine(DoPurchaseTransaction(packId, extra, purchaseId));
				}
			};
			StateBehavior.RunState("retryPopup", rpp);
		}
	}

	public override void ActionKey(string key) {
		// Cancel is handled as back by the base screen.
		if (key == "ButtonCancel") { //convert cancel button to back
			key = "ButtonBack";
		}

		base.ActionKey(key);
	}

	/// <summary>
	/// Recycles the created items and only cleans the premade ones. It then stops the billing
	/// service and removes the handlers added in Initialize before the base cleanup runs.
	/// </summary>
	protected override void Cleanup() {
		foreach (CrystalStoreItem csi in m_crystalMenuItems) {
			csi.Cleanup();
			GameMaster.Instance.PrefabFactory.RecyclePrefab(csi.gameObject);
		}
		m_crystalMenuItems.Clear();

		if (m_premadeStoreItems != null) {
			foreach (CrystalStoreItem csi in m_premadeStoreItems) {
				csi.Cleanup();
			}
		}

		SoomlaStore.StopIabServiceInBg();
		
		StoreEvents.OnMarketPurchaseStarted -= OnMarketPurchaseStarted;
		StoreEvents.OnMarketPurchase -= OnMarketPurchase;
		StoreEvents.OnMarketPurchaseCancelled -= OnMarketPurchaseCancelled;
		StoreEvents.OnUnexpectedErrorInStore -= OnMarketError;

		base.Cleanup();
	}
}
