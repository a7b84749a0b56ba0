using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

/// <summary>
///  This class handles the data representation for a player.
/// </summary>
public class PlayerDataDB {
	//////////////////
	/// Constants

	/// <summary>
	/// Key that stores the player id.
	/// </summary>
	public const string DBKeyPlayerId = "playerId";
	
	/// <summary>
	/// Key that stores the player's name.
	/// </summary>
	public const string DBKeyDisplayName = "display";
	
	/// <summary>
	/// Key that stores the player's code.
	/// </summary>
	public const string DBKeyPlayerCode = "playerCode";

	/// <summary>
	/// Key that stores the player's language code
	/// </summary>
	public const string DBKeyLanguageCode = "languageCode";
	
	/// <summary>
	/// Key that stores player stats object.
	/// </summary>
	public const string DBKeyStats = "stats";

	/// <summary>
	/// Key that stores the array of this player's friends.
	/// </summary>
	public const string DBKeyFriends = "friends";
	
	/// <summary>
	/// Key that stores the array of this player's messages.
	/// </summary>
	public const string DBKeyMessages = "messages";

	/// <summary>
	/// Key that stores the array of this player's visitors.
	/// </summary>
	public const string DBKeyVisitors = "visitors";
	
	/// <summary>
	/// Key that stores the dictionary for this player's unit inventory.
	/// </summary>
	public const string DBKeyUnits = "units";

	/// <summary>
	/// Key that stores the id of the helper unit.
	/// </summary>
	public const string DBKeyHelperId = "helperId";
	
	/// <summary>
	/// Key that stores the array of party objects.
	/// </summary>
	public const string DBKeyParties = "parties";
	
	/// <summary>
	/// Key that stores progression stats object.
	/// </summary>
	public const string DBKeyProgression = "progression";
	
	/// <summary>
	/// Key that stores combat drops data object.
	/// </summary>
	public const string DBKeyCombatSave = "combatSave";
	
	/// <summary>
	/// Key that stores mystery trade data object.
	/// </summary>
	public const string DBKeyMysteryTrade = "mysteryTrade";
	
	/// <summary>
	/// Key that stores player time stats object.
	/// </summary>
	public const string DBKeyTimes = "times";

	/// <summary>
	/// Key that stores unit types seen.
	/// </summary>
	public const string DBKeyUnitsSeen = "unitsSeen";

	/// <summary>
	/// Key that stores the array of this player's iOS receipts
	/// </summary>
	public const string DBKeyReceiptsIOS = "receiptsIOS";
	/// <summary>
	/// Key that stores the array of this player's Android receipts
	/// </summary>
	public const string DBKeyReceiptsAndroid = "receiptsAndroid";

	/// <summary>
	/// Key that stores the tutorial data object.
	/// </summary>
	public const string DBKeyTutorial = "tutorial";

	//////////////////
	/// Members

	private string m_playerId;
	private string m_displayName;
	private string m_playerCode;
	private string m_languageCode;
	private PlayerStatsDB m_stats;
	private List<string> m_friends;
	private List<MessageDataDB> m_messages;
	private List<string> m_visitors;
	private Dictionary<uint,InventoryUnitDataDB> m_units;
	private uint m_helperUnitId;
	private List<PartyDataDB> m_parties;
	private ProgressionDataDB m_progression;
	private CombatSaveDataDB m_combatSave;
	private MysteryTradeDataDB m_mysteryTrade;
	private PlayerTimesDB m_times;
	private List<string> m_unitsSeen;
	private List<string> m_receiptsIOS;
	private List<string> m_receiptsAndroid;
	private TutorialDataDB m_tutorialData;

	//////////////////
	/// Methods
	
