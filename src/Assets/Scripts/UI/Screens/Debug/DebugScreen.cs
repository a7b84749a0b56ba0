/*
 * Debug panel for editing the local player's stats and unit inventory and pushing those edits to
 * the server. Each edit button opens a text input. Its callback changes the local player data,
 * updates the shown value and marks the screen dirty, which enables the sync button. Added unit
 * meta ids collect in m_unitsToAdd until SendTransaction sends them with the current stats and
 * clears them on success. The screen also toggles static data-library flags, starts a test store
 * purchase, and logs store purchase events while enabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Soomla.Store;

public class DebugScreen : BaseShellScreen
{
#region Member Variables
	[SerializeField]
	private RectTransform m_contentPanel;
	[SerializeField]
	private TextInput m_textInput;
	[SerializeField]
	private TextMeshProUGUI m_xpValue;
	[SerializeField]
	private TextMeshProUGUI m_coinsValue;
	[SerializeField]
	private TextMeshProUGUI m_gemsValue;
	[SerializeField]
	private TextMeshProUGUI m_energyValue;
	[SerializeField]
	private TextMeshProUGUI m_inventorySizeValue;
	[SerializeField]
	private OkraButton m_syncButton;
	[SerializeField]
	private UnityEngine.UI.Toggle m_tonsOfDataToggle;
	[SerializeField]
	private UnityEngine.UI.Toggle m_enableAllChaptersToggle;

	/// <summary>
	/// Kept in step with the sync button's interactable state; change it only through SetDirty.
	/// </summary>
	bool m_dirty;
		
	
	/// <summary>
	/// Meta ids added since the last successful sync; a meta id added twice appears twice.
	/// </summary>
	List<string> m_unitsToAdd;
#endregion

#region Initialization
	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);
		
		PlayerDataDB pd = GameMaster.Instance.LocalPlayerData;
		PlayerStatsDB psd = pd.Stats;
		
		// Shown energy is computed for the current UTC time, while the energy value later sent is
		// the stored Stats.Energy.
		m_xpValue.text = string.Empty + psd.TotalXP;
		m_coinsValue.text = string.Empty + psd.Coins;
		m_gemsValue.text = string.Empty + psd.Gems;
		m_energyValue.text = string.Empty + pd.GetCurrentEnergy(System.DateTime.UtcNow);
		m_inventorySizeValue.text = string.Empty + pd.Stats.BonusInventorySpace;

		// A freshly initialized screen starts clean, so sync stays disabled until an edit is made.
		SetDirty(false);
				
		// Recreated on each Initialize, which drops ids left unsynced from an earlier visit.
		m_unitsToAdd = new List<string>();
		
		// The toggles mirror the current static flags, and their handlers write straight back to
		// DataLibrary.
		m_tonsOfDataToggle.isOn = DataLibrary.STRESS_TEST_ENABLED;
		m_enableAllChaptersToggle.isOn = DataLibrary.ALL_CHAPTERS_ENABLED;
	}
#endregion
	
#region Events

	private void OnEnable()
	{
		// Each subscription has a matching removal in OnDisable, so handlers are not added twice
		// when the screen is enabled again.
		StoreEvents.OnMarketPurchase += OnPurchase;
		StoreEvents.OnMarketPurchaseStarted += OnPurchaseStarted;
		StoreEvents.OnMarketPurchaseCancelled += OnPurchaseCanceled;
	}
	
	private void OnDisable()
	{		
		StoreEvents.OnMarketPurchase -= OnPurchase;
		StoreEvents.OnMarketPurchaseStarted -= OnPurchaseStarted;
		StoreEvents.OnMarketPurchaseCancelled -= OnPurchaseCanceled;
	}
	
	/// <summary>
	/// Logs the purchased item, the payload string and each extra key-value parameter the store
	/// reports.
	/// </summary>
	private void OnPurchase (PurchasableVirtualItem arg1, string arg2, Dictionary<string, string> arg3)
	{
		Debug.Log("item bought: " + arg1 + " with payload? " + arg2);
		Debug.Log("BeginParams");
		foreach(KeyValuePair<string, string> p in arg3)
		{
			Debug.Log(p.Key + " = " + p.Value);
		}
		Debug.Log("EndParams");
	}

	private void OnPurchaseStarted(PurchasableVirtualItem item)
	{
		Debug.Log("Purchase started: " + item);
	}
	private void OnPurchaseCanceled(PurchasableVirtualItem item)
	{
		Debug.Log("Purchase canceled: " + item);
	}
	
	
	public void TonsOfDataToggled(bool on)
	{
		DataLibrary.STRESS_TEST_ENABLED = on;
	}
	
	public void EnableAllChaptersToggled(bool on)
	{
		DataLibrary.ALL_CHAPTERS_ENABLED = on;
	}
	
	
	public override void ActionKey(string key)
	{
		// Clears the event system's selection before any key is handled.
		GameMaster.Instance.EventSystem.SetSelectedGameObject(null);
		if(key == "ClearData")
		{			
			// blow away player data
			GameMaster.Instance.ResetPlayerData();			
			// Sends a full-reset transaction right after the local reset, and returns so
			// base.ActionKey never sees this key.
			m_shellRoot.StartCoroutine(SendTransaction(true));
			return;
		}
		else if(key == "AddUnit")
		{
			m_textInput.DoInput((string inputString) =>
			{
				// Empty input or an unknown meta id leaves player data and the dirty flag
				// untouched.
				if(string.IsNullOrEmpty(inputString))
				{
					return;
				}
				
				UnitMetaData data = DataLibrary.Instance.GetUnitMeta(inputString);
				if(data == null)
				{
					Debug.LogWarning("Not a valid unit id: " + inputString);
					return;
				}
				
				PlayerDataDB playerData = GameMaster.Instance.LocalPlayerData;
				InventoryUnitDataDB playerUnit = new InventoryUnitDataDB();
				playerUnit.UnitMetaId = inputString;
				// A new inventory id from the player stats keys the unit in local data, and the
				// meta id is also queued for the server.
				playerUnit.InventoryUnitId = playerData.Stats.CreateNewInventoryUnitId();
				
				playerData.SetUnit(playerUnit.InventoryUnitId, playerUnit);
				SetDirty(true);
				
				m_unitsToAdd.Add(inputString);
				
				
			});		
			return;
		}
		else if(key == "AddAllUnits")
		{
            List<UnitMetaData> allUnits = DataLibrary.Instance.GetAllUnitMetas();
			PlayerDataDB playerData = GameMaster.Instance.LocalPlayerData;
			foreach(UnitMetaData data in allUnits)
			{
				// Meta ids starting with "-" and Basic-type units are skipped, and every other
				// unit gets a new inventory entry. This branch has no return, so the key also
				// reaches base.ActionKey.
				if(data.MetaId.StartsWith("-"))
				{
					continue;
				}
				if (data.UnitType == DamageType.Basic)
				{
					continue;
				}
				InventoryUnitDataDB playerUnit = new InventoryUnitDataDB();
				playerUnit.UnitMetaId = data.MetaId;
				playerUnit.InventoryUnitId = playerData.Stats.CreateNewInventoryUnitId();
				playerData.SetUnit(playerUnit.InventoryUnitId, playerUnit);
				SetDirty(true);
				
				m_unitsToAdd.Add(data.MetaId);
				
			}

		}
		else if(key == "TotalXpButton")
		{
			m_textInput.DoInput((string inputString) =>
			{
				uint val;
				// TryParse rejects input such as "-5", "abc" or values above uint.MaxValue; in
				// that case nothing changes and the screen stays as it was.
				if(uint.TryParse(inputString, out val))
				{
					GameMaster.Instance.LocalPlayerData.Stats.TotalXP = val;
					m_xpValue.text = string.Empty + val;
					SetDirty(true);
				}
			});
		}
		else if(key == "CoinsButton")
		{
			m_textInput.DoInput((string inputString) =>
			{
				uint val;
				if(uint.TryParse(inputString, out val))
				{
					GameMaster.Instance.LocalPlayerData.Stats.Coins = val;
					m_coinsValue.text = string.Empty + val;
					SetDirty(true);
				}
			});
		}
		else if(key == "GemsButton")
		{
			m_textInput.DoInput((string inputString) =>
			{
				uint val;
				if(uint.TryParse(inputString, out val))
				{
					GameMaster.Instance.LocalPlayerData.Stats.Gems = val;
					m_gemsValue.text = string.Empty + val;
					SetDirty(true);
				}
			});
		}
		else if(key == "EnergyButton")
		{
			m_textInput.DoInput((string inputString) =>
			{
				uint val;
				if(uint.TryParse(inputString, out val))
				{
					GameMaster.Instance.LocalPlayerData.Stats.Energy = val;
					m_energyValue.text = string.Empty + val;
					SetDirty(true);
				}
			});
		}
		else if(key == "InvSizeButton")
		{
			m_textInput.DoInput((string inputString) =>
			{
				uint val;
				if(uint.TryParse(inputString, out val))
				{
					GameMaster.Instance.LocalPlayerData.Stats.BonusInventorySpace = val;
					m_inventorySizeValue.text = string.Empty + val;
					SetDirty(true);
				}
			});
		}	
		else if(key == "ActPreview")
		{
			// Fire a state for the act preview screen
			StateBehavior.RunState("debugActInventory");
		}
		else if(key == "ClearTutorials")
		{
			GameMaster.Instance.TutorialManager.ResetTutorialsSeen();
		}
		else if(key == "SyncButton")
		{
			// With no pending edits, the key falls through to base.ActionKey instead.
			if(m_dirty)
			{
				m_shellRoot.StartCoroutine(SendTransaction(false));
				return;
			}
		}
		else if(key == "BuyGems0")
		{
			MarketItem mi = DataLibrary.Instance.GetMarketItem("gemPack0");
			if(mi != null)
			{
				Debug.Log("MarketItem: " + mi.ProductId + " price: " + mi.MarketPriceAndCurrency);				
				// The product id comes from the market item found under "gemPack0"; the outcome is
				// reported through the store events subscribed in OnEnable.
				SoomlaStore.BuyMarketItem(mi.ProductId, "somePayload");
			}
			else
			{
				Debug.Log ("Could not find market item");
			}
			return;
		}
		base.ActionKey(key);
	}
#endregion

#region Server Requests

	/// <summary>
	/// Shows a loading popup that cannot be cancelled and sends a transaction with the current
	/// stats and queued units. It then removes the popup and either clears the pending state or
	/// shows an error popup.
	/// </summary>
	IEnumerator SendTransaction(bool fullReset)
	{
		LoadingServerPopupParameters lspp = new LoadingServerPopupParameters();
		lspp.allowCancel = false;
		lspp.loadingBody = "Updating player data...";
		StateBehavior.RunState("loadingServerPopup", lspp);
		
		PlayerDataDB pd = GameMaster.Instance.LocalPlayerData;
		
		// An empty unit queue is sent as null rather than as an empty list.
		TDebug transaction = new TDebug(fullReset, pd.Stats.TotalXP, pd.Stats.Coins, pd.Stats.Gems,
			pd.Stats.Energy, pd.Stats.BonusInventorySpace, m_unitsToAdd.Count == 0? null : m_unitsToAdd);
		
		YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
		// The request starts before the half-second wait, so the popup stays up for at least 0.5 s
		// and for as long as the request takes.
		Coroutine netRequest = networkManager.SendRequest(transaction);

		yield return new WaitForSeconds(0.5f);

		yield return netRequest;

		// Removes the loading popup pushed above; it must come before the error popup is run so
		// that popup is not the one removed.
		StateBehavior.RemoveTopState();
		
		if(transaction.Success)
		{
			SetDirty(false);
			m_unitsToAdd.Clear();
		}
		else
		{
			// On failure the dirty flag and the queued units are kept, so the sync button can
			// retry the same changes.
			ErrorPopupParameters epp = new ErrorPopupParameters();
			epp.title = "Error Setting Data";
			epp.failReason = string.Format("Unable to set data.\n\nError Code: {0}", transaction.ErrorCodeString);
			StateBehavior.RunState("errorPopup", epp);				
		}

	}
#endregion

#region Helper Functions

	/// <summary>
	/// The one place that sets the flag and the sync button's state together.
	/// </summary>
	private void SetDirty(bool dirty)
	{
		m_dirty = dirty;
		m_syncButton.interactable = dirty;
	}
	
#endregion

#region Cleanup
	protected override void Cleanup ()
	{
		base.Cleanup();
	}
#endregion
}
