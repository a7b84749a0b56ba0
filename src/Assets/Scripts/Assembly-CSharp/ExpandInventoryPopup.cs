/*
 * Runs the popup that offers extra inventory space for gems. Initialize looks up the store item
 * and fills the body text, and the text is re-read when the screen is restored. Okay checks the
 * bonus-space cap and then the gem balance before starting DoTransaction, which shows a loading
 * popup, sends the purchase and opens a confirm or error popup. The optional finish callback runs
 * when the popup closes for deletion.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;

public class ExpandInventoryPopup : BaseShellScreen {

	public const string	EXPAND_INVENTORY_STORE_ITEM	= "inventorySpace";

	[SerializeField] private TextMeshProUGUI	m_body;

	private System.Action<bool> m_finishCallback;

	private StoreItem	m_expandStoreItem	= null;

	public override void Initialize(StateParameters parameters) {

		base.Initialize(parameters);

		// Cleared first so a callback from an earlier use is not kept when the new parameters
		// carry none.
		m_finishCallback = null;

		ExpandInventoryPopupParameters epp = parameters as ExpandInventoryPopupParameters;
		if (epp != null) {
			m_finishCallback		= epp.finishCallback;
		}

		// UpdateBody and the purchase code read this item without a null check, so the store data
		// must contain it.
		m_expandStoreItem = DataLibrary.Instance.GetStoreItem(EXPAND_INVENTORY_STORE_ITEM);

		UpdateBody();
	}

	protected override IEnumerator DoTransitionAnimationMain(string transitionName) {
		// Re-reads the gem counts when the screen comes back on top.
		if (transitionName == "DoIntroRestore") {
			UpdateBody();
		}
		yield return StartCoroutine(base.DoTransitionAnimationMain(transitionName));
	}

	private void UpdateBody() {
		PlayerDataDB localPlayerData	= GameMaster.Instance.LocalPlayerData;
		long		priceGems			= m_expandStoreItem.Cost.Gems;
		long		playerGems			= localPlayerData.Stats.Gems;
		// Singular wording only for exactly one; zero and other counts use the plural key.
		string		priceGemsString		= Localization.Instance.Get(priceGems == 1 ? "strCrystal" : "strCrystals");
		string		playerGemsString	= Localization.Instance.Get(playerGems == 1 ? "strCrystal" : "strCrystals");
		// Format arguments: {0} price, {1} its unit word, {2} space granted, {3} player's gems,
		// {4} their unit word.
		m_body.text						= string.Format(Localization.Instance.Get("strExpandInventoryBody"), priceGems, priceGemsString, m_expandStoreItem.Rewards.BonusInventorySpace, playerGems, playerGemsString);
	}
	
	public override void ActionKey(string key) {

		if (key == "CancelButton") {
			// Renamed so the base class handles cancel as an ordinary back action.
			key = "ButtonBack";
		} else if (key == "OkayButton") {

			PlayerDataDB localPlayerData = GameMaster.Instance.LocalPlayerData;

			// The cap is tested before the gem balance, so a player at the cap sees the cap error
			// even without enough gems.
			if (localPlayerData.Stats.BonusInventorySpace >= GameConstants.BonusInventorySpaceCap) {
				ErrorPopupParameters errorPopupParameters		= new ErrorPopupParameters();
				errorPopupParameters.title						= Localization.Instance.Get("strErrorEnergyFullTitle");
				errorPopupParameters.failReason					= Localization.Instance.Get("strErrorEnergyFullBody");
				StateBehavior.RunState("errorPopupNoPush", errorPopupParameters);

			} else if (localPlayerData.Stats.Gems < m_expandStoreItem.Cost.Gems) {
				StateBehavior.RunState("insufficientGemsPopup");

			} else {
				// Started on the shell root rather than on this screen, so the transaction
				// coroutine is not tied to this behaviour's own game object.
				m_shellRoot.StartCoroutine(DoTransaction());
			}
		}

		base.ActionKey(key);
	}

	public override void OnTransitionOutFinished(bool shouldDelete) {
		Debug.Log(		"Expandinventorypopup ontransitionoutfinished(" + shouldDelete + "), callback: " + m_finishCallback);
		// Passes true on every deleting close, whatever happened to the purchase.
		if (shouldDelete && m_finishCallback != null) {
			m_finishCallback.Invoke(true);
		}

		base.OnTransitionOutFinished(shouldDelete);
	}

	private IEnumerator DoTransaction() {
		LoadingServerPopupParameters lspp = new LoadingServerPopupParameters();
		lspp.allowCancel				= false;
		lspp.loadingBody				= Localization.Instance.Get("strLoadingExpandInventory");
		StateBehavior.RunState("loadingServerPopup", lspp);

		// Send off the backend request
		TBuyStoreItem	transaction		= new TBuyStoreItem(m_expandStoreItem.ItemId);
		YahooNetworkManager networkManager	= GameMaster.Instance.NetworkManager;
		Coroutine networkRequest = networkManager.SendRequest(transaction);

		// The loading popup stays at least half a second even when the request returns sooner.
		yield return new WaitForSeconds(0.5f);
		yield return networkRequest;
		// Removes the loading popup pushed above; it must still be the top state here.
		StateBehavior.RemoveTopState();

		if (transaction.Success) {
			ExpandConfirmPopupParameters ecpp	= new ExpandConfirmPopupParameters();
			ecpp.inventorySpaceAdded			= m_expandStoreItem.Rewards.BonusInventorySpace;
			StateBehavior.RunState("expandConfirmPopup", ecpp);

		} else {
			ErrorPopupParameters epp			= new ErrorPopupParameters();
			epp.title							= Localization.Instance.Get("strErrorExpandInventoryTitle");
			epp.failReason						= string.Format(Localization.Instance.Get("strErrorExpandInventoryBody"), transaction.ErrorCodeString);
			StateBehavior.RunState("errorPopup", epp);
		}
	}
}

public class ExpandInventoryPopupParameters : StateParameters{
	public System.Action<bool>	finishCallback;
}