	/// <summary>
	/// Constructs a new <see cref="PlayerDataDB"/> class.
	/// </summary>
	public PlayerDataDB() {
		// Every collection and sub-object starts non-null. The helper methods below rely on this
		// and do no null checks of their own.
		m_playerId = string.Empty;
		m_displayName = string.Empty;
		m_playerCode = string.Empty;
		m_languageCode = string.Empty;
		m_stats = new PlayerStatsDB();
		m_friends = new List<string>();
		m_messages = new List<MessageDataDB>();
		m_visitors = new List<string>();
		m_units = new Dictionary<uint, InventoryUnitDataDB>();
		m_helperUnitId = 0;
		m_parties = new List<PartyDataDB>();
		m_progression = new ProgressionDataDB();
		m_combatSave = new CombatSaveDataDB();
		m_mysteryTrade = new MysteryTradeDataDB();
		m_times = new PlayerTimesDB();
		m_unitsSeen = new List<string>();
		m_receiptsIOS = new List<string>();
		m_receiptsAndroid = new List<string>();
		m_tutorialData = new TutorialDataDB();
	}
	
	/// <summary>
	/// Gets or sets the player id.
	/// </summary>
	/// <value>The player id.</value>
	public string PlayerId {
		get { return m_playerId; }
		set {
			m_playerId = value;
		}
	}
	
	/// <summary>
	/// Gets or sets the player's name.
	/// </summary>
	/// <value>The player's name.</value>
	public string DisplayName {
		get { return m_displayName; }
		set {
			m_displayName = value;
		}
	}
	
	/// <summary>
	/// Gets or sets the player's code.
	/// </summary>
	/// <value>The player's code.</value>
	public string PlayerCode {
		get { return m_playerCode; }
		set {
			m_playerCode = value;
		}
	}

	/// <summary>
	/// Gets or sets the player's preferred language code
	/// </summary>
	/// <value>The LanguageCode.</value>
	public string LanguageCode {
		get { return m_languageCode; }
		set {
			m_languageCode = value;
		}
	}
	
	/// <summary>
	/// Gets or sets player stats object.
	/// </summary>
	/// <value>The player stats object.</value>
	public PlayerStatsDB Stats {
		get { return m_stats; }
		set {
			m_stats = value;
		}
	}

	/// <summary>
	/// Gets or sets this player's friends list.
	/// </summary>
	/// <value>The player's friends list.</value>
	public List<string> Friends {
		get { return m_friends; }
		set {
			m_friends = value;
		}
	}

	/// <summary>
	/// Checks if this player has a specified player in their friend list.
	/// </summary>
	/// <returns><c>true</c>, if the friend is in the list, <c>false</c> otherwise.</returns>
	/// <param name="friendId">Friend identifier.</param>
	public bool HasFriend(string friendId) {
		return m_friends.Contains(friendId);
	}
	
	/// <summary>
	/// Adds the friend.
	/// </summary>
	/// <param name="friendId">Friend identifier.</param>
	public void AddFriend(string friendId) {
		// Keeps the friend list free of duplicates; adding an existing id does nothing.
		if (!m_friends.Contains(friendId)) {
			m_friends.Add(friendId);
		}
	}
	
	/// <summary>
	/// Removes the friend.
	/// </summary>
	/// <param name="friendId">Friend identifier.</param>
	public void RemoveFriend(string friendId) {
		// Removes only the first match; an unknown id is ignored.
		m_friends.Remove(friendId);
	}
	
	/// <summary>
	/// FriendCount() method that returns the number of friends.
	/// 
	/// </summary>
	/// <returns>Number of friends that are in the m_friends list.</returns>
	public int FriendCount() {
		return m_friends.Count;
	}

	/// <summary>
	/// Gets this player's complete message list.
	/// </summary>
	/// <value>This player's message list</value>
	public List<MessageDataDB> AllMessages {
		get { return m_messages; }
		set {
			m_messages = value;
		}
	}

	/// <summary>
	/// Gets this player's messages of a specified type.
	/// </summary>
	/// <value>This player's messages of the specified type.</value>
	public List<MessageDataDB> GetMessages(int type) {
		// Capacity is the full inbox size, which is an upper bound on the matches. The returned
		// list is new, but the messages in it are the same objects as in the inbox.
		List<MessageDataDB> messages = new List<MessageDataDB>(m_messages.Count);
		foreach (MessageDataDB message in m_messages) {
			if (message.Type == type) {
				messages.Add(message);
			}
		}
		return messages;
	}
	
	/// <summary>
	/// Add a new message to this player's inbox.
	/// </summary>
	/// <param name="message">The message to be added.</param>
	public void AddMessage(MessageDataDB message) {
		m_messages.Add(message);
	}
	
