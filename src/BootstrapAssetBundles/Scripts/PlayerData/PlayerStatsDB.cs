using System.Collections.Generic;

/// <summary>
///  This class handles the data representation for a player's stats.
/// </summary>
public class PlayerStatsDB {
	//////////////////
	/// Constants
	
	/// <summary>
	/// Key that stores the total XP.
	/// </summary>
	public const string DBKeyTotalXP = "xp";
	
	/// <summary>
	/// Key that stores the total coins.
	/// </summary>
	public const string DBKeyCoins = "coins";
	
	/// <summary>
	/// Key that stores the total gems.
	/// </summary>
	public const string DBKeyGems = "gems";
	
	/// <summary>
	/// Key that stores the total energy.
	/// </summary>
	public const string DBKeyEnergy = "energy";
	
	/// <summary>
	/// Key that stores the bonus inventory space.
	/// </summary>
	public const string DBKeyBonusInventorySpace = "extraBankSpace";
	
	/// <summary>
	/// Key that stores the bonus friend space.
	/// </summary>
	public const string DBKeyBonusFriendSpace = "extraFriendSpace";
	
	/// <summary>
	/// Key that stores the consecutive dailylogins.
	/// </summary>
	public const string DBKeyConsecutiveDailyLogins = "loginStreak";
	
	/// <summary>
	/// Key that stores the total daily logins.
	/// </summary>
	public const string DBKeyTotalDailyLogins = "loginDays";
	
	/// <summary>
	/// Key that stores the last inventory unit id.
	/// </summary>
	public const string DBKeyLastInventoryUnitId = "lastBankId";
	
	/// <summary>
	/// Key that stores the helper points this user has.
	/// </summary>
	public const string DBKeyHelperPoints = "helperPoints";
	
	//////////////////
	/// Members
	
	private long m_totalXP;
	private long m_coins;
	private long m_gems;
	private uint m_energy;
	private uint m_bonusInventorySpace;
	private uint m_bonusFriendSpace;
	private uint m_consecutiveDailyLogins;
	private uint m_totalDailyLogins;
	private uint m_lastInventoryUnitId;
	private uint m_helperPoints;
	
	//////////////////
	/// Methods

	/// <summary>
	/// Constructs a new <see cref="PlayerStatsDB"/> class.
	/// </summary>
	public PlayerStatsDB() {
		m_totalXP = 0;
		m_coins = 0;
		m_gems = 0;
		m_energy = 0;
		m_bonusInventorySpace = 0;
		m_bonusFriendSpace = 0;
		m_consecutiveDailyLogins = 0;
		m_totalDailyLogins = 0;
		m_lastInventoryUnitId = 0;
		m_helperPoints = 0;
	}
	
	/// <summary>
	/// Gets or sets total XP.
	/// </summary>
	/// <value>The total XP.</value>
	public long TotalXP {
		// TotalXP drives player level, which PlayerDataDB uses for its energy, team, inventory and
		// friend limits. Setting it triggers no UI refresh.
		get { return m_totalXP; }
		set {
			m_totalXP = value;
		}
	}
	
	/// <summary>
	/// Gets or sets coins.
	/// </summary>
	/// <value>Coins.</value>
	public long Coins {
		get { return m_coins; }
		set {
			m_coins = value;
			// Every assignment, including those made during ImportFromJSON, asks the loaded shell
			// to redraw currency. Without a loaded ShellRoot the value is only stored.
			ShellRoot shellRoot = LoadableSceneContent.GetLoadedScene<ShellRoot>();
			if (shellRoot != null) {
				shellRoot.UpdateCurrency();
			}
		}
	}
	
	/// <summary>
	/// Gets or sets gems.
	/// </summary>
	/// <value>Gems.</value>
	public long Gems {
		get { return m_gems; }
		set {
			m_gems = value;
			// Same refresh as Coins.
			ShellRoot shellRoot = LoadableSceneContent.GetLoadedScene<ShellRoot>();
			if (shellRoot != null) {
				shellRoot.UpdateCurrency();
			}
		}
	}
	
	/// <summary>
	/// Gets or sets energy.
	/// </summary>
	/// <value>Energy.</value>
	public uint Energy {
		// This is the amount tallied at PlayerTimesDB.EnergyTime. PlayerDataDB.GetCurrentEnergy
		// adds regeneration on top of it.
		get { return m_energy; }
		set {
			m_energy = value;
		}
	}
	
	/// <summary>
	/// Gets or sets the bonus inventory space.
	/// </summary>
	/// <value>The bonus inventory space.</value>
	public uint BonusInventorySpace {
		get { return m_bonusInventorySpace; }
		set {
			m_bonusInventorySpace = value;
			// MaxInventorySpace includes this bonus, so the full-inventory indicator is refreshed
			// on every change.
			ShellRoot shellRoot = LoadableSceneContent.GetLoadedScene<ShellRoot>();
			if (shellRoot != null) {
				shellRoot.UpdateInventoryFull();
			}
		}
	}
	
	/// <summary>
	/// Gets or sets the bonus friend space.
	/// </summary>
	/// <value>The bonus friend space.</value>
	public uint BonusFriendSpace {
		get { return m_bonusFriendSpace; }
		set {
			m_bonusFriendSpace = value;
		}
	}
	
