using UnityEngine;
using Xunit;

public class TestScenesTests
{
	[Fact]
	public void EachTestSceneLoadsAndRunsWithoutAnError()
	{
		foreach (string scene in new[] { "MoveTest", "LevelUpTest", "EvolveTestOriginal", "PrismaticTest", "DamageNumberTest", "BattleVisualizer" })
		{
			GameWorld.Reset();
			Engine.LoadFirstScene(scene);
			Engine.RunFrames(90);
			Assert.Equal(scene, Engine.ActiveSceneName);
			Assert.True(Engine.RootObjects().Length > 0, scene);
			Assert.True(GameWorld.Errors.Count == 0, scene + ": " + string.Join("\n", GameWorld.Errors));
		}
	}
}