	/// <summary>
	/// Removes the specified message from this player's inbox.
	/// </summary>
	/// <param name="message">The message to be removed.</param>
	public void RemoveMessage(MessageDataDB message) {
		m_messages.Remove(message);
	}
	
	/// <summary>
	/// MessageCount() method that gives the count of messages of a type in the player's m_messages list. Can either get the total
	/// number of messages or the total number of unread messages.
	/// 
	/// </summary>
	/// <param name="type">The message type to count.</param>
	/// <param name="unreadOnly">True if only unread messages should be counted, false if total number is wanted.</param>
	/// <returns>Number of matching messages within the m_messages list.</returns>
	public int MessageCount(int type, bool unreadOnly) {
		int count = 0;
		foreach (MessageDataDB message in m_messages) {
			if (message.Type == type) {
				// With unreadOnly, viewed messages of the type are skipped. Without it, every
				// message of the type counts.
				if (unreadOnly && message.HasBeenViewed) continue;
				count++; 
			}
		}
		return count;
	}
	
	/// <summary>
	/// Calculates the number of messages in the player's inbox.
	/// </summary>
	/// <returns>The number of messages.</returns>
	public int AllMessageCount() {
		return m_messages.Count;
	}
	
	/// <summary>
	/// Gets or sets this players visitor list. The list of players that visited the current player's home base.
	/// </summary>
	/// <value>This player's visittor list.</value>
	public List<string> Visitors {
		get { return m_visitors;}
		set {
			m_visitors = value;
		}
	}
	
	/// <summary>
	/// Check if the passed in userId is one of this player object's visitors.
	/// </summary>
	/// <param name="friendId">The userId you want to check with this player's visitors. </param>
	/// <returns>True if the specified userId is found in the player's visitors.</returns>
	public bool HasVisitor(string friendId) {
		return m_visitors.Contains(friendId);
	}
	
	/// <summary>
	/// Removes the specified user from this player's visitor list.
	/// </summary>
	/// <param name="friendId">The userId of the visitor you want to remove.</param>
	public void RemoveVisitor(string friendId) {
		m_visitors.Remove(friendId);
	}
	
	/// <summary>
	/// Gets or sets the map of this player's unit inventory.
	/// </summary>
	/// <value>The map of this player's unit inventory.</value>
	public Dictionary<uint,InventoryUnitDataDB> UnitInventoryMap {
		get { return m_units; }
		set {
			m_units = value;
		}
	}

	/// <summary>
	/// Gets the unit from this player's inventory with the specified inventory id. Returns null if this player doesn's 
	/// have a unit with the specified id.
	/// </summary>
	/// <returns>The unit from this player's inventory with the specified id.</returns>
	/// <param name="inventoryId">Inventory identifier.</param>
	public InventoryUnitDataDB GetUnit(uint inventoryId) {
		InventoryUnitDataDB unitData;
		// A missing id gives null rather than an exception.
		if (m_units.TryGetValue(inventoryId, out unitData)) {
			return unitData;
		}
		return null;
	}
	
	/// <summary>
	/// Sets the inventory unit data in this player's inventory unit map.
	/// </summary>
	/// <param name="inventoryId">Inventory id.</param>
	/// <param name="unitData">Unit data.</param>
	public void SetUnit(uint inventoryId, InventoryUnitDataDB unitData) {
		// A null unit is ignored.
		if (unitData != null) {
			// The unit's own id is overwritten with the key so the map key and InventoryUnitId
			// agree. An existing entry under the same id is replaced.
			unitData.InventoryUnitId = inventoryId;
			m_units[inventoryId] = unitData;
			// Storing a unit also marks its meta id as seen.
			SetUnitSeen( unitData.UnitMetaId );
		}
	}
	
	/// <summary>
	/// Removes the unit from the player's unit inventory map.
	/// </summary>
	/// <param name="inventoryId">Inventory identifier.</param>
	public void RemoveUnit(uint inventoryId) {
		// The helper id and party member ids are left unchanged. GetPartyUnits skips ids no longer
		// in the map, but IsUnitInUse still reports them.
		m_units.Remove(inventoryId);
	}

