using System.Collections.Generic;

/// <summary>
///  This class handles the Mystery Trade entry for a certain player
/// </summary>
public class MysteryTradeEntryDB {
	//////////////////
	/// Constants

	/// <summary>
	/// Key that stores the player id.
	/// </summary>
	public const string DBKeyPlayerId = "playerId";

	/// <summary>
	/// Key that stores the constraint hash.
	/// </summary>
	public const string DBKeyConstraintsHash = "constraints";
	
	/// <summary>
	/// Key that stores the inventory id.
	/// </summary>
	public const string DBKeyInventoryId = "inventoryId";

	/// <summary>
	/// Key that stores the unit data.
	/// </summary>
	public const string DBKeyUnitData = "unitData";
	
	/// <summary>
	/// Key that stores the blacklisted players.
	/// </summary>
	public const string DBKeyBlacklistedPlayers = "blacklist";

	//////////////////
	/// Members

	private string m_playerId;
	private uint m_constraintsHash;
	private uint m_inventoryId;
	private InventoryUnitDataDB m_unitData;
	private List<string> m_blacklistedPlayers;

	//////////////////
	/// Methods

	/// <summary>
	/// Constructs a new <see cref="MysteryTradeEntryDB"/> class.
	/// </summary>
	public MysteryTradeEntryDB() {
		// Unit data stays null until an import supplies it; the blacklist starts empty rather than
		// null.
		m_playerId = string.Empty;
		m_constraintsHash = 0;
		m_inventoryId = 0;
		m_unitData = null;
		m_blacklistedPlayers = new List<string>();
	}
	
	/// <summary>
	/// Gets or sets the player id.
	/// </summary>
	/// <value>The player id.</value>
	private string PlayerId {
		// Private: within this class it is set only by ImportFromJSON and read only by
		// ExportToJSON. The same holds for ConstraintsHash and InventoryId.
		get { return m_playerId; }
		set {
			m_playerId = value;
		}
	}
	
	/// <summary>
	/// Gets or sets the constraints hash.
	/// </summary>
	/// <value>The constraints hash.</value>
	private uint ConstraintsHash {
		get { return m_constraintsHash; }
		set {
			m_constraintsHash = value;
		}
	}
	
	/// <summary>
	/// Gets or sets the inventory id.
	/// </summary>
	/// <value>The inventory id.</value>
	private uint InventoryId {
		get { return m_inventoryId; }
		set {
			m_inventoryId = value;
		}
	}

	/// <summary>
	/// Gets or sets the unit data.
	/// </summary>
	/// <value>The unit data.</value>
	public InventoryUnitDataDB UnitData {
		get { return m_unitData; }
		set {
			m_unitData = value;
		}
	}
	
	/// <summary>
	/// Gets or sets the a list of blacklisted players, which will never get the current unit offered.
	/// </summary>
	/// <value>The a list of blacklisted players, which will never get the current unit offered.</value>
	public List<string> BlacklistedPlayers {
		get { return m_blacklistedPlayers; }
		set {
			m_blacklistedPlayers = value;
		}
	}
	
	//////////////////
	/// Database transactions

	/// <summary>
	/// Imports from JSON.
	/// </summary>
	/// <param name="jsonData">The json data.</param>
	public void ImportFromJSON(Dictionary<string, object> jsonData) {
		// A null dictionary is ignored. Any key that is absent or fails to parse leaves the
		// current value in place, so an import merges into what this entry already holds.
		if (jsonData != null) {
			string playerId;
			if (JSONUtil.TryGetStringFromJSON(jsonData, DBKeyPlayerId, out playerId)) {
				PlayerId = playerId;
			}
			uint constraintsHash;
			if (JSONUtil.TryGetUintFromJSON(jsonData, DBKeyConstraintsHash, out constraintsHash)) {
				ConstraintsHash = constraintsHash;
			}
			uint inventoryId;
			if (JSONUtil.TryGetUintFromJSON(jsonData, DBKeyInventoryId, out inventoryId)) {
				InventoryId = inventoryId;
			}
			Dictionary<string, object> unitData;
			if (JSONUtil.TryGetObjectFromJSON(jsonData, DBKeyUnitData, out unitData)) {
				// A fresh object is built each time, so an existing UnitData instance is replaced,
				// not updated.
				InventoryUnitDataDB invUnitData = new InventoryUnitDataDB();
				invUnitData.ImportFromJSON(unitData);
				UnitData = invUnitData;
			}
			List<string> blacklistedPlayers;
			if (JSONUtil.TryGetStringListFromJSON(jsonData, DBKeyBlacklistedPlayers, out blacklistedPlayers)) {
				// Copied into a new list that this entry owns.
				BlacklistedPlayers = new List<string>(blacklistedPlayers);
			}
		}
	}
	
	/// <summary>
	/// Exports to a json-compatible dictionary.
	/// </summary>
	public Dictionary<string, object> ExportToJSON() {
		Dictionary<string, object> jsonDict = new Dictionary<string, object>();

		// Player id, constraints hash and inventory id are always written. Unit data and the
		// blacklist are left out when null, so a later import of this output keeps whatever the
		// target already had for them.
		jsonDict.Add(DBKeyPlayerId, PlayerId);
		jsonDict.Add(DBKeyConstraintsHash, ConstraintsHash);
		jsonDict.Add(DBKeyInventoryId, InventoryId);
		InventoryUnitDataDB unitData = UnitData;
		if (unitData != null) {
			jsonDict.Add(DBKeyUnitData, unitData.ExportToJSON());
		}
		List<string> blacklistedPlayers = BlacklistedPlayers;
		if (blacklistedPlayers != null) {
			jsonDict.Add(DBKeyBlacklistedPlayers, JSONUtil.ToObjectList(blacklistedPlayers));
		}
		return jsonDict;
	}
}
