/*
 * Holds game-wide tuning values and per-level player tables in static fields, filled from parsed
 * JSON config and read through static properties and lookup helpers. LoadFromJson first resets
 * everything through InitDefaults and then overwrites whatever the config supplies.
 * LoadPlayerRanksFromJson fills the per-level arrays, so it has to run after LoadFromJson, which
 * sets them back to null. The helpers build on this state: binary searches turn total XP into
 * player or unit levels, GetRankUpRewards takes differences between adjacent table rows, and the
 * date helpers shift UTC by a timezone offset and a configured end-of-day offset to decide
 * gameplay days, inactivity and energy regeneration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public static class GameConstants
{
	// A default set of values so we don't crash if something goes wrong parsing the config
	private static void InitDefaults()
	{
		s_baseNumParties = 0;
		// A default of 1 makes MaxPartySize come out as 0 instead of wrapping below zero.
		s_maxPartySizeWithHelper = 1;
		s_maxPlayerLevel = 1;
		s_bonusInventorySpaceCap = 0;
		s_bonusFriendSpaceCap = 0;
		// Kept above 1 because CalculateTotalXpForUnitLevel divides by StatsLevelCap - 1.
		s_statsLevelCap = 10;
		s_unitXPGrowthSharpness = 1;
		s_fuseMultiplierSameElementNumerator = 1;
		s_fuseMultiplierSameElementDenominator = 1;
		s_helperPointsFriend = 0;
		s_helperPointsVisitor = 0;
		s_lootDropNumTraits = 0;
		s_visitorLevelGroupRange = 1;
		s_visitorCount = 0;
		s_visitorQuerySize = 1;
		s_maxBoosterPackBatchSize = 1;
		s_reviveCostPerPowerLevel = 0;
		s_maxReviveCost = 0;
		s_minRarityToWarn = 0;
		s_maxSellBatchSize = 1;
		s_enforceLevelPrereqs = true;
		s_enforcePrivileges = true;
		s_leniencyTimeSeconds = 0;
		s_endOfDayOffsetMinutes = 0;
		// Starts at 1 because the energy helpers divide by it.
		s_secondsPerEnergy = 1;
		s_daysUntilConsideredInactive = 0;
		s_helperCooldownMinutes = 0;
		s_visitorRefreshMinutes = 0;
		s_pokeBlacklistCooldownMinutes = 0;

		// Fresh collections replace those from any previous load, so reloading does not merge old
		// traits or descriptors with new ones.
		s_elements = new List<string>();
		s_traitMap = new Dictionary<string, TraitData>();
		s_descriptorMap = new Dictionary<string, DescriptorData>();
		s_dailyLoginRewards = new DungeonStatRewards();
		s_helperRewards = new DungeonStatRewards();
		s_blockMixpanelEvents = new List<string>();

		// The level tables go back to null, and every per-level lookup below dereferences them and
		// throws until LoadPlayerRanksFromJson runs again.
		s_playerExperienceFromLevel = null;
		s_playerTeamCostFromLevel = null;
		s_playerEnergyFromLevel = null;
		s_playerInventoryFromLevel = null;
		s_playerFriendsFromLevel = null;
		s_playerCoinsFromLevel = null;
		s_playerGemsFromLevel = null;
	}
	
	/// <summary>
	/// Bundle of stat increases granted on reaching PlayerRank, built either from a config entry
	/// through DeserializeRankUps or from level-table differences by GetRankUpRewards.
	/// </summary>
	public class RankUpRewards
	{
		public const string DS_RANK_UP_REWARDS = "rankUpRewards";

		public uint PlayerRank = 0;
		public uint BonusEnergy = 0;
		public uint BonusTeamCost = 0;
		public uint BonusParties = 0;
		public uint BonusFriendSpace = 0;
		public uint BonusInventorySpace = 0;
		public uint BonusCoins = 0;
		public uint BonusGems = 0;

		public RankUpRewards() {}

		/// <summary>
		/// Reads only the seven bonus fields, with a missing key giving 0; the JSON key bankSpace
		/// feeds BonusInventorySpace. A null dictionary leaves every field as it was.
		/// </summary>
		public void ImportFromJson(Dictionary<string, object> jsonData)
		{
			if (jsonData != null)
			{
				BonusEnergy = JSONUtil.GetUintFromJSON(jsonData, "maxEnergy", 0u);
				BonusTeamCost = JSONUtil.GetUintFromJSON(jsonData, "teamCost", 0u);
				BonusParties = JSONUtil.GetUintFromJSON(jsonData, "parties", 0u);
				BonusInventorySpace = JSONUtil.GetUintFromJSON(jsonData, "bankSpace", 0u);
				BonusFriendSpace = JSONUtil.GetUintFromJSON(jsonData, "friendSpace", 0u);
				BonusCoins = JSONUtil.GetUintFromJSON(jsonData, "coins", 0u);
				BonusGems = JSONUtil.GetUintFromJSON(jsonData, "gems", 0u);
			}
		}

		/// <summary>
		/// Turns an object keyed by rank number into a list of rewards sorted by ascending rank.
		/// </summary>
		public static List<RankUpRewards> DeserializeRankUps(Dictionary<string, object> jsonData)
		{
			List<RankUpRewards> rewards = new List<RankUpRewards>();

			foreach (KeyValuePair<string, object> pair in jsonData)
			{
				uint rank;
				Dictionary<string, object> rewardData = pair.Value as Dictionary<string, object>;
				// An entry whose key is not an unsigned integer, or whose value is not an object,
				// is dropped without a log. Keys such as "1" and "01" both parse to rank 1, and
				// both entries are kept.
				if (UInt32.TryParse(pair.Key, out rank) && rewardData != null)
				{
					RankUpRewards reward = new RankUpRewards();
					reward.PlayerRank = rank;

					reward.ImportFromJson(rewardData);
					rewards.Add(reward);
				}
			}

			// List.Sort is not stable, so entries that share a rank come out in no defined order.
			rewards.Sort((x, y) => x.PlayerRank.CompareTo(y.PlayerRank));

			return rewards;
		}
	}

	public static uint BaseNumParties { get { return s_baseNumParties; } }
	/// <summary>
	/// Party size without the helper slot; for example, maxPartySizeWithHelper 5 gives 4.
	/// </summary>
	public static uint MaxPartySize { get { return (s_maxPartySizeWithHelper - 1); } }
	public static uint MaxPartySizeWithHelper { get { return s_maxPartySizeWithHelper; } }
	public static uint MaxPlayerLevel { get { return s_maxPlayerLevel; } }
	public static uint BonusInventorySpaceCap { get { return s_bonusInventorySpaceCap; } }
	public static uint BonusFriendSpaceCap { get { return s_bonusFriendSpaceCap; } }
	public static uint StatsLevelCap { get { return s_statsLevelCap; } }
	public static float UnitXPGrowthSharpness { get { return s_unitXPGrowthSharpness; } }
	public static uint FuseMultiplierSameElementNumerator { get { return s_fuseMultiplierSameElementNumerator; } }
	public static uint FuseMultiplierSameElementDenominator { get { return s_fuseMultiplierSameElementDenominator; } }
	public static uint HelperPointsFriend { get { return s_helperPointsFriend; } }
	public static uint HelperPointsVisitor { get { return s_helperPointsVisitor; } }
	public static uint LootDropNumTraits { get { return s_lootDropNumTraits; } }
	public static uint VisitorLevelGroupRange { get { return s_visitorLevelGroupRange; } }
	public static uint VisitorCount { get { return s_visitorCount; } }
	public static uint VisitorQuerySize { get { return s_visitorQuerySize; } }
	public static int HelperCooldownMinutes { get { return s_helperCooldownMinutes; } }
	public static int VisitorRefreshMinutes { get { return s_visitorRefreshMinutes; } }
	public static uint MaxBoosterPackBatchSize { get { return s_maxBoosterPackBatchSize; } }
	public static float ReviveCostPerPowerLevel { get { return s_reviveCostPerPowerLevel; } }
	public static uint MaxReviveCost { get { return s_maxReviveCost; } }
	public static uint MinRarityToWarn { get { return s_minRarityToWarn; } }
	public static uint MaxSellBatchSize { get { return s_maxSellBatchSize; } }
	public static bool EnforceLevelPrereqs { get { return s_enforceLevelPrereqs; } }
	public static bool EnforcePrivileges { get { return s_enforcePrivileges; } }
	public static int LeniencyTimeSeconds { get { return s_leniencyTimeSeconds; } }
	public static int EndOfDayOffsetMinutes { get { return s_endOfDayOffsetMinutes; } }
	public static uint SecondsPerEnergy { get { return s_secondsPerEnergy; } }
	public static uint DaysUntilConsideredInactive { get { return s_daysUntilConsideredInactive; } }
	public static int PokeBlacklistCooldownMinutes { get { return s_pokeBlacklistCooldownMinutes; } }
	/// <summary>
	/// Elements and BlockMixpanelEvents hand out the live lists, so a caller's changes are seen by
	/// every reader. A later LoadFromJson swaps in new instances, and references taken earlier keep
	/// the old contents.
	/// </summary>
	public static List<string> Elements { get { return s_elements; } }
	public static DungeonStatRewards DailyLoginRewards { get { return s_dailyLoginRewards; } }
	public static DungeonStatRewards HelperRewards { get { return s_helperRewards; } }
	public static List<string> BlockMixpanelEvents { get { return s_blockMixpanelEvents; } }

	/// <summary>
	/// Returns a new list, but the TraitData objects in it are the same instances stored in the
	/// map.
	/// </summary>
	public static List<TraitData> GetAllTraits() { return new List<TraitData>(s_traitMap.Values); }
	/// <summary>
	/// Returns null for an unknown id; a null id makes Dictionary.TryGetValue throw
	/// ArgumentNullException.
	/// </summary>
	public static TraitData GetTrait(string traitId)
	{
		TraitData foundTrait = null;
		if (s_traitMap.TryGetValue(traitId, out foundTrait))
			return foundTrait;
		return null;
	}
	public static List<DescriptorData> GetAllDescriptors() { return new List<DescriptorData>(s_descriptorMap.Values); }
	public static DescriptorData GetDescriptor(string descriptorId)
	{
		DescriptorData foundDescriptor = null;
		if (s_descriptorMap.TryGetValue(descriptorId, out foundDescriptor))
			return foundDescriptor;
		return null;
	}

	/// <summary>
	/// Finds the highest level from 1 to s_maxPlayerLevel whose cumulative XP threshold is at most
	/// xp, assuming rankXP rises with level; below the level-2 threshold it still returns 1.
	/// Example with thresholds [0, 0, 100, 300, 600] and xp 350: probing middle 2 (100) moves start
	/// to 2, middle 3 (300) moves start to 3, and middle 4 (600) moves end to 3, giving level 3.
	/// </summary>
	public static uint CalculatePlayerLevelFromTotalXp(long xp)
	{
		uint start = 1;
		uint end = s_maxPlayerLevel;

		while (start < end)
		{
			// Taking at least start + 1 keeps middle above start. When end = start + 1, the plain
			// average equals start, and start = middle would loop forever.
			uint middle = Math.Max((start + end) / 2, start + 1);

			long middleLevelXp = s_playerExperienceFromLevel[middle];

			if (xp < middleLevelXp)
				end = middle - 1;
			else
				start = middle;
		}
		// middle is always above start, so end never drops below start, and the loop exits with
		// start equal to end.
		return end;
	}

	/// <summary>
	/// Cumulative XP needed to reach playerLevel; a level past the end of the table gives 0.
	/// </summary>
	public static long CalculateTotalXpForPlayerLevel(uint playerLevel)
	{
		if (playerLevel < s_playerExperienceFromLevel.Length)
			return s_playerExperienceFromLevel[playerLevel];
		return 0;
	}

	/// <summary>
	/// Each per-level getter below follows the same pattern: it indexes the table loaded by
	/// LoadPlayerRanksFromJson and returns 0 for a level past the table's end.
	/// </summary>
	public static uint GetEnergyAtPlayerLevel(uint playerLevel)
	{
		if (playerLevel < s_playerEnergyFromLevel.Length)
			return s_playerEnergyFromLevel[playerLevel];

		return 0;
	}

	public static uint GetTeamCostAtPlayerLevel(uint playerLevel)
	{
		if (playerLevel < s_playerTeamCostFromLevel.Length)
			return s_playerTeamCostFromLevel[playerLevel];

		return 0;
	}

	/// <summary>
	/// Returns s_baseNumParties for every level, so BonusParties computed in GetRankUpRewards comes
	/// out 0.
	/// </summary>
	public static uint GetNumPartiesAtPlayerLevel(uint playerLevel)
	{
		return s_baseNumParties;
	}

	public static uint GetInventorySpaceAtPlayerLevel(uint playerLevel)
	{
		if (playerLevel < s_playerInventoryFromLevel.Length)
			return s_playerInventoryFromLevel[playerLevel];
		return 0;
	}

	public static uint GetFriendSpaceAtPlayerLevel(uint playerLevel)
	{
		if (playerLevel < s_playerFriendsFromLevel.Length)
			return s_playerFriendsFromLevel[playerLevel];
		return 0;
	}

	public static uint GetCoinsAtPlayerLevel(uint playerLevel)
	{
		if (playerLevel < s_playerCoinsFromLevel.Length)
			return s_playerCoinsFromLevel[playerLevel];
		return 0;
	}

	public static uint GetGemsAtPlayerLevel(uint playerLevel)
	{
		if (playerLevel < s_playerGemsFromLevel.Length)
			return s_playerGemsFromLevel[playerLevel];
		return 0;
	}

	/// <summary>
	/// Buckets levels into groups of s_visitorLevelGroupRange; for example, a range of 5 puts level
	/// 12 in group 2. Math.Max keeps a configured 0 from causing a division by zero.
	/// </summary>
	public static int GetLevelGroupForPlayerLevel(uint playerLevel)
	{
		return (int)(playerLevel / Math.Max(1, s_visitorLevelGroupRange));
	}

	/// <summary>
	/// Energy, team cost, parties, inventory and friend space are the increase over the previous
	/// level; an energy table of [0, 10, 12] at level 2 gives 12 - 10 = 2. Coins and gems are the
	/// new level's own table value. PlayerRank is not set here and stays 0.
	/// </summary>
	public static RankUpRewards GetRankUpRewards(uint newPlayerLevel)
	{
		RankUpRewards rewards = new RankUpRewards();

		uint prevLevel = newPlayerLevel - 1;
		// For level 0 the unsigned subtraction wraps to uint.MaxValue, which fails this test, so
		// an all-zero reward is returned.
		if (prevLevel < newPlayerLevel)
		{
			rewards.BonusEnergy = GetEnergyAtPlayerLevel(newPlayerLevel) - GetEnergyAtPlayerLevel(prevLevel);
			rewards.BonusTeamCost = GetTeamCostAtPlayerLevel(newPlayerLevel) - GetTeamCostAtPlayerLevel(prevLevel);
			rewards.BonusParties = GetNumPartiesAtPlayerLevel(newPlayerLevel) - GetNumPartiesAtPlayerLevel(prevLevel);
			rewards.BonusInventorySpace = GetInventorySpaceAtPlayerLevel(newPlayerLevel) - GetInventorySpaceAtPlayerLevel(prevLevel);
			rewards.BonusFriendSpace = GetFriendSpaceAtPlayerLevel(newPlayerLevel) - GetFriendSpaceAtPlayerLevel(prevLevel);
			rewards.BonusCoins = GetCoinsAtPlayerLevel(newPlayerLevel);
			rewards.BonusGems = GetGemsAtPlayerLevel(newPlayerLevel);
		}

		return rewards;
	}

	/// <summary>
	/// Maps level 1 to 0 XP and StatsLevelCap to levelCurveXp along a power curve, and rounds to
	/// the nearest integer by adding 0.5 before truncating. Example: cap 10, sharpness 2, curve
	/// 1000 and level 4 give percent 3/9, then 1000 × 1/9 = 111.1, stored as 111.
	/// </summary>
	public static uint CalculateTotalXpForUnitLevel(uint level, uint levelCurveXp)
	{
		// Math.Max treats level 0 as level 1, so percent never goes negative.
		double percent = (Math.Max(level, 1) - 1) / (double)(StatsLevelCap - 1);
		uint totalxp = (uint)((double)(levelCurveXp * Math.Pow(percent, (double)UnitXPGrowthSharpness)) + 0.5);

		return totalxp;
	}
	/// <summary>
	/// Uses the same search as CalculatePlayerLevelFromTotalXp, but recomputes the threshold for
	/// each probe. With cap 10, sharpness 2 and curve 1000, totalXp 111 first probes level 5 (198),
	/// which sets end to 4. It then probes levels 2 (12), 3 (49) and 4 (111) and returns 4.
	/// </summary>
	public static uint CalculateUnitLevelFromTotalXp(uint totalXp, uint levelCurveXp)
	{
		uint start = 1;
		uint end = StatsLevelCap;

		while (start < end)
		{
			uint middle = Math.Max((start + end) / 2, start + 1);
			
			uint middleLevelXp = CalculateTotalXpForUnitLevel(middle, levelCurveXp);
			
			if (totalXp < middleLevelXp)
				end = middle - 1;
			else
				start = middle;
		}
		return end;
	}

	public static uint CalculateBattleReviveCostGems(uint averagePowerLevel)
	{
		// The product is computed as a float and truncated by the cast before it goes to
		// MathUtil.Min with the cap; for example, 45 × 0.5 = 22.5 becomes 22 and is then compared
		// with s_maxReviveCost.
		uint cost = MathUtil.Min((uint)(averagePowerLevel * s_reviveCostPerPowerLevel), s_maxReviveCost);
		return cost;
	}

	/// <summary>
	/// Shifts UTC to local time, then back by the end-of-day offset, before taking the date, so
	/// times before the day boundary count toward the previous gameplay day. Example with timezone
	/// offset -300 and end-of-day offset 240: 07:00 UTC is 02:00 local, and 4 hours earlier is
	/// 22:00 the day before, so the previous date is returned.
	/// </summary>
	public static DateTime GetCurrentDayWRTEndOfDayInTimezone(DateTime utcNow, int timezoneOffsetMinutes)
	{
		return utcNow.AddMinutes(timezoneOffsetMinutes - EndOfDayOffsetMinutes).Date;
	}
	/// <summary>
	/// Plain local calendar date, with no end-of-day shift.
	/// </summary>
	public static DateTime GetCurrentDayInTimezone(DateTime utcNow, int timezoneOffsetMinutes)
	{
		return utcNow.AddMinutes(timezoneOffsetMinutes).Date;
	}
	/// <summary>
	/// Takes the gameplay day and adds 24 hours to reach the next boundary in the shifted frame.
	/// Adding EndOfDayOffsetMinutes - timezoneOffsetMinutes then converts back to UTC. Continuing
	/// the example: the previous date plus 24 hours is 00:00 on the current date, and adding 540
	/// minutes gives 09:00 UTC, which is 04:00 local.
	/// </summary>
	public static DateTime GetNextEndOfDayForTimezone(DateTime utcNow, int timezoneOffsetMinutes)
	{
		return utcNow.AddMinutes(timezoneOffsetMinutes - EndOfDayOffsetMinutes).Date.AddHours(24).AddMinutes(EndOfDayOffsetMinutes - timezoneOffsetMinutes);
	}
	/// <summary>
	/// Gives the UTC instant at which the given gameplay day ends. Only the date part of day is
	/// used, so callers pass a value from GetCurrentDayWRTEndOfDayInTimezone.
	/// </summary>
	public static DateTime GetEndOfDayForDayInTimezone(DateTime day, int timezoneOffsetMinutes)
	{
		return day.Date.AddHours(24).AddMinutes(EndOfDayOffsetMinutes - timezoneOffsetMinutes);
	}
	/// <summary>
	/// A player stays active through the end of the gameplay day that falls
	/// DaysUntilConsideredInactive days after the day of last activity. For example, with 3,
	/// activity at any time on gameplay day D keeps the player active until the boundary that
	/// closes D + 3, inclusive.
	/// </summary>
	public static bool IsPlayerConsideredActive(DateTime utcNow, DateTime lastActivityTime, int timezoneOffsetMinutes)
	{
		DateTime timeOfActivityWRTEndOfDay = GetCurrentDayWRTEndOfDayInTimezone(lastActivityTime, timezoneOffsetMinutes);
		DateTime dayOfInactivity = timeOfActivityWRTEndOfDay.AddDays(DaysUntilConsideredInactive);
		DateTime endOfDayOfInactivity = GetEndOfDayForDayInTimezone(dayOfInactivity, timezoneOffsetMinutes);
		return utcNow <= endOfDayOfInactivity;
	}

	/// <summary>
	/// Whole energy units earned between the two times; a start after now counts as zero elapsed
	/// time. Example: 1000 seconds at 300 seconds per energy gives 3.
	/// </summary>
	public static uint GetEnergyGained(DateTime utcStart, DateTime utcNow)
	{
		double timePassedInSeconds = Math.Max((utcNow - utcStart).TotalSeconds, 0);
		uint energyPassed = (uint)(timePassedInSeconds / SecondsPerEnergy);
		return energyPassed;
	}
	/// <summary>
	/// Returns the seconds elapsed past the last whole unit counted by GetEnergyGained; the same
	/// 1000 seconds at 300 per energy gives 1000 - 3 × 300 = 100.
	/// </summary>
	public static double GetEnergyRemainderTimeInSeconds(DateTime utcStart, DateTime utcNow)
	{
		double timePassedInSeconds = Math.Max((utcNow - utcStart).TotalSeconds, 0);
		// Holds the number of whole energy units, floored as a double so it matches
		// GetEnergyGained.
		double roundDownTimePassedInSeconds = Math.Floor(timePassedInSeconds / SecondsPerEnergy);
		double timeTillNextEnergyInSeconds = timePassedInSeconds - roundDownTimePassedInSeconds * SecondsPerEnergy;
		return timeTillNextEnergyInSeconds;
	}
	
	/// <summary>
	/// Each config section is optional: a missing top-level object leaves that section at the
	/// values InitDefaults set.
	/// </summary>
	public static bool LoadFromJson(Dictionary<string,object> jsonData)
	{
		// Make sure we have a default set of values
		InitDefaults();
		
		// Assume that all all required data is available
		bool requiredDataAvailable = true;
		
		// Parse player info
		Dictionary<string, object> playerInfoDic = null;
		if (JSONUtil.TryGetObjectFromJSON(jsonData, "playerInfo", out playerInfoDic))
		{
			JSONUtil.TryGetUintFromJSON(playerInfoDic, "baseNumParties", out s_baseNumParties);
			JSONUtil.TryGetUintFromJSON(playerInfoDic, "maxPartySizeWithHelper", out s_maxPartySizeWithHelper);
			// The config key bonusBankSpaceCap feeds the inventory space cap.
			JSONUtil.TryGetUintFromJSON(playerInfoDic, "bonusBankSpaceCap", out s_bonusInventorySpaceCap);
			JSONUtil.TryGetUintFromJSON(playerInfoDic, "bonusFriendSpaceCap", out s_bonusFriendSpaceCap);
		}
		
		// Parse general stats
		Dictionary<string, object> generalDic = null;
		JSONUtil.TryGetObjectFromJSON(jsonData, "general", out generalDic);
		if(generalDic != null)
		{
			JSONUtil.TryGetUintFromJSON(generalDic, "statsLevelCap", out s_statsLevelCap);
			JSONUtil.TryGetFloatFromJSON(generalDic, "unitXPGrowthSharpness", out s_unitXPGrowthSharpness);
			JSONUtil.TryGetUintFromJSON(generalDic, "fuseMultiplierSameElementNumerator", out s_fuseMultiplierSameElementNumerator);
			JSONUtil.TryGetUintFromJSON(generalDic, "fuseMultiplierSameElementDenominator", out s_fuseMultiplierSameElementDenominator);
			JSONUtil.TryGetUintFromJSON(generalDic, "helperPointsFriend", out s_helperPointsFriend);
			JSONUtil.TryGetUintFromJSON(generalDic, "helperPointsVisitor", out s_helperPointsVisitor);
			JSONUtil.TryGetUintFromJSON(generalDic, "lootDropNumTraits", out s_lootDropNumTraits);
			JSONUtil.TryGetUintFromJSON(generalDic, "visitorLevelGroupRange", out s_visitorLevelGroupRange);
			JSONUtil.TryGetUintFromJSON(generalDic, "visitorCount", out s_visitorCount);
			JSONUtil.TryGetUintFromJSON(generalDic, "visitorQuerySize", out s_visitorQuerySize);
			JSONUtil.TryGetUintFromJSON(generalDic, "maxBoosterPackBatchSize", out s_maxBoosterPackBatchSize);
			JSONUtil.TryGetFloatFromJSON(generalDic, "reviveCostPerPowerLevel", out s_reviveCostPerPowerLevel);
			JSONUtil.TryGetUintFromJSON(generalDic, "maxReviveCost", out s_maxReviveCost);
			JSONUtil.TryGetUintFromJSON(generalDic, "minRarityToWarn", out s_minRarityToWarn);
			JSONUtil.TryGetUintFromJSON(generalDic, "maxSellBatchSize", out s_maxSellBatchSize);
			JSONUtil.TryGetBoolFromJSON(generalDic, "enforceLevelPrereqs", out s_enforceLevelPrereqs);
			JSONUtil.TryGetBoolFromJSON(generalDic, "enforcePrivileges", out s_enforcePrivileges);
		}
		
		// Parse time stats
		Dictionary<string, object> timeDic = null;
		JSONUtil.TryGetObjectFromJSON(jsonData, "times", out timeDic);
		if (timeDic != null)
		{
			JSONUtil.TryGetIntFromJSON(timeDic, "leniencyTimeSeconds", out s_leniencyTimeSeconds);
			JSONUtil.TryGetIntFromJSON(timeDic, "endOfDayOffsetMinutes", out s_endOfDayOffsetMinutes);
			JSONUtil.TryGetUintFromJSON(timeDic, "secondsPerEnergyGain", out s_secondsPerEnergy);
			JSONUtil.TryGetUintFromJSON(timeDic, "daysUntilConsideredInactive", out s_daysUntilConsideredInactive);
			JSONUtil.TryGetIntFromJSON(timeDic, "helperCooldownMinutes", out s_helperCooldownMinutes);
			JSONUtil.TryGetIntFromJSON(timeDic, "visitorRefreshMinutes", out s_visitorRefreshMinutes);
			JSONUtil.TryGetIntFromJSON(timeDic, "pokeBlacklistCooldownMinutes", out s_pokeBlacklistCooldownMinutes);
		}
		
		JSONUtil.TryGetStringListFromJSON(jsonData, "elements", out s_elements);

		// Parse daily login rewards
		Dictionary<string,object> rewardsJsonObject = JSONUtil.GetObjectFromJSON(jsonData, "dailyLoginRewards", null);
		// Each rewards object is replaced only when present; otherwise the empty
		// DungeonStatRewards from InitDefaults stays.
		if (rewardsJsonObject != null)
		{
			s_dailyLoginRewards = DungeonStatRewards.ImportFromJsonObject(rewardsJsonObject);
		}

		// Parse helper rewards
		rewardsJsonObject = JSONUtil.GetObjectFromJSON(jsonData, "helperRewards", null);
		if (rewardsJsonObject != null)
		{
			s_helperRewards = DungeonStatRewards.ImportFromJsonObject(rewardsJsonObject);
		}

		// Parse traits
		Dictionary<string, object> traitsDataDic = JSONUtil.GetObjectFromJSON(jsonData, "traits", null);
		if (traitsDataDic != null)
		{
			// Each key becomes the TraitId. Only abilityId is read from the value, and it defaults
			// to an empty string.
			foreach (KeyValuePair<string, object> pair in traitsDataDic)
			{
				Dictionary<string, object> traitDic = pair.Value as Dictionary<string, object>;
				if (traitDic != null)
				{
					TraitData td = new TraitData();
					td.TraitId = pair.Key;
					td.AbilityId = JSONUtil.GetStringFromJSON(traitDic, "abilityId", string.Empty);

					// If the id is already in the map, the first entry is kept and an error is
					// logged.
					if (s_traitMap.ContainsKey(td.TraitId))
						Debug.LogError("Trait with TraitId '" + td.TraitId + "' already exists!");
					else
						s_traitMap.Add(td.TraitId, td);
				}
				else
				{
					// A non-object value is skipped with a warning and the load continues.
					Debug.LogWarning("Trait '" + pair.Key + "' is not a proper trait object");
				}
			}
		}

		// Parse descriptors
		Dictionary<string, object> descriptorsDataDic = JSONUtil.GetObjectFromJSON(jsonData, "descriptors", null);
		if (descriptorsDataDic != null)
		{
			foreach (KeyValuePair<string, object> pair in descriptorsDataDic)
			{
				Dictionary<string, object> descriptorDic = pair.Value as Dictionary<string, object>;
				if (descriptorDic != null)
				{
					DescriptorData dd = new DescriptorData();
					dd.DescriptorId = pair.Key;
					dd.StrDisplayName = JSONUtil.GetStringFromJSON(descriptorDic, "strDisplayName", string.Empty);
					dd.StrFlavorText = JSONUtil.GetStringFromJSON(descriptorDic, "strFlavorText", string.Empty);
					dd.StrShortFlavorText = JSONUtil.GetStringFromJSON(descriptorDic, "strShortFlavorText", string.Empty);
					dd.Icon = JSONUtil.GetStringFromJSON(descriptorDic, "icon", string.Empty);
					// A missing abilityColor reads as "Red", and AbilityColor.Red is passed to
					// GameUtil.ParseEnum as its fallback.
					dd.AbilityColor = GameUtil.ParseEnum<AbilityColor>(JSONUtil.GetStringFromJSON(descriptorDic, "abilityColor", "Red"), AbilityColor.Red);

					if (s_descriptorMap.ContainsKey(dd.DescriptorId))
						Debug.LogError("Descriptor with DescriptorId '" + dd.DescriptorId + "' already exists!");
					else
						s_descriptorMap.Add(dd.DescriptorId, dd);
				}
				else
				{
					Debug.LogWarning("Descriptor '" + pair.Key + "' is not a proper descriptor object");
				}
			}
		}
		
		// Parse blocked mixpanel events
		if (!JSONUtil.TryGetStringListFromJSON(jsonData, "blockMixpanelEvents", out s_blockMixpanelEvents))
		{
			// Falls back to an empty list when the key is absent, so callers get an empty list and
			// not whatever the failed call assigned to the out argument.
			s_blockMixpanelEvents = new List<string>();
		}
		
		if (!requiredDataAvailable)
		{
			Debug.LogWarning("GameConstants is missing data");
		}
		
		return requiredDataAvailable;
	}
	
	/// <summary>
	/// Fills the seven per-level tables from parallel arrays indexed by level, so index 0 is a
	/// level-0 row and the top level is count - 1; for example, 51 XP entries give s_maxPlayerLevel
	/// 50. If jsonData is null or any list is missing, it returns false and leaves the tables
	/// untouched.
	/// </summary>
	public static bool LoadPlayerRanksFromJson(Dictionary<string,object> jsonData)
	{
		if(jsonData != null)
		{
			List<long> rankXP = JSONUtil.GetLongListFromJSON(jsonData, "rankXP", null);
			List<uint> rankTeamCost = JSONUtil.GetUintListFromJSON(jsonData, "rankTeamCost", null);
			List<uint> rankEnergy = JSONUtil.GetUintListFromJSON(jsonData, "rankEnergy", null);
			
			List<uint> rankInventory = JSONUtil.GetUintListFromJSON(jsonData, "rankInventory", null);
			List<uint> rankFriends = JSONUtil.GetUintListFromJSON(jsonData, "rankFriends", null);
			
			List<uint> rankCoins = JSONUtil.GetUintListFromJSON(jsonData, "rankCoins", null);
			List<uint> rankGems = JSONUtil.GetUintListFromJSON(jsonData, "rankGems", null);

			if (rankXP == null || rankTeamCost == null || rankEnergy == null || rankInventory == null || rankFriends == null || rankCoins == null || rankGems == null)
			{
				Debug.LogError("Missing player rank info");
				return false;
			}

			// count follows only the XP, team cost and energy lists. The inventory, friends, coins
			// and gems lists must be at least that long, or the copy loop indexes past their end.
			int count = Mathf.Min(rankXP.Count, Mathf.Min(rankTeamCost.Count, rankEnergy.Count));
			s_maxPlayerLevel = (uint)(count - 1);

			// The arrays are rebuilt from scratch, so a reload fully replaces the previous tables.
			s_playerExperienceFromLevel = new long[count];
			s_playerTeamCostFromLevel = new uint[count];
			s_playerEnergyFromLevel = new uint[count];
			s_playerInventoryFromLevel = new uint[count];
			s_playerFriendsFromLevel = new uint[count];
			s_playerCoinsFromLevel = new uint[count];
			s_playerGemsFromLevel = new uint[count];

			for (int i = 0; i < count; i++)
			{
				s_playerExperienceFromLevel[i] = rankXP[i];
				s_playerTeamCostFromLevel[i] = rankTeamCost[i];
				s_playerEnergyFromLevel[i] = rankEnergy[i];
				s_playerInventoryFromLevel[i] = rankInventory[i];
				s_playerFriendsFromLevel[i] = rankFriends[i];
				s_playerCoinsFromLevel[i] = rankCoins[i];
				s_playerGemsFromLevel[i] = rankGems[i];
			}

			return true;
		}
		return false;
	}

	/// <summary>
	/// Backing fields for the properties above; the level tables and s_maxPlayerLevel get their
	/// real values only from LoadPlayerRanksFromJson.
	/// </summary>
	private static uint s_baseNumParties;
	private static uint s_maxPartySizeWithHelper;
	private static uint s_maxPlayerLevel;
	private static uint s_bonusInventorySpaceCap;
	private static uint s_bonusFriendSpaceCap;
	private static uint s_statsLevelCap;
	private static float s_unitXPGrowthSharpness;
	private static uint s_fuseMultiplierSameElementNumerator;
	private static uint s_fuseMultiplierSameElementDenominator;

	private static uint s_helperPointsFriend;
	private static uint s_helperPointsVisitor;
	private static uint s_lootDropNumTraits;
	private static uint s_visitorLevelGroupRange;
	private static uint s_visitorCount;
	private static uint s_visitorQuerySize;

	private static uint s_maxBoosterPackBatchSize;
	private static float s_reviveCostPerPowerLevel;
	private static uint s_maxReviveCost;
	private static uint s_minRarityToWarn;
	private static uint s_maxSellBatchSize;
	private static bool s_enforceLevelPrereqs;
	private static bool s_enforcePrivileges;

	private static int s_leniencyTimeSeconds;
	private static int s_endOfDayOffsetMinutes;
	private static uint s_secondsPerEnergy;
	private static uint s_daysUntilConsideredInactive;
	private static int s_helperCooldownMinutes;
	private static int s_visitorRefreshMinutes;
	private static int s_pokeBlacklistCooldownMinutes;

	/// <summary>
	/// These stay null until the first LoadFromJson runs InitDefaults, so GetTrait and
	/// GetDescriptor throw before then.
	/// </summary>
	private static List<string> s_elements;
	private static Dictionary<string, TraitData> s_traitMap;
	private static Dictionary<string, DescriptorData> s_descriptorMap;
	private static DungeonStatRewards s_dailyLoginRewards;
	private static DungeonStatRewards s_helperRewards;
	/// <summary>
	/// The only field with an initializer, so BlockMixpanelEvents returns an empty list even before
	/// any load.
	/// </summary>
	private static List<string> s_blockMixpanelEvents = new List<string>();

	/// <summary>
	/// Each array is indexed by player level starting at 0, and all seven share one length.
	/// </summary>
	private static long[] s_playerExperienceFromLevel;
	private static uint[] s_playerTeamCostFromLevel;
	private static uint[] s_playerEnergyFromLevel;
	private static uint[] s_playerInventoryFromLevel;
	private static uint[] s_playerFriendsFromLevel;
	private static uint[] s_playerCoinsFromLevel;
	private static uint[] s_playerGemsFromLevel;
}