	/// <summary>
	/// Gets or sets the helper unit.
	/// </summary>
	/// <value>The id of the inventory unit that is acting as the helper unit.</value>
	public uint HelperInventoryUnitId {
		get { return m_helperUnitId; }
		set {
			m_helperUnitId = value;
		}
	}

	/// <summary>
	/// Gets or sets the list of parties. Each party is made up of a list of unit ids.
	/// </summary>
	/// <value>The list of parties.</value>
	public List<PartyDataDB> Parties {
		get { return m_parties; }
		set {
			m_parties = value;
		}
	}

	/// <summary>
	/// Gets the count of all of this player's parties.
	/// </summary>
	/// <value>The count of all of this player's parties.</value>
	public int PartyCount {
		get { return m_parties.Count; }
	}

	/// <summary>
	/// Returns the party data for the party identified by index.
	/// </summary>
	/// <returns>The party data for the party at the specified index.</returns>
	public PartyDataDB GetParty(int partyIndex) {
		// An index out of range gives null instead of throwing.
		if (partyIndex >= 0 && partyIndex < m_parties.Count) {
			return m_parties[partyIndex];
		}
		return null;
	}

	/// <summary>
	/// Adds a new party to the end of the list of this player's parties.
	/// </summary>
	/// <param name="party">Party.</param>
	public void AddParty(PartyDataDB party) {
		m_parties.Add(party);
	}

	/// <summary>
	/// Gets all of this player's unit's in a specific party
	/// </summary>
	/// <param name="partyIndex">Party index.</param>
	public List<InventoryUnitDataDB> GetPartyUnits(int partyIndex) {
		PartyDataDB party = GetParty(partyIndex);
		List<InventoryUnitDataDB> partyUnits = new List<InventoryUnitDataDB>();
		if (party != null) {
			// Units keep the party's member order. Ids with no matching unit are skipped, and an
			// invalid index gives an empty list.
			foreach (uint inventoryId in party.PartyMemberIds) {
				InventoryUnitDataDB unitData = GetUnit(inventoryId);
				if (unitData != null) {
					partyUnits.Add(unitData);
				}
			}
		}
		return partyUnits;
	}

	/// <summary>
	/// Gets or sets progression data for this player - towns, missions and waves this player has completed.
	/// </summary>
	/// <value>The level stats data.</value>
	public ProgressionDataDB ProgressionData {
		get { return m_progression; }
		set {
			m_progression = value;
		}
	}
	
	/// <summary>
	/// Gets or sets this player's combat save data object. This is what stores data about what drops have been rewarded to the 
	/// player after winning specific combats.
	/// </summary>
	/// <value>The player's combat save data object.</value>
	public CombatSaveDataDB CombatSaveData {
		get { return m_combatSave; }
		set {
			m_combatSave = value;
		}
	}

	/// <summary>
	/// Gets or sets mystery trade data for this player - do they have an active request?
	/// </summary>
	/// <value>The mystery trade data.</value>
	public MysteryTradeDataDB MysteryTradeData {
		get { return m_mysteryTrade; }
		set {
			m_mysteryTrade = value;
		}
	}
	
	/// <summary>
	/// Gets or sets this player's time stats object.
	/// </summary>
	/// <value>The player's time stats object.</value>
	public PlayerTimesDB Times {
		get { return m_times; }
		set {
			m_times = value;
		}
	}

	/// <summary>
	/// Gets or sets a list of unit meta ids. If a unit meta id is in this list then the player has been alerted that the unit is at all.
	/// </summary>
	/// <value>The units seen.</value>
	public List<string> UnitsSeen {
		get { return m_unitsSeen; }
		set {
			m_unitsSeen = value;
		}
	}
	
	public List<string> ReceiptsIOS {
		get { return m_receiptsIOS; }
		set {
			m_receiptsIOS = value;
		}
	}
	
	public List<string> ReceiptsAndroid {
		get { return m_receiptsAndroid; }
		set {
			m_receiptsAndroid = value;
		}
	}
	
	/// <summary>
	/// Gets the max energy this player can have at this time based on their player level.
	/// </summary>
	/// <value>Max energy the player can have right now.</value>
	public uint MaxEnergy {
		// Level is recomputed from TotalXP on every read, so this and the limits below change as
		// soon as XP does.
		get { return GameConstants.GetEnergyAtPlayerLevel(GameConstants.CalculatePlayerLevelFromTotalXp(m_stats.TotalXP)); }
	}
	
