using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BattleSceneTests
{
	public BattleSceneTests()
	{
		GameWorld.Reset();
		GameMaster gm = GameMaster.Instance;
		gm.LoadGameData();
		gm.ResetPlayerData();
	}

	[Fact]
	public void ChapterBattlePlaysFromLoadingToRewards()
	{
		BattleRootParameters brp = new BattleRootParameters();
		brp.Party = GameMaster.Instance.LocalPlayerData.GetPartyUnits(0);
		brp.DungeonStory = DataLibrary.Instance.GetDungeonStory("mainStory");
		List<string> log = new List<string>();
		Debug.OnLog += (text, type) => log.Add(type + ": " + text);
		StateBehavior.RunState("gameLoading", brp);
		GameWorld.RunUntil(() => log.Exists(l => l.Contains("battlesceneprepared")), 900);
		log.Add("---- continue");
		StateBehavior.TopState.ActionKey("ContinueButton");
		GameWorld.RunUntil(() => Object.FindObjectOfType<BattleRewards>() != null, 3000);
		System.IO.File.WriteAllText("/tmp/battlehelper/log.txt", string.Join("\n", log));

		bool loaded = GameWorld.RunUntil(() => Object.FindObjectOfType<SimulationMaster>() != null, 600);
		System.IO.File.WriteAllText("/tmp/battlehelper/scene.txt", string.Join("\n", GameWorld.Errors) + "\nTop: " + (StateBehavior.TopState == null ? "null" : StateBehavior.TopState.StateId));
		Assert.True(loaded);
	}
}