	/// <summary>
	/// Gets or sets the consecutive daily logins.
	/// </summary>
	/// <value>The consecutive daily logins.</value>
	public uint ConsecutiveDailyLogins {
		get { return m_consecutiveDailyLogins; }
		set {
			m_consecutiveDailyLogins = value;
		}
	}
	
	/// <summary>
	/// Gets or sets the total daily logins.
	/// </summary>
	/// <value>The total daily logins.</value>
	public uint TotalDailyLogins {
		get { return m_totalDailyLogins; }
		set {
			m_totalDailyLogins = value;
		}
	}
	
	/// <summary>
	/// Gets or sets the last inventory unit id.
	/// </summary>
	/// <value>The last inventory unit identifier.</value>
	public uint LastInventoryUnitId {
		get { return m_lastInventoryUnitId; }
		set {
			m_lastInventoryUnitId = value;
		}
	}

	/// <summary>
	/// Advances the inventory unit id one step and returns the new, next available value.
	/// </summary>
	/// <returns>The newly available inventory unit id.</returns>
	public uint CreateNewInventoryUnitId() {
		// Pre-increment: the stored value is the last id handed out, so a fresh object returns 1
		// first, then 2. The counter must be saved with the player after use, or reloading an
		// older value hands out the same ids again.
		m_lastInventoryUnitId++;
		return m_lastInventoryUnitId;
	}
	
	/// <summary>
	/// Gets or sets the helper points the user has.
	/// </summary>
	/// <value>The helper points.</value>
	public uint HelperPoints {
		get { return m_helperPoints; }
		set {
			m_helperPoints = value;
		}
	}
	
	//////////////////
	/// Database transactions
	
	/// <summary>
	/// Imports this player data from JSON.
	/// </summary>
	/// <param name="newPlayerData">The json data.</param>
	public void ImportFromJSON(Dictionary<string, object> newPlayerData) {
		// Absent or unparsable keys keep their current values. Coins, Gems and BonusInventorySpace
		// go through their setters, so each one triggers a UI refresh when the shell is loaded.
		if (newPlayerData != null) {
			long totalXP;
			if (JSONUtil.TryGetLongFromJSON(newPlayerData, DBKeyTotalXP, out totalXP)) {
				TotalXP = totalXP;
			}
			long coins;
			if (JSONUtil.TryGetLongFromJSON(newPlayerData, DBKeyCoins, out coins)) {
				Coins = coins;
			}
			long gems;
			if (JSONUtil.TryGetLongFromJSON(newPlayerData, DBKeyGems, out gems)) {
				Gems = gems;
			}
			uint energy;
			if (JSONUtil.TryGetUintFromJSON(newPlayerData, DBKeyEnergy, out energy)) {
				Energy = energy;
			}
			uint bonusInvSpace;
			if (JSONUtil.TryGetUintFromJSON(newPlayerData, DBKeyBonusInventorySpace, out bonusInvSpace)) {
				BonusInventorySpace = bonusInvSpace;
			}
			uint bonusFriendSpace;
			if (JSONUtil.TryGetUintFromJSON(newPlayerData, DBKeyBonusFriendSpace, out bonusFriendSpace)) {
				BonusFriendSpace = bonusFriendSpace;
			}
			uint dailyLoginStreak;
			if (JSONUtil.TryGetUintFromJSON(newPlayerData, DBKeyConsecutiveDailyLogins, out dailyLoginStreak)) {
				ConsecutiveDailyLogins = dailyLoginStreak;
			}
			uint dailyTotalLogins;
			if (JSONUtil.TryGetUintFromJSON(newPlayerData, DBKeyTotalDailyLogins, out dailyTotalLogins)) {
				TotalDailyLogins = dailyTotalLogins;
			}
			uint lastInventoryUnitId;
			if (JSONUtil.TryGetUintFromJSON(newPlayerData, DBKeyLastInventoryUnitId, out lastInventoryUnitId)) {
				LastInventoryUnitId = lastInventoryUnitId;
			}
			uint helperPoints;
			if (JSONUtil.TryGetUintFromJSON(newPlayerData, DBKeyHelperPoints, out helperPoints)) {
				HelperPoints = helperPoints;
			}
		}
	}
	
	/// <summary>
	/// Exports this player data to a json-compatible dictionary.
	/// </summary>
	public Dictionary<string, object> ExportToJSON() {
		Dictionary<string, object> jsonDict = new Dictionary<string, object>();
		
		// Every field is always written, zeros included, so importing this output restores the
		// full set.
		jsonDict.Add(DBKeyTotalXP, TotalXP);
		jsonDict.Add(DBKeyCoins, Coins);
		jsonDict.Add(DBKeyGems, Gems);
		jsonDict.Add(DBKeyEnergy, Energy);
		jsonDict.Add(DBKeyBonusInventorySpace, BonusInventorySpace);
		jsonDict.Add(DBKeyBonusFriendSpace, BonusFriendSpace);
		jsonDict.Add(DBKeyConsecutiveDailyLogins, ConsecutiveDailyLogins);
		jsonDict.Add(DBKeyTotalDailyLogins, TotalDailyLogins);
		jsonDict.Add(DBKeyLastInventoryUnitId, LastInventoryUnitId);
		jsonDict.Add(DBKeyHelperPoints, HelperPoints);
		
		return jsonDict;
	}
}