	/// <summary>
	/// Gets the max team cost of this player based on their player level
	/// </summary>
	/// <value>Maximum team cost of this player.</value>
	public uint MaxTeamCost {
		get { return GameConstants.GetTeamCostAtPlayerLevel(GameConstants.CalculatePlayerLevelFromTotalXp(m_stats.TotalXP)); }
	}
	
	/// <summary>
	/// Gets the maximum amount of teams this player can have.
	/// </summary>
	/// <value>The maximum amount of teams.</value>
	public uint MaxTeamCount {
		get {
			return GameConstants.GetNumPartiesAtPlayerLevel(GameConstants.CalculatePlayerLevelFromTotalXp(m_stats.TotalXP));
		}
	}

	/// <summary>
	/// Gets the max inventory space this player has for units.
	/// </summary>
	/// <value>The max inventory space.</value>
	public uint MaxInventorySpace {
		get {
			// Bonus space from stats is added on top of the level allowance.
			return GameConstants.GetInventorySpaceAtPlayerLevel( GameConstants.CalculatePlayerLevelFromTotalXp(m_stats.TotalXP) ) + m_stats.BonusInventorySpace; 
		}
	}
	
	/// <summary>
	/// Gets the max friend space this player has.
	/// </summary>
	/// <value>The max friend space.</value>
	public uint MaxFriendSpace {
		get {
			return GameConstants.GetFriendSpaceAtPlayerLevel( GameConstants.CalculatePlayerLevelFromTotalXp(m_stats.TotalXP) ) + m_stats.BonusFriendSpace; 
		}
	}

	/// <summary>
	/// Determines whether this player's inventory is over capacity.
	/// </summary>
	/// <returns><c>true</c> if this player's inventory is over capacity; otherwise, <c>false</c>.</returns>
	public bool OverInventoryCapacity() {
		// Strictly greater: holding exactly MaxInventorySpace units is not over capacity. For
		// example, 50 units with a limit of 50 gives false.
		return m_units.Count > MaxInventorySpace;
	}

	/// <summary>
	/// Gets the current energy count for this player taking into account all of the energy gained since the last time energy
	/// was actually tallied for this user.
	/// </summary>
	/// <param name="nowTime">The current time.</param>
	/// <returns>The current energy for this player.</returns>
	public uint GetCurrentEnergy(DateTime nowTime) {
		// Stats.Energy is the value tallied at Times.EnergyTime. Energy regenerated since then is
		// added here without being saved.
		DateTime savedTimestamp = m_times.EnergyTime;
		uint maxEnergy = MaxEnergy;
		uint energyGained = GameConstants.GetEnergyGained(savedTimestamp, nowTime);
		// The sum is capped at the level maximum. For example, 5 saved plus 10 gained with a
		// maximum of 12 gives 12. A saved value already above the maximum is also cut down to it.
		return (uint)Math.Min(m_stats.Energy + energyGained, maxEnergy);
	}
	
	/// <summary>
	/// Gets the next time for added energy.
	/// </summary>
	/// <returns>The next energy time.</returns>
	/// <param name="nowTime">Now time.</param>
	public DateTime GetNextEnergyTime(DateTime nowTime) {
		DateTime savedTimestamp = m_times.EnergyTime;
		// With 300 seconds per energy and a remainder of 120, the result is nowTime plus 180
		// seconds. A time is returned even when energy is already full.
		double remainderSeconds = GameConstants.GetEnergyRemainderTimeInSeconds(savedTimestamp, nowTime);
		return nowTime.AddSeconds(GameConstants.SecondsPerEnergy - remainderSeconds);
	}
	
	/// <summary>
	/// Checks if the unitMetaId has been seen by the player.
	/// </summary>
	/// <returns>True if unitMetaId has been seen.</returns>
	/// <param name="unitMetaId">Unit meta ID.</param>
	public bool HasSeenUnit(string unitMetaId) {
		return m_unitsSeen.Contains(unitMetaId);
	}
	
