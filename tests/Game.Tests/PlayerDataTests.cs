/*
 * Checks that player data written by SavePlayerData comes back field for field through
 * LoadPlayerData into a new object. It also checks that SendAnalytic.Send reports an event without
 * error before any game data is loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PlayerDataTests
{
	public PlayerDataTests()
	{
		GameWorld.Reset();
	}

	[Fact]
	public void SavedPlayerDataLoadsBackTheSame()
	{
		// The reset supplies the starting party 1, 2, 3 and the messages m1 to m3 that the load is
		// expected to keep.
		GameMaster.Instance.ResetPlayerData();
		PlayerDataDB player = GameMaster.Instance.LocalPlayerData;
		player.Stats.Coins = 4321;
		player.AddFriend("friend7");
		player.Times.EnergyTime = new DateTime(2016, 3, 4, 5, 6, 7, DateTimeKind.Utc);
		InventoryUnitDataDB unit = new InventoryUnitDataDB();
		unit.UnitMetaId = "104";
		unit.TotalXP = 250;
		unit.IsFoil = true;
		unit.Traits = new List<string> { "Swift" };
		unit.CurrentPoints = 3;
		player.SetUnit(9, unit);

		GameMaster.Instance.SavePlayerData();
		GameMaster.Instance.LoadPlayerData();

		PlayerDataDB loaded = GameMaster.Instance.LocalPlayerData;
		// The load builds a new PlayerDataDB instead of handing back the saved one.
		Assert.NotSame(player, loaded);
		Assert.Equal(4321, loaded.Stats.Coins);
		Assert.True(loaded.HasFriend("friend7"));
		Assert.Equal(player.Times.EnergyTime, loaded.Times.EnergyTime);
		Assert.Equal(new List<uint> { 1, 2, 3 }, loaded.Parties[0].PartyMemberIds);
		Assert.Equal(new[] { "m1", "m2", "m3" }, loaded.AllMessages.ConvertAll(message => message.MessageId));
		InventoryUnitDataDB loadedUnit = loaded.UnitInventoryMap[9];
		Assert.Equal("104", loadedUnit.UnitMetaId);
		Assert.Equal(250u, loadedUnit.TotalXP);
		Assert.True(loadedUnit.IsFoil);
		Assert.Equal(new List<string> { "Swift" }, loadedUnit.Traits);
		Assert.Equal(3u, loadedUnit.CurrentPoints);
		Assert.Empty(GameWorld.Errors);
	}

	[Fact]
	public void SendAnalyticReachesAllThreeServicesWithoutError()
	{
		List<string> logs = new List<string>();
		Action<string, LogType> listener = (text, type) => logs.Add(text);
		// This listener is removed in the finally block, so later logs in the run do not reach it.
		Debug.OnLog += listener;
		try
		{
			// StartupRoot sends its first events before the game data (and GameConstants) is loaded.
			SendAnalytic.Send("chapterWon", new Dictionary<string, object> { { "chapter", "mainStory_act1_chapter1" }, { "stars", 3 } });
		}
		finally
		{
			Debug.OnLog -= listener;
		}

		Assert.Empty(GameWorld.Errors);
		// The three services should each log one line that mentions the event.
		Assert.Equal(3, logs.FindAll(text => text.Contains("chapterWon")).Count);
	}
}
