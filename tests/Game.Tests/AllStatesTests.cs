using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AllStatesTests
{
	public AllStatesTests()
	{
		GameWorld.Reset();
		GameWorld.StartGame("newAccountSetup");
		GameMaster.Instance.LocalPlayerData.DisplayName = "Tester";
	}

	static StateParameters ParametersFor(string stateId)
	{
		PlayerDataDB player = GameMaster.Instance.LocalPlayerData;
		InventoryUnitDataDB unit = player.GetUnit(player.HelperInventoryUnitId);
		switch (stateId)
		{
			case "debugActPreview":
				return new DebugActPreviewParameters { baseUnit = unit };
			case "xpValuePopup":
				return new XpValuePopupParameters { xpEarned = 10, xpFillImage = new GameObject().AddComponent<Image>(), rankText = new GameObject().AddComponent<TextMeshProUGUI>(), rankProgressText = new GameObject().AddComponent<TextMeshProUGUI>() };
			case "rankUpPopup":
				return new RankUpMessagingPopupParameters { remainingRewards = new List<GameConstants.RankUpRewards> { new GameConstants.RankUpRewards { PlayerRank = 2, BonusCoins = 100 } } };
			default:
				return null;
		}
	}

	[Fact]
	public void EveryStateOpensFromTheMenuAndClosesWithoutAnError()
	{
		Dictionary<string, object> states = GameUtil.GetJSON(StateBehavior.StatesJsonPath);
		List<string> failures = new List<string>();
		StateBehavior.RunState("menu");
		Assert.True(GameWorld.RunUntil(() => StateBehavior.TopState != null && StateBehavior.TopState.StateId == "mainMenu", 600));
		Engine.RunFrames(30);
		List<string> scenes = new List<string>();
		foreach (KeyValuePair<string, object> state in states)
		{
			if (((Dictionary<string, object>)state.Value).ContainsKey("scene"))
			{
				scenes.Add(state.Key);
				continue;
			}
			Open(state.Key, true, failures);
		}
		foreach (string scene in scenes)
		{
			Open(scene, false, failures);
		}
		Assert.True(failures.Count == 0, string.Join("\n", failures));
	}

	static void Open(string stateId, bool close, List<string> failures)
	{
		GameWorld.Errors.Clear();
		try
		{
			StateBehavior.RunState(stateId, ParametersFor(stateId));
			Engine.RunFrames(60);
			if (close)
			{
				StateBehavior.RemoveTopState();
				Engine.RunFrames(30);
			}
		}
		catch (System.Exception e)
		{
			GameWorld.Errors.Add(e.ToString());
		}
		if (GameWorld.Errors.Count > 0)
		{
			failures.Add(stateId + ": " + GameWorld.Errors[0].Split('\n')[0]);
		}
	}
}