	/// <summary>
	/// Set the passed in unitMetaId as seen by this player.
	/// </summary>
	/// <param name="unitMetaId">Unit meta ID.</param>
	public void SetUnitSeen(string unitMetaId) {
		// No duplicates. SetUnit calls this for every unit it stores.
		if (!m_unitsSeen.Contains(unitMetaId)) {
			m_unitsSeen.Add(unitMetaId);
		}
	}
	
	/// <summary>
	/// Gets or sets the player's tutorial data.
	/// </summary>
	/// <value>The tutorial data.</value>
	public TutorialDataDB TutorialData {
		get { 
			return m_tutorialData; 
		}
		set {
			m_tutorialData = value;
		}
	}
	
	/// <summary>
	/// Determines whether the given unit is currently in use as the helper or in any of the player's teams
	/// </summary>
	/// <param name="invId">Inventory identifier.</param>
	public bool IsUnitInUse(uint invId) {
		// The helper counts as in use even when it is in no party.
		if (m_helperUnitId == invId) return true;

		if (m_parties != null) {
			for (int i=0; i<m_parties.Count; ++i) {
				// Every party entry and its PartyMemberIds must be non-null here.
				if (m_parties[i].PartyMemberIds.Contains(invId))
				{
					return true;
				}
			}
		}
		return false;
	}

	//////////////////
	/// Database transactions
	
