/*
 * Drives the screen where a unit is evolved into its next form. When it opens, it shows the base
 * unit's stats and builds one ingredient card for each material the first evolution needs, picking
 * an owned unit for each where it can. It then shows the result unit's stats next to the base
 * unit's, with colored differences. Pressing evolve sends a server transaction, then plays an
 * animation screen that calls back into this screen by method name. On return, MoveScreenIn
 * reloads the unit and rebuilds every panel. UpdateMaterialUnits must run before
 * UpdateResultStats, because it loads m_evolutions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PlayerIOClient;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Carries the inventory unit to be evolved into Initialize.
/// </summary>
public class EvolveUnitScreenParameters : StateParameters
{
	public InventoryUnitDataDB baseUnit;
}

public class EvolveUnitScreen : BaseShellScreen
{
	/// <summary>
	/// Orders units by ascending Level and puts null entries after non-null ones; used to sort
	/// candidate material units before one is chosen.
	/// </summary>
	private class InverseLevelComparer : IComparer<InventoryUnitDataDB>
	{
		public InverseLevelComparer()
		{
		}
		
		public int Compare(InventoryUnitDataDB first, InventoryUnitDataDB second)
		{
			if ((first != null) && (second != null))
			{
				int reverseComparison = first.Level.CompareTo(second.Level);
				return reverseComparison;
			}
			else if ((first == null) && (second == null))
			{
				return 0;
			}
			else if (first != null)
			{
				return -1;
			}
			
			return 1;
		}
	}
	
	/// <summary>
	/// Every ingredient card, material cards first, then the disabled filler cards; each is
	/// recycled through the prefab factory when the list is rebuilt or the screen is cleaned up.
	/// </summary>
	private List<SortableUnit> m_evolveCardItems;
	/// <summary>
	/// One entry per material of the current evolution, in the same order as the first cards of
	/// m_evolveCardItems, which lets UpdatePartyStatus match them by index; a null entry means no
	/// owned unit of that material exists.
	/// </summary>
	private List<InventoryUnitDataDB> m_materialUnitsToUse;
	
	[SerializeField]
	private TextMeshProUGUI m_coinsRequiredText;
	
	[SerializeField]
	private RectTransform m_ingredientUnitsParent;
	
	[SerializeField]
	private TextMeshProUGUI m_unitName;
	
	[SerializeField]
	private UnitCardController m_baseUnitCard;
	
	[SerializeField]
	private TextMeshProUGUI m_baseUnitLevel;
	
	[SerializeField]
	private TextMeshProUGUI m_baseUnitPower;
	
	[SerializeField]
	private TextMeshProUGUI m_baseUnitHP;
	
	[SerializeField]
	private TextMeshProUGUI m_baseUnitDPS;

	[SerializeField]
	private UnitCardController m_resultUnitCard;

	[SerializeField]
	private TextMeshProUGUI m_resultUnitLevel;

	[SerializeField]
	private TextMeshProUGUI m_resultUnitPower;

	[SerializeField]
	private TextMeshProUGUI m_resultUnitHP;

	[SerializeField]
	private TextMeshProUGUI m_resultUnitDPS;

	/// <summary>
	/// All three colors default to clear, so the diff texts are invisible unless the colors are set
	/// on the component.
	/// </summary>
	[SerializeField]
	private Color m_resultHigherColor = Color.clear;
	
	[SerializeField]
	private Color m_resultSameColor = Color.clear;
	
	[SerializeField]
	private Color m_resultLowerColor = Color.clear;

	[SerializeField]
	private TextMeshProUGUI m_resultUnitLevelDiff;

	[SerializeField]
	private UnityEngine.UI.Image m_resultUnitLevelHigher;
	
	[SerializeField]
	private UnityEngine.UI.Image m_resultUnitLevelLower;

	[SerializeField]
	private TextMeshProUGUI m_resultUnitPowerDiff;

	[SerializeField]
	private UnityEngine.UI.Image m_resultUnitPowerHigher;
	
	[SerializeField]
	private UnityEngine.UI.Image m_resultUnitPowerLower;

	[SerializeField]
	private TextMeshProUGUI m_resultUnitHPDiff;

	[SerializeField]
	private UnityEngine.UI.Image m_resultUnitHPHigher;
	
	[SerializeField]
	private UnityEngine.UI.Image m_resultUnitHPLower;

	[SerializeField]
	private TextMeshProUGUI m_resultUnitDPSDiff;

	[SerializeField]
	private UnityEngine.UI.Image m_resultUnitDPSHigher;
	
	[SerializeField]
	private UnityEngine.UI.Image m_resultUnitDPSLower;
	
	[SerializeField]
	private OkraButton m_levelUpButton;

	[SerializeField]
	private OkraButton m_evolveButton;
	
	/// <summary>
	/// Set once the evolve animation screen is created; while it is non-null, ActionKey ignores
	/// every key.
	/// </summary>
	private EvolveTestController m_evolveController;
	private List<EvolutionEntry> m_evolutions;
	private Dictionary<uint, InventoryUnitDataDB> m_unitInventory;
	/// <summary>
	/// Index into m_evolutions for the shown evolution; UpdateResultStats sets it, and every call
	/// here passes 0.
	/// </summary>
	private int m_currEvolution;

	/// <summary>
	/// False when no evolution exists at m_currEvolution; EvolveAnimationComplete uses it to decide
	/// whether the result card is shown again.
	/// </summary>
	private bool m_canEvolve = true; 

	private InventoryUnitDataDB m_baseUnit;
	/// <summary>
	/// Meta data and level stats card of the base unit, cached by UpdateBaseUnitStats and read by
	/// UpdateResultStats and ActionKey.
	/// </summary>
	private UnitMetaData m_umd;
	private UnitStatsCard m_usc;

	protected override void Awake()
	{
		base.Awake();
		m_evolveCardItems = new List<SortableUnit>();
		m_materialUnitsToUse = new List<InventoryUnitDataDB>();
		m_coinsRequiredText.text = "0";
	}
	
	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);
		
		// Any parameter type other than EvolveUnitScreenParameters leaves evolveParams null, and
		// the next line then throws.
		EvolveUnitScreenParameters evolveParams = parameters as EvolveUnitScreenParameters;
		m_baseUnitCard.InventoryUnitData = evolveParams.baseUnit;
		m_baseUnit = evolveParams.baseUnit;
		// Sets m_usc, which UpdateResultStats compares against, so this call must come first.
		UpdateBaseUnitStats();

		UpdateMaterialUnits();
		
		UpdateResultStats(0);
	}

	private void UpdateBaseUnitStats()
	{
		m_baseUnitCard.InventoryUnitData = m_baseUnit;
		m_baseUnitLevel.text = "" + m_baseUnit.Level;

		m_umd = DataLibrary.Instance.GetUnitMeta(m_baseUnit.UnitMetaId);
		m_usc = m_umd.CreateStatsCardByUnitLevel(m_baseUnit.Level);
		
		m_unitName.text = Localization.Instance.Get(m_umd.StrDisplayName);
		
		m_baseUnitPower.text = string.Format("{0:n0}", BattleConstants.CalculatePowerLevelFinal(m_usc));
		m_baseUnitDPS.text = string.Format("{0:n1}", (float)m_usc.DPSFinal);
		m_baseUnitHP.text = string.Format("{0:n0}", m_usc.MaxHealthFinal);

		// The level-up button works only below the unit's max level; evolving needs the opposite
		// (see ActionKey).
		m_levelUpButton.enabled = (m_baseUnit.Level < m_umd.MaxLevel);
	}
	
	private void UpdateMaterialUnits()
	{
		// Recycles the cards from an earlier call so that refreshing, as MoveScreenIn does, does
		// not stack new cards on old ones.
		m_materialUnitsToUse.Clear();
		foreach (SortableUnit sortableUnit in m_evolveCardItems)
		{
			UnitCardController card = sortableUnit.VisualObject as UnitCardController;
			card.Cleanup();
			GameMaster.Instance.PrefabFactory.RecyclePrefab(card.gameObject);
		}
		m_evolveCardItems.Clear();

		// Used as a set of inventory ids of units in any party; the bool value is never read.
		Dictionary<uint, bool> partyUnitIds = new Dictionary<uint, bool>();
		List<PartyDataDB> parties = GameMaster.Instance.LocalPlayerData.Parties;
		foreach (PartyDataDB party in parties)
		{
			List<uint> partyMemberIds = party.PartyMemberIds;
			foreach (uint partyMemberId in partyMemberIds)
			{
				partyUnitIds[partyMemberId] = true;
			}
		}

		m_evolutions = DataLibrary.Instance.GetAllEvolutionsForUnit(m_baseUnit.UnitMetaId);
		m_unitInventory = GameMaster.Instance.LocalPlayerData.UnitInventoryMap;
		
		float distCovered = 0.0f;
		// No evolution at the current index: the row is filled with disabled filler cards only,
		// and the evolve button is left unchanged.
		if (m_evolutions.Count <= m_currEvolution)
		{
			// Cards are laid left to right until they span the parent's width, with 1 unit of
			// slack for float error. For example, a width of 500 and cards 100 wide gives five
			// cards at x = 0 to 400, and the loop stops at 500.
			while (distCovered < m_ingredientUnitsParent.sizeDelta.x - 1.0f)
			{
				UnitCardController inventoryUnit = InventoryHelper.CreateUnitCard(
					"EvolveIngredientUnitCard", null, m_evolveCardItems, true);

				inventoryUnit.SetDisabled(true);
				inventoryUnit.Button.interactable = false;
				inventoryUnit.PortraitLongClick.SoundOn = false;
				RectTransform portraitRt = inventoryUnit.transform as RectTransform;
				portraitRt.SetParent(m_ingredientUnitsParent, false);
				portraitRt.anchoredPosition = new Vector2(distCovered, 0);
				distCovered += portraitRt.sizeDelta.x;
			}
			
			return; // no evolutions
		}

		EvolutionEntry evolutionEntry = m_evolutions[m_currEvolution];
		bool enableEvolve = true;
		foreach (string materialUnitMetaId in evolutionEntry.MaterialUnitMetaIds)
		{
			UnitMetaData materialUnitMeta = DataLibrary.Instance.GetUnitMeta(materialUnitMetaId);
			
			UnitCardController materialUnitCard = InventoryHelper.CreateUnitCard(
				"EvolveIngredientUnitCard", null, m_evolveCardItems, true);

			// The candidates are every owned unit of this material type except the base unit
			// itself.
			List<InventoryUnitDataDB> materialUnitList = GetUnitCount(materialUnitMetaId);
			materialUnitCard.SetDisabled(false);
			materialUnitCard.Portrait.gameObject.SetActive(true);
			materialUnitCard.PortraitBorder.gameObject.SetActive(true);
			Debug.Log("inventory has " + materialUnitList.Count + " of " + materialUnitMetaId);
			// A missing material blocks evolving, but a null entry still keeps
			// m_materialUnitsToUse aligned with the card list.
			if (materialUnitList.Count == 0)
			{
				enableEvolve = false;
				m_materialUnitsToUse.Add(null);
			}
			materialUnitCard.SetUnitMetaData(materialUnitMeta, materialUnitList.Count);

			RectTransform portraitRt = materialUnitCard.transform as RectTransform;
			portraitRt.SetParent(m_ingredientUnitsParent, false);
			portraitRt.anchoredPosition = new Vector2(distCovered, 0);
			distCovered += portraitRt.sizeDelta.x;
			
			// Exactly one entry is added for each material in every branch: null for 0 units, the
			// only unit for 1, and a chosen unit for more than 1.
			if (materialUnitList.Count > 1)
			{
				// Copies the id into a local so the click handler keeps this iteration's value.
				string localMetaId = materialUnitMetaId;
				materialUnitCard.Button.onClick.AddListener
				(
					() => 
					{
						// Opens a chooser filtered to this material type, excluding the base unit;
						// the chosen unit comes back through UnitsSelected.
						InventoryScreenParameters parameters = new InventoryScreenParameters();
						parameters.unitsSelectedDelegate = UnitsSelected;
						parameters.invalidUnits = new List<InventoryUnitDataDB>();
						parameters.invalidUnits.Add(m_baseUnit);
						parameters.unitFilterMetaId = localMetaId;
						parameters.jumpToUnit = materialUnitCard.InventoryUnitData;
						StateBehavior.RunState("evolveChooseMaterial", parameters);
					}
				);

				// try to pick one that is not currently in a party
				materialUnitList.Sort(new InverseLevelComparer());
				bool foundUnit = false;
				foreach (InventoryUnitDataDB materialUnit in materialUnitList)
				{
					// Skips units in a party and units already picked for an earlier slot, so two
					// slots of the same material type get different units while enough free ones
					// exist.
					if (!UnitInParty(partyUnitIds, materialUnit.InventoryUnitId) &&
					    !m_materialUnitsToUse.Contains(materialUnit))
					{
						m_materialUnitsToUse.Add(materialUnit);
						foundUnit = true;
						break;
					}
				}

				// if all are currently in a party, just pick the first unit of the sorted list
				if (!foundUnit)
				{
					// Falls back to the lowest-level candidate, even if it is in a party or
					// already used; UpdatePartyStatus then marks its card as in use.
					m_materialUnitsToUse.Add(materialUnitList[0]);
				}
			}
			else if (materialUnitList.Count == 1)
			{
				m_materialUnitsToUse.Add(materialUnitList[0]);
			}
		}

		// Pads the rest of the row after the material cards, with the same layout rule as the
		// no-evolution branch.
		while (distCovered < m_ingredientUnitsParent.sizeDelta.x - 1.0f)
		{
			UnitCardController inventoryUnit = InventoryHelper.CreateUnitCard(
				"EvolveIngredientUnitCard", null, m_evolveCardItems, true);

			inventoryUnit.SetDisabled(true);
			inventoryUnit.Button.interactable = false;
			inventoryUnit.PortraitLongClick.SoundOn = false;
			RectTransform portraitRt = inventoryUnit.transform as RectTransform;
			portraitRt.SetParent(m_ingredientUnitsParent, false);
			portraitRt.anchoredPosition = new Vector2(distCovered, 0);
			distCovered += portraitRt.sizeDelta.x;
		}

		UpdatePartyStatus();

		// Enabled only when every material had at least one owned unit.
		m_evolveButton.interactable = enableEvolve;
	}

	private void UpdateResultStats(int currEvolution)
	{
		m_currEvolution = currEvolution;

		EvolutionEntry currentEvolution = null;

		// Any index out of range clears all result fields, hides the result card and the arrows,
		// and blocks evolving.
		if ((m_currEvolution < 0) || (m_currEvolution >= m_evolutions.Count))
		{
			m_coinsRequiredText.text = "0";

			m_resultUnitLevel.text = string.Empty;
			m_resultUnitLevelHigher.gameObject.SetActive(false);
			m_resultUnitLevelLower.gameObject.SetActive(false);

			m_resultUnitPower.text = string.Empty;
			m_resultUnitPowerHigher.gameObject.SetActive(false);
			m_resultUnitPowerLower.gameObject.SetActive(false);

			m_resultUnitHP.text = string.Empty;
			m_resultUnitHPHigher.gameObject.SetActive(false);
			m_resultUnitHPLower.gameObject.SetActive(false);

			m_resultUnitDPS.text = string.Empty;
			m_resultUnitDPSHigher.gameObject.SetActive(false);
			m_resultUnitDPSLower.gameObject.SetActive(false);

			m_resultUnitCard.gameObject.SetActive(false);

			m_canEvolve = false;

			m_evolveButton.interactable = false;

			return; // no evolutions
		}

		m_canEvolve = true;

		currentEvolution = m_evolutions[m_currEvolution];

		// level
		// hack: force result level to 1, since you don't keep your level when evolving
		uint resultLevel = 1;
		m_resultUnitLevel.text = "" + resultLevel;

		// Gives the signed level change. For example, a level 40 base against result level 1 gives
		// -39, and the format's negative section shows "-39".
		int levelDiff = (int)(resultLevel - m_usc.Level);
		// The three sections format positive, negative and zero values: 1234 shows as "+1,234",
		// -39 as "-39", and 0 as "0".
		m_resultUnitLevelDiff.text = string.Format("{0:+##,#;-##,#;0}", levelDiff);
		m_resultUnitLevelDiff.color = GetColorForText(m_usc.Level, resultLevel);
		
		m_resultUnitLevelHigher.gameObject.SetActive(resultLevel > m_usc.Level);
		m_resultUnitLevelLower.gameObject.SetActive(resultLevel < m_usc.Level);

		// result unit card
		m_coinsRequiredText.text = string.Format("{0:n0}", currentEvolution.CoinCost);
		string resultUnitMetaId = currentEvolution.TargetUnitMetaId;
		UnitMetaData resultUnitMeta = DataLibrary.Instance.GetUnitMeta(resultUnitMetaId);
		// The count argument is 0, since this card shows the evolved form and not owned units.
		m_resultUnitCard.SetUnitMetaData(resultUnitMeta, 0);
		if (m_resultUnitCard.Button != null)
		{
			m_resultUnitCard.Button.interactable = false;
		}
		m_resultUnitCard.PortraitLongClick.SoundOn = false;

		// power
		UnitStatsCard resultUnitCard = resultUnitMeta.CreateStatsCardByUnitLevel(resultLevel);
		uint resultPower = BattleConstants.CalculatePowerLevelFinal(resultUnitCard);
		uint baseUnitPower = BattleConstants.CalculatePowerLevelFinal(m_usc);

		m_resultUnitPower.text = string.Format("{0:n0}", resultPower);
		// The uint subtraction wraps when the result is lower, and the cast back to int recovers
		// the signed value, e.g. 800 - 1000 gives -200.
		int powerDiff = (int)(resultPower - baseUnitPower);
		m_resultUnitPowerDiff.text = string.Format("{0:+##,#;-##,#;0}", powerDiff);
		m_resultUnitPowerDiff.color = GetColorForText(baseUnitPower, resultPower);

		m_resultUnitPowerHigher.gameObject.SetActive(resultPower > baseUnitPower);
		m_resultUnitPowerLower.gameObject.SetActive(resultPower < baseUnitPower);

		// hp
		m_resultUnitHP.text = string.Format("{0:n0}", resultUnitCard.MaxHealthFinal);
		int hpDiff = (int)(resultUnitCard.MaxHealthFinal - m_usc.MaxHealthFinal);
		m_resultUnitHPDiff.text = string.Format("{0:+##,#;-##,#;0}", hpDiff);
		m_resultUnitHPDiff.color = GetColorForText(m_usc.MaxHealthFinal, resultUnitCard.MaxHealthFinal);

		m_resultUnitHPHigher.gameObject.SetActive(resultUnitCard.MaxHealthFinal > m_usc.MaxHealthFinal);
		m_resultUnitHPLower.gameObject.SetActive(resultUnitCard.MaxHealthFinal < m_usc.MaxHealthFinal);

		// dps
		m_resultUnitDPS.text = string.Format("{0:n1}", (float)resultUnitCard.DPSFinal);

		float dpsDiff = (float)(resultUnitCard.DPSFinal - m_usc.DPSFinal);
		Debug.Log("hpDiff: " + hpDiff + ", " + dpsDiff);
		// Shows one optional decimal, e.g. 12.34 as "+12.3"; a zero difference shows as "0.0".
		m_resultUnitDPSDiff.text = string.Format("{0:+##,#.#;-##,#.#;0.0}", dpsDiff);
		m_resultUnitDPSDiff.color = GetColorForText((float)m_usc.DPSFinal, (float)resultUnitCard.DPSFinal);

		m_resultUnitDPSHigher.gameObject.SetActive(resultUnitCard.DPSFinal > m_usc.DPSFinal);
		m_resultUnitDPSLower.gameObject.SetActive(resultUnitCard.DPSFinal < m_usc.DPSFinal);
	}

	/// <summary>
	/// Picks the higher, lower or same color by comparing the new value with the original; integer
	/// stats are converted to float for the comparison.
	/// </summary>
	private Color GetColorForText(float originalValue, float newValue)
	{
		if (newValue > originalValue)
		{
			return m_resultHigherColor;
		}
		else if (newValue < originalValue)
		{
			return m_resultLowerColor;
		}

		return m_resultSameColor;
	}
	
	/// <summary>
	/// Despite the name, returns the matching units themselves, and the caller uses .Count for the
	/// quantity; the base unit is left out so it can never be used on itself.
	/// </summary>
	private List<InventoryUnitDataDB> GetUnitCount(string unitMetaId)
	{
		List<InventoryUnitDataDB> result = new List<InventoryUnitDataDB>();
		
		foreach (KeyValuePair<uint, InventoryUnitDataDB> kvp in m_unitInventory)
		{
			if ((kvp.Value.UnitMetaId == unitMetaId) && (kvp.Value.InventoryUnitId != m_baseUnit.InventoryUnitId))
			{
				result.Add(kvp.Value);
			}
		}

		return result;
	}
	
	private void UnitsSelected(List<InventoryUnitDataDB> unitsSelected)
	{
		// An empty selection leaves the current picks unchanged.
		if (unitsSelected.Count == 0)
		{
			return;
		}
		
		// Replaces the first non-null slot whose type matches the selection; null slots never
		// match, since their material had no owned units to choose from.
		for (int i = 0; i < m_materialUnitsToUse.Count; ++i)
		{
			InventoryUnitDataDB data = m_materialUnitsToUse[i];
			if ((data != null) && (data.UnitMetaId == unitsSelected[0].UnitMetaId))
			{
				m_materialUnitsToUse[i] = unitsSelected[0];
				UpdatePartyStatus();
				return; // done!
			}
		}
		
		Debug.LogWarning("Somehow unit isn't in material unit list?");
	}
	
	/// <summary>
	/// Marks each material card as in use when its picked unit belongs to any party; null slots are
	/// shown as not in use.
	/// </summary>
	private void UpdatePartyStatus()
	{
		Dictionary<uint, bool> partyUnitIds = new Dictionary<uint, bool>();
		List<PartyDataDB> parties = GameMaster.Instance.LocalPlayerData.Parties;
		foreach (PartyDataDB party in parties)
		{
			List<uint> partyMemberIds = party.PartyMemberIds;
			foreach (uint partyMemberId in partyMemberIds)
			{
				partyUnitIds[partyMemberId] = true;
			}
		}
		
		for (int i = 0; i < m_materialUnitsToUse.Count; ++i)
		{
			InventoryUnitDataDB item = m_materialUnitsToUse[i];
			// Relies on material entry i and card i describing the same material, as built by
			// UpdateMaterialUnits.
			UnitCardController card = m_evolveCardItems[i].VisualObject as UnitCardController;

			if (item == null)
			{
				card.SetInUse(false);
				continue;
			}

			bool inUse = UnitInParty(partyUnitIds, item.InventoryUnitId);
			Debug.Log("inventoryid " + item.InventoryUnitId + " in team: " + inUse);
			card.SetInUse(inUse);
		}
	}

	private bool UnitInParty(Dictionary<uint, bool> partyUnitIds, uint inventoryId)
	{
		return partyUnitIds.ContainsKey(inventoryId);
	}

	public override void ActionKey(string key)
	{
		if (m_evolveController != null)
		{
			// Blocks back and close while the evolve animation screen is active.
			return;		// disable back key/close when active with the evolve controller
		}

		if (key == "ButtonLevelUp")
		{
			LevelUpUnitParameters parameters = new LevelUpUnitParameters();
			parameters.unitData = m_baseUnitCard.InventoryUnitData;
			StateBehavior.RunState("levelUpUnitNoPush", parameters);
		}
		else if (key == "EvolveButton")
		{
			// A unit must reach its max level before it can evolve; below it, only an error popup
			// is shown.
			if (m_baseUnit.Level < m_umd.MaxLevel)
			{
				ErrorPopupParameters errorParameters = new ErrorPopupParameters();
				errorParameters.title = Localization.Instance.Get("strErrorEvolveTitle");
				errorParameters.failReason = Localization.Instance.Get("strErrorEvolveNotMaxLevelBody");
				StateBehavior.RunState("errorPopup", errorParameters);
			}
			else
			{
				// The coroutine runs on m_shellRoot, not on this screen.
				m_shellRoot.StartCoroutine(DoUnitEvolve());
			}
		}
		else
		{
			if (key == "CancelButton")
			{
				key = "ButtonBack";
			}
			base.ActionKey(key);
		}
	}

	private IEnumerator DoUnitEvolve()
	{
		LoadingServerPopupParameters lspp = new LoadingServerPopupParameters();
		// The popup cannot be cancelled, so the request cannot be abandoned midway through the UI.
		lspp.allowCancel = false;
		lspp.loadingBody = Localization.Instance.Get("strLoadingEvolve");
		StateBehavior.RunState("loadingServerPopup", lspp);
		
		List<uint> materialIds = new List<uint>(m_materialUnitsToUse.Count);
		foreach (InventoryUnitDataDB materialUnit in m_materialUnitsToUse)
		{
			// Expects no null entries; the evolve button is only interactable when every material
			// was found.
			materialIds.Add(materialUnit.InventoryUnitId);
		}
		TEvolveUnit transaction = new TEvolveUnit(
			m_baseUnitCard.InventoryUnitData.InventoryUnitId, 
			m_evolutions[m_currEvolution].TargetUnitMetaId, 
			materialIds);
		
		YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager; 
		// The request starts here, so the two yields below wait for whichever takes longer: half a
		// second or the server reply.
		Coroutine netRequest = networkManager.SendRequest(transaction);
		yield return new WaitForSeconds(0.5f); // min time showing loading screen
		yield return netRequest;
		
		if (!transaction.Success)
		{
			ErrorPopupParameters errorParameters = new ErrorPopupParameters();
			errorParameters.title = Localization.Instance.Get("strErrorEvolveTitle");
			errorParameters.failReason = string.Format(Localization.Instance.Get("strErrorEvolveBody"), transaction.FailReason);
			StateBehavior.RunState("errorPopupNoPush", errorParameters);
			// On failure, the screen and the current picks stay as they were.
			yield break;
		}
		
		// Removes the top state, the loading popup run above, before the animation screen is
		// pushed.
		StateBehavior.RemoveTopState();
		
		StateParameters parameters = new StateParameters();
		Dictionary<string, object> stateJsonData = new Dictionary<string, object>();
		stateJsonData["fullScreen"] = true;
		parameters.StateJsonData = stateJsonData;
		m_evolveController = m_shellRoot.CreateScreen<EvolveTestController>("EvolveAnimationScreen", parameters);
		m_shellRoot.PushScreen(m_evolveController);
		
		// set screen components and information
		m_evolveController.SetHideUI(gameObject, "MoveScreenOut");
		m_evolveController.SetShowUI(gameObject, "MoveScreenIn");
		m_evolveController.SetScreenShake(gameObject, "ShakeThat");
		m_evolveController.SetAnimationComplete(gameObject, "EvolveAnimationComplete");

		List<Vector3> unitPos = new List<Vector3>();
		foreach (SortableUnit sUnit in m_evolveCardItems)
		{
			UnitCardController unit = sUnit.VisualObject as UnitCardController;
			// Cards without unit meta data are skipped, so only the material cards, in the same
			// order as m_materialUnitsToUse, get positions.
			if (unit.UnitMetaData == null)
			{
				continue;
			}
			RectTransform rt = unit.PortraitBorder.transform as RectTransform;
			// Takes the portrait's origin, shifts it by half the canvas size, and multiplies by
			// the canvas scale factor to get pixel coordinates, then converts those to viewport
			// space. For example, x = 0 on a 1080-wide canvas at scale 1 becomes 540 pixels.
			Vector3 unitScreenPos = rt.localToWorldMatrix.MultiplyPoint(Vector3.zero);
			RectTransform canvasRt = m_shellRoot.Canvas.transform as RectTransform;
			unitScreenPos.x += canvasRt.rect.width * 0.5f;
			unitScreenPos.y += canvasRt.rect.height * 0.5f;
			unitScreenPos.x *= m_shellRoot.Canvas.scaleFactor;
			unitScreenPos.y *= m_shellRoot.Canvas.scaleFactor;
			Vector3 viewportPoint = m_shellRoot.Canvas.worldCamera.ScreenToViewportPoint(unitScreenPos);
			unitPos.Add(viewportPoint);

			// Hides the real portraits while the animation draws its own copies;
			// EvolveAnimationComplete shows them again.
			unit.Portrait.gameObject.SetActive(false);
			unit.PortraitBorder.gameObject.SetActive(false);
		}

		m_evolveController.SetIngredientCards(m_materialUnitsToUse, unitPos);

		RectTransform sourcePortraitRt = m_baseUnitCard.PortraitBorder.transform as RectTransform;
		Vector3 screenPos = sourcePortraitRt.localToWorldMatrix.MultiplyPoint(Vector3.zero);
		RectTransform sourceCanvasRt = m_shellRoot.Canvas.transform as RectTransform;
		screenPos.x += sourceCanvasRt.rect.width * 0.5f;
		screenPos.y += sourceCanvasRt.rect.height * 0.5f;
		screenPos.x *= m_shellRoot.Canvas.scaleFactor;
		screenPos.y *= m_shellRoot.Canvas.scaleFactor;
		Vector3 sourceViewportPoint = m_shellRoot.Canvas.worldCamera.ScreenToViewportPoint(screenPos);

		// Hidden during the animation and shown again in EvolveAnimationComplete.
		m_baseUnitCard.gameObject.SetActive(false);

		RectTransform resultPortraitRt = m_resultUnitCard.PortraitBorder.transform as RectTransform;
		screenPos = resultPortraitRt.localToWorldMatrix.MultiplyPoint(Vector3.zero);
		RectTransform resultCanvasRt = m_shellRoot.Canvas.transform as RectTransform;
		screenPos.x += resultCanvasRt.rect.width * 0.5f;
		screenPos.y += resultCanvasRt.rect.height * 0.5f;
		screenPos.x *= m_shellRoot.Canvas.scaleFactor;
		screenPos.y *= m_shellRoot.Canvas.scaleFactor;
		Vector3 resultViewportPoint = m_shellRoot.Canvas.worldCamera.ScreenToViewportPoint(screenPos);

		m_evolveController.SetSourceAndResultUnitCards(m_baseUnitCard.UnitMetaData, sourceViewportPoint,
			m_resultUnitCard.UnitMetaData, resultViewportPoint);

		m_evolveController.GetComponent<Animator>().SetTrigger("DoFusion");
	}

	public void MoveScreenOut()
	{
		m_animator.SetTrigger("DoOutroHide");
	}

	public void MoveScreenIn()
	{
		m_animator.SetTrigger("DoIntroRestore");
		m_resultUnitCard.gameObject.SetActive(false);

		// refresh the units!
		PlayerDataDB playerData = GameMaster.Instance.LocalPlayerData;
		// Fetches the unit again by inventory id, because the evolution changed it on the player
		// data.
		m_baseUnit = playerData.GetUnit(m_baseUnit.InventoryUnitId);
		UpdateBaseUnitStats();
		// Rebuilds materials before result stats so m_evolutions is loaded; the result now shows
		// the next evolution of the evolved unit.
		UpdateMaterialUnits();
		UpdateResultStats(0);

		List<Vector3> unitPos = new List<Vector3>();
		List<UnitMetaData> newCards = new List<UnitMetaData>();
		foreach (SortableUnit sUnit in m_evolveCardItems)
		{
			UnitCardController unit = sUnit.VisualObject as UnitCardController;
			if (unit.UnitMetaData == null)
			{
				continue;
			}
			RectTransform rt = unit.PortraitBorder.transform as RectTransform;

			Vector3 screenPos = rt.localToWorldMatrix.MultiplyPoint(Vector3.zero);
			RectTransform canvasRt = m_shellRoot.Canvas.transform as RectTransform;
			screenPos.x += canvasRt.rect.width * 0.5f;
			screenPos.y += canvasRt.rect.height * 0.5f;
			screenPos.x *= m_shellRoot.Canvas.scaleFactor;
			screenPos.y *= m_shellRoot.Canvas.scaleFactor;
			Vector3 viewportPoint = m_shellRoot.Canvas.worldCamera.ScreenToViewportPoint(screenPos);
			unitPos.Add(viewportPoint);
			unit.Portrait.gameObject.SetActive(false);
			unit.PortraitBorder.gameObject.SetActive(false);
			newCards.Add(unit.UnitMetaData);
		}
		m_evolveController.UpdateIngredientCards(newCards, unitPos);

		// When no further evolution exists, the animation gets a null result.
		UnitMetaData resultMetaData = m_canEvolve ? m_resultUnitCard.UnitMetaData : null;
		m_evolveController.UpdateSourceAndResultUnitCards(m_baseUnitCard.UnitMetaData, resultMetaData);

		// If the evolved unit is the player's helper, the shell is told about the change.
		if (m_baseUnit.InventoryUnitId == playerData.HelperInventoryUnitId)
		{
			List<InventoryUnitDataDB> updatedUnits = new List<InventoryUnitDataDB>(1);
			updatedUnits.Add(m_baseUnit);
			m_shellRoot.HelperUpdated(updatedUnits);
		}
	}

	public void EvolveAnimationComplete()
	{
		Debug.Log("evolve animation complete!");

		foreach (SortableUnit sUnit in m_evolveCardItems)
		{
			UnitCardController unit = sUnit.VisualObject as UnitCardController;
			if (unit.UnitMetaData == null)
			{
				continue;
			}
			unit.Portrait.gameObject.SetActive(true);
			unit.PortraitBorder.gameObject.SetActive(true);
		}

		m_baseUnitCard.gameObject.SetActive(true); // always true
		// The result card comes back only if the evolved unit can evolve again.
		m_resultUnitCard.gameObject.SetActive(m_canEvolve);

		m_shellRoot.PopScreen(m_evolveController);
	}

	public void ShakeThat()
	{
		Debug.Log("aww yeah, shaking it");
	}

	protected override void Cleanup()
	{
		m_materialUnitsToUse.Clear();
		foreach (SortableUnit sortableUnit in m_evolveCardItems)
		{
			UnitCardController card = sortableUnit.VisualObject as UnitCardController;
			card.Cleanup();
			GameMaster.Instance.PrefabFactory.RecyclePrefab(card.gameObject);
		}
		m_evolveCardItems.Clear();

		// Restores the button and long-click sound that UpdateResultStats switched off on the
		// result card.
		if (m_resultUnitCard.Button != null)
		{
			m_resultUnitCard.Button.interactable = true;
		}
		m_resultUnitCard.PortraitLongClick.SoundOn = true;

		base.Cleanup();
	}
}
