/*
 * Confirms a booster pack purchase and then runs it. Initialize reads the mode and the pack id,
 * count and cost, writes the cost-and-balance description and preloads the unveil state's
 * textures. Pressing summon starts SendTransaction, which shows a loading popup, sends the roll
 * request and, on success, opens the basic or premium unveil state with the returned units. When
 * that state finishes it calls CardUnveilFinished, or ShowDetails for a single unit not yet seen.
 * Failures open an error popup instead.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ConfirmUnitPurchasePopup : GenericConfirmPopup {
#pragma warning disable 0649
	[SerializeField]
	private TextMeshProUGUI m_description;

#pragma warning restore 0649
	/// <summary>
	/// Chooses the currency shown (coins for BasicUnit, gems for PremiumUnit), the description key,
	/// and which unveil state is preloaded and run.
	/// </summary>
	private enum UnitPurchaseMode {
		BasicUnit,
		PremiumUnit
	}

	private UnitPurchaseMode m_purchaseMode;
	private string m_boosterPackId;
	private int m_boosterPackCount;
	private long m_boosterPackCost;

	/// <summary>
	/// Filled by SendTransaction and read by the unveil callbacks; ShowDetails relies on index 0
	/// being the single unit bought.
	/// </summary>
	private List<InventoryUnitDataDB> m_unitsPurchased;
	/// <summary>
	/// Meta ids that were missing from the seen list before the purchase, each listed once. This
	/// list is passed to both the unveil state and the summary popup.
	/// </summary>
	private List<string> m_unseenUnitIds;

	public override void Initialize(StateParameters parameters) {
		base.Initialize(parameters);

		// A missing "mode" key falls back to BasicUnit.
		m_purchaseMode = GameUtil.ParseEnum(JSONUtil.GetStringFromJSON(parameters.StateJsonData, "mode", "BasicUnit"), UnitPurchaseMode.BasicUnit);
		ConfirmUnitPurchasePopupParameters cupp = parameters as ConfirmUnitPurchasePopupParameters;
		// Only ConfirmUnitPurchasePopupParameters carry the pack details. With any other parameter
		// type they keep their defaults and the description is not written here.
		if (cupp != null) {
			m_boosterPackId = cupp.boosterPackId;
			m_boosterPackCount = cupp.boosterPackCount;
			m_boosterPackCost = cupp.boosterPackCost;
			UpdateCurrency();
		}

		m_unitsPurchased = new List<InventoryUnitDataDB>();

		// Preloads the textures of the same unveil state that SendTransaction opens on success.
		m_shellRoot.StartCoroutine(GameUtil.AsyncPreloadStateTextures(m_purchaseMode == UnitPurchaseMode.PremiumUnit ? "boosterCardUnveilPremium" : "boosterCardUnveilBasic"));
	}

	/// <summary>
	/// Runs the base transition as its own coroutine, so the override below can do its own work
	/// first and then yield on it.
	/// </summary>
	IEnumerator BaseTransitionHelper(string transitionName) {
		return base.DoTransitionAnimationMain(transitionName);
	}

	protected override IEnumerator DoTransitionAnimationMain(string transitionName) {
		// Re-reads the balance when the popup is restored after states opened over it.
		if (transitionName == "DoIntroRestore") {
			UpdateCurrency();
		} 

		yield return StartCoroutine(BaseTransitionHelper(transitionName));
	}

	void UpdateCurrency() {
		PlayerDataDB playerData = GameMaster.Instance.LocalPlayerData;

		string baseKey = m_purchaseMode == UnitPurchaseMode.BasicUnit ? "strBoosterPacksConfirmNormalDescription" : "strBoosterPacksConfirmPremiumDescription";
		// Only counts above 1 use the plural card key; a count of 1 or 0 uses the singular one.
		string cardCount = m_boosterPackCount > 1 ? "strBoosterPacksConfirmCardMultiple" : "strBoosterPacksConfirmCardSingle";
		long currency = m_purchaseMode == UnitPurchaseMode.BasicUnit ? playerData.Stats.Coins : playerData.Stats.Gems;
		// Format arguments: {0} cost, {1} pack count, {2} localized card word, {3} current coins
		// or gems.
		m_description.text = string.Format(Localization.Instance.Get(baseKey), m_boosterPackCost, m_boosterPackCount, Localization.Instance.Get(cardCount), currency);
	}
	
	public override void ActionKey(string key) {
		if (key == "ButtonCancel") { //convert cancel button to back
			key = "ButtonBack";
		} else if (key == "ButtonSummon") {
			m_shellRoot.StartCoroutine(SendTransaction());
		}
		base.ActionKey(key);
	}
	
	IEnumerator SendTransaction() {
		// This copy of the seen list is taken before the request, and the unseen test below
		// compares against it. seenUnits, read later, holds the live list instead.
		List<string> unitsSeen = new List<string>(GameMaster.Instance.LocalPlayerData.UnitsSeen);

		// start loading
		LoadingServerPopupParameters lspp = new LoadingServerPopupParameters();
		lspp.loadingBody = Localization.Instance.Get("strLoadingPurchaseBoosterPacks");
		StateBehavior.RunState("loadingServerPopup", lspp);
		
		List<string> seenUnits = GameMaster.Instance.LocalPlayerData.UnitsSeen;

		TRollBoosterPack transaction = new TRollBoosterPack(m_boosterPackId, (uint)m_boosterPackCount);
		YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
		// The request starts here, so the half-second wait below runs alongside it and the loading
		// popup stays up for at least that long.
		Coroutine netRequest = networkManager.SendRequest(transaction);

		//this is so the loading popup doesn't flash too quickly
		yield return new WaitForSeconds(0.5f);

		yield return netRequest;

		// remove loading
		StateBehavior.RemoveTopState();
		
		if (transaction.Success) {
			UpdateCurrency();

			List<uint> unitIds = transaction.ReturnUnitIds;

			bool showingDetails = false;
			SummonUnitsParameters bcup = new SummonUnitsParameters();

			m_unseenUnitIds = new List<string>();

			// Ids the local player data can't resolve are logged and skipped. A meta id enters the
			// unseen list once, so two new copies of one unit give one entry.
			foreach (uint unitId in unitIds) {
				InventoryUnitDataDB unit = GameMaster.Instance.LocalPlayerData.GetUnit(unitId);
				if (unit == null) {
					Debug.LogError("couldn't load InventoryUnitDataDB for " + unitId);
				} else {
					m_unitsPurchased.Add(unit);

					if (!unitsSeen.Contains(unit.UnitMetaId) && !m_unseenUnitIds.Contains(unit.UnitMetaId)) {
						m_unseenUnitIds.Add(unit.UnitMetaId);
					}
				}
			}

			// A single-pack buy whose first unit is still absent from the live seen list sends the
			// unveil's finish to ShowDetails instead of CardUnveilFinished.
			if (m_boosterPackCount == 1 && m_unitsPurchased.Count > 0) {
				InventoryUnitDataDB firstUnit = m_unitsPurchased[0];
				string unitMetaId = firstUnit.UnitMetaId;

				Debug.Log("checking single unit seen: " + unitMetaId);
				if (!seenUnits.Contains(unitMetaId)) {
					Debug.Log("haven't seen unit, going to detailscard after");
					m_unitsPurchased.Add(firstUnit); //add another copy for the details screen
					bcup.summonUnitsFinished = ShowDetails;
					showingDetails = true;
				}
			}

			if (!showingDetails) {
				bcup.summonUnitsFinished = CardUnveilFinished;
			}

			// All returned ids are passed on, including any whose lookup failed above.
			bcup.inventoryIds = unitIds;
			bcup.unseenUnits = m_unseenUnitIds;

			StateBehavior.RunState(m_purchaseMode == UnitPurchaseMode.PremiumUnit ? "boosterCardUnveilPremium" : "boosterCardUnveilBasic", bcup);
		} else {
			ErrorPopupParameters epp = new ErrorPopupParameters();
			epp.title = Localization.Instance.Get("strErrorPurchaseBoosterPackFailTitle");
			// A full inventory has its own message; every other failure shows the server's error
			// code string.
			if (transaction.ErrorCode == OkraErrorCode.InventoryFull) {
				epp.failReason = Localization.Instance.Get("strErrorPurchaseBoosterPackFailFull");
			} else {
				epp.failReason = string.Format(Localization.Instance.Get("strErrorPurchaseBoosterPackFailGeneric"), transaction.ErrorCodeString);
			}
			StateBehavior.RunState("errorPopup", epp);
		}
	}

	/// <summary>
	/// Removes the unveil state. Only multi-pack buys then open a summary; after a single pack
	/// nothing further is opened here.
	/// </summary>
	void CardUnveilFinished() {
		Debug.Log("cardunveilfinished, remove topstate");
		StateBehavior.RemoveTopState();

		if (m_boosterPackCount > 1) {
			SummonSummaryPopupParameters sspp = new SummonSummaryPopupParameters();
			sspp.isPremium = m_purchaseMode == UnitPurchaseMode.PremiumUnit;
			// Passes a copy so the summary doesn't share this popup's list.
			sspp.unitsSummoned = new List<InventoryUnitDataDB>(m_unitsPurchased);
			sspp.unseenUnitIds = m_unseenUnitIds;
			
			StateBehavior.RunState("summonSummaryPopup", sspp);
		}
	}

	/// <summary>
	/// Removes the unveil state and opens a details card for m_unitsPurchased[0], with stats built
	/// for that unit's level.
	/// </summary>
	void ShowDetails() {
		Debug.Log("starting detailscard");
		StateBehavior.RemoveTopState();

		DetailsCardParameters s = new DetailsCardParameters();
		InventoryUnitDataDB unitData = m_unitsPurchased[0];
		UnitMetaData metaData = DataLibrary.Instance.GetUnitMeta(unitData.UnitMetaId);
		s.metaData = metaData;
		UnitStatsCard statsCard = metaData.CreateStatsCardByUnitLevel(unitData.Level);
		s.statsCard = statsCard;
		StateBehavior.RunState("detailsCard", s);
	}
}