	/// <summary>
	/// Imports from JSON.
	/// </summary>
	/// <param name="newPlayerData">The json data.</param>
	public void ImportFromJSON(Dictionary<string, object> newPlayerData) {
		// A null dictionary is ignored. Each key that is absent or fails to parse leaves the
		// current value untouched, so a partial document merges into the existing player.
		if (newPlayerData != null) {
			string playerId;
			if (JSONUtil.TryGetStringFromJSON(newPlayerData, DBKeyPlayerId, out playerId)) {
				PlayerId = playerId;
			}
			string displayName;
			if (JSONUtil.TryGetStringFromJSON(newPlayerData, DBKeyDisplayName, out displayName)) {
				DisplayName = displayName;
			}
			string playerCode;
			if (JSONUtil.TryGetStringFromJSON(newPlayerData, DBKeyPlayerCode, out playerCode)) {
				PlayerCode = playerCode;
			}
			string languageCode;
			if (JSONUtil.TryGetStringFromJSON(newPlayerData, DBKeyLanguageCode, out languageCode)) {
				LanguageCode = languageCode;
			}
			Dictionary<string, object> stats;
			if (JSONUtil.TryGetObjectFromJSON(newPlayerData, DBKeyStats, out stats)) {
				// Stats are merged into the existing object, which keeps any stats fields the
				// document lacks. The sub-objects further down are replaced by fresh instances
				// instead.
				Stats.ImportFromJSON(stats);
			}
			List<string> friends;
			if (JSONUtil.TryGetStringListFromJSON(newPlayerData, DBKeyFriends, out friends)) {
				Friends = new List<string>(friends);
			}
			List<object> messages;
			if (JSONUtil.TryGetListFromJSON(newPlayerData, DBKeyMessages, out messages)) {
				List<MessageDataDB> parsedMessages = new List<MessageDataDB>();
				foreach (object oMessage in messages) {
					// Entries that are not JSON objects are dropped.
					if (oMessage is Dictionary<string, object>)
					{
						MessageDataDB message = new MessageDataDB();
						message.ImportFromJSON(oMessage as Dictionary<string, object>);
						parsedMessages.Add(message);
					}
				}
				AllMessages = parsedMessages;
			}
			List<string> visitors;
			if (JSONUtil.TryGetStringListFromJSON(newPlayerData, DBKeyVisitors, out visitors)) {
				Visitors = new List<string>(visitors);
			}
			Dictionary<string, object> units;
			if (JSONUtil.TryGetObjectFromJSON(newPlayerData, DBKeyUnits, out units)) {
				Dictionary<uint,InventoryUnitDataDB> parsedUnits = new Dictionary<uint, InventoryUnitDataDB>();
				foreach (KeyValuePair<string,object> kvp in units) {
					InventoryUnitDataDB unitData = new InventoryUnitDataDB();
					// A value that is not a JSON object still yields a unit with default data,
					// provided its key parses.
					Dictionary<string, object> dictionary = kvp.Value as Dictionary<string, object>;
					if(dictionary != null)
					{
						unitData.ImportFromJSON(dictionary);
					}
					uint inventoryId;
					// JSON object keys are strings, so the inventory id comes from parsing the
					// key, and a key that is not a valid uint drops the unit. The parsed id
					// overrides any id inside the unit's own data. Keys such as "7" and "07" parse
					// to the same id, and Add then throws.
					if (uint.TryParse(kvp.Key, out inventoryId)) {
						unitData.InventoryUnitId = inventoryId;
						parsedUnits.Add(inventoryId, unitData);
					}
				}
				UnitInventoryMap = parsedUnits;
				// The full-inventory indicator depends on the unit count, so it is refreshed once
				// the map is replaced. Nothing happens when the shell scene is not loaded.
				ShellRoot shellRoot = LoadableSceneContent.GetLoadedScene<ShellRoot>();
				if (shellRoot != null) {
					shellRoot.UpdateInventoryFull();
				}
			}
			uint helperId;
			if (JSONUtil.TryGetUintFromJSON(newPlayerData, DBKeyHelperId, out helperId)) {
				HelperInventoryUnitId = helperId;
			}
			// messages is reused here to hold the raw party list.
			if (JSONUtil.TryGetListFromJSON(newPlayerData, DBKeyParties, out messages)) {
				List<PartyDataDB> parties = new List<PartyDataDB>();
				for (int i = 0; i < messages.Count; i++) {
					Dictionary<string, object> party = messages[i] as Dictionary<string, object>;
					PartyDataDB partyDb = new PartyDataDB();
					// Non-object entries still become empty parties, so each party keeps its
					// index, which GetParty and GetPartyUnits rely on.
					if (party != null) {
						partyDb.ImportFromJSON(party);
					}
					parties.Add(partyDb);
				}
				Parties = parties;
			}
			// units is reused as scratch for each remaining sub-object.
			if (JSONUtil.TryGetObjectFromJSON(newPlayerData, DBKeyProgression, out units)) {
				ProgressionDataDB progressionData = new ProgressionDataDB();
				progressionData.ImportFromJSON(units);
				ProgressionData = progressionData;
			}
			if (JSONUtil.TryGetObjectFromJSON(newPlayerData, DBKeyCombatSave, out units)) {
				CombatSaveDataDB combatData = new CombatSaveDataDB();
				combatData.ImportFromJSON(units);
				CombatSaveData = combatData;
			}
			if (JSONUtil.TryGetObjectFromJSON(newPlayerData, DBKeyMysteryTrade, out units)) {
				MysteryTradeDataDB mysteryTradeData = new MysteryTradeDataDB();
				mysteryTradeData.ImportFromJSON(units);
				MysteryTradeData = mysteryTradeData;
			}
			if (JSONUtil.TryGetObjectFromJSON(newPlayerData, DBKeyTimes, out units)) {
				PlayerTimesDB playerTimesData = new PlayerTimesDB();
				playerTimesData.ImportFromJSON(units);
				Times = playerTimesData;
			}
			List<string> unitMetaIds;
			if (JSONUtil.TryGetStringListFromJSON(newPlayerData, DBKeyUnitsSeen, out unitMetaIds)) {
				UnitsSeen = new List<string>(unitMetaIds);
			}
			List<string> receiptsIOS;
			if (JSONUtil.TryGetStringListFromJSON(newPlayerData, DBKeyReceiptsIOS, out receiptsIOS)) {
				ReceiptsIOS = new List<string>(receiptsIOS);
			}
			List<string> receiptsAndroid;
			if (JSONUtil.TryGetStringListFromJSON(newPlayerData, DBKeyReceiptsAndroid, out receiptsAndroid)) {
				ReceiptsAndroid = new List<string>(receiptsAndroid);
			}
			if (JSONUtil.TryGetObjectFromJSON(newPlayerData, DBKeyTutorial, out units)) {
				TutorialDataDB tutorialData = new TutorialDataDB();
				tutorialData.ImportFromJSON(units);
				TutorialData = tutorialData;
			}
		}
	}

	/// <summary>
	/// Exports to a json-compatible dictionary.
	/// </summary>
	public Dictionary<string, object> ExportToJSON() {
		Dictionary<string, object> jsonDict = new Dictionary<string, object>();
		
		string playerId = PlayerId;
		// Null fields are left out, so a later import of this output leaves the matching target
		// values as they are.
		if (playerId != null) {
			jsonDict.Add(DBKeyPlayerId, playerId);
		}
		string displayName = DisplayName;
		if (displayName != null) {
			jsonDict.Add(DBKeyDisplayName, displayName);
		}
		string playerCode = PlayerCode;
		if (playerCode != null) {
			jsonDict.Add(DBKeyPlayerCode, playerCode);
		}
		string languageCode = LanguageCode;
		if (languageCode != null) {
			jsonDict.Add(DBKeyLanguageCode, languageCode);
		}
		PlayerStatsDB stats = Stats;
		if (stats != null) {
			jsonDict.Add(DBKeyStats, stats.ExportToJSON());
		}
		List<string> friends = Friends;
		if (friends != null) {
			jsonDict.Add(DBKeyFriends, JSONUtil.ToObjectList(friends));
		}
		List<MessageDataDB> messages = AllMessages;
		if (messages != null) {
			List<object> serializedMessages = new List<object>();
			foreach (MessageDataDB message in messages) {
				serializedMessages.Add(message.ExportToJSON());
			}
			jsonDict.Add(DBKeyMessages, serializedMessages);
		}
		List<string> visitors = Visitors;
		if (visitors != null) {
			jsonDict.Add(DBKeyVisitors, JSONUtil.ToObjectList(visitors));
		}
		Dictionary<uint, InventoryUnitDataDB> units = UnitInventoryMap;
		if (units != null) {
			Dictionary<string, object> serializedUnits = new Dictionary<string, object>();
			foreach (KeyValuePair<uint, InventoryUnitDataDB> kvp in units) {
				// Keys are written as decimal strings because JSON object keys must be strings.
				// ImportFromJSON parses them back with uint.TryParse.
				serializedUnits.Add(string.Empty + kvp.Key, kvp.Value.ExportToJSON());
			}
			jsonDict.Add(DBKeyUnits, serializedUnits);
		}
		uint helperId = HelperInventoryUnitId;
		// The helper id is always written, 0 included.
		jsonDict.Add(DBKeyHelperId, helperId);
		List<PartyDataDB> parties = Parties;
		if (parties != null) {
			List<object> serializedParties = new List<object>();
			foreach (PartyDataDB party in parties) {
				serializedParties.Add(party.ExportToJSON());
			}
			jsonDict.Add(DBKeyParties, serializedParties);
		}
		ProgressionDataDB progression = ProgressionData;
		if (progression != null) {
			jsonDict.Add(DBKeyProgression, progression.ExportToJSON());
		}
		CombatSaveDataDB combatSave = CombatSaveData;
		if (combatSave != null) {
			jsonDict.Add(DBKeyCombatSave, combatSave.ExportToJSON());
		}
		MysteryTradeDataDB mysteryTradeSave = MysteryTradeData;
		if (mysteryTradeSave != null) {
			jsonDict.Add(DBKeyMysteryTrade, mysteryTradeSave.ExportToJSON());
		}
		PlayerTimesDB times = Times;
		if (times != null) {
			jsonDict.Add(DBKeyTimes, times.ExportToJSON());
		}
		List<string> unitsSeen = UnitsSeen;
		if (unitsSeen != null) {
			jsonDict.Add(DBKeyUnitsSeen, JSONUtil.ToObjectList(unitsSeen));
		}
		List<string> receiptsIOS = ReceiptsIOS;
		if (receiptsIOS != null) {
			jsonDict.Add(DBKeyReceiptsIOS, JSONUtil.ToObjectList(receiptsIOS));
		}
		List<string> receiptsAndroid = ReceiptsAndroid;
		if (receiptsAndroid != null) {
			jsonDict.Add(DBKeyReceiptsAndroid, JSONUtil.ToObjectList(receiptsAndroid));
		}
		TutorialDataDB tutorialData = TutorialData;
		if (tutorialData != null) {
			jsonDict.Add(DBKeyTutorial, tutorialData.ExportToJSON());
		}
		return jsonDict;
	}
}
