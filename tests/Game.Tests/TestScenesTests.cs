/*
 * Loads each listed test scene from a reset world and checks that it runs without logged errors.
 * It then presses controls in several scenes and checks their visible results. Click finds objects
 * by scene hierarchy path and steps two frames so the handlers run before the asserts. Load resets
 * the world first, so no state carries over from one scene to the next.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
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
			// The scene name goes into each failure message, so the loop reports which scene
			// failed.
			Assert.True(GameWorld.Errors.Count == 0, scene + ": " + string.Join("\n", GameWorld.Errors));
		}
	}

	static void Click(string path)
	{
		ExecuteEvents.Execute(GameObject.Find(path), new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		Engine.RunFrames(2);
	}

	static void Load(string scene)
	{
		GameWorld.Reset();
		Engine.LoadFirstScene(scene);
		Engine.RunFrames(30);
	}

	[Fact]
	public void TheTestScenesControlsRunTheirControllersHandlers()
	{
		Load("DamageNumberTest");
		Click("DamageNumberTest/Hit2");
		Click("DamageNumberTest/Hit3");
		Assert.Equal("415", GameObject.Find("DamageNumberTest/DamageLabel").GetComponent<TextMeshPro>().text);
		Click("DamageNumberTest/Reset");
		// Reset sets the label back to 0 after Hit2 and Hit3 left it reading 415.
		Assert.Equal("0", GameObject.Find("DamageNumberTest/DamageLabel").GetComponent<TextMeshPro>().text);
		Click("DamageNumberTest/Hit1");
		Assert.Equal("120", GameObject.Find("DamageNumberTest/DamageLabel").GetComponent<TextMeshPro>().text);

		Load("LevelUpTest");
		Click("LevelUpTest/StartLevelUp");
		Assert.False(GameObject.Find("LevelUpTest").GetComponent<Animator>().enabled);

		Load("PrismaticTest");
		Click("PrismaticTest/Crit1");
		Click("PrismaticTest/Skins/Skin2");
		Assert.True(GameObject.Find("PrismaticTest/Crit1").GetComponent<Toggle>().isOn);
		// Choosing Skin2 turns Skin1 off while Crit1 stays on. The skins act as one group, and
		// Crit1 is outside it.
		Assert.False(GameObject.Find("PrismaticTest/Skins/Skin1").GetComponent<Toggle>().isOn);

		Load("MoveTest");
		Transform mainUnit = GameObject.Find("MoveTest/MainUnit").transform, unit1 = GameObject.Find("MoveTest/Unit1").transform;
		GUILayout.Press("Alert before stepping on trap");
		Engine.RunFrames(2);
		GUILayout.Press("Move Unit");
		Engine.RunFrames(20);
		Assert.NotNull(GameObject.Find("MoveTest/Alert"));
		Engine.RunFrames(40);
		// Partway through the move the main unit has passed x 0.5 and Unit1 has not. The failure
		// message prints both positions.
		Assert.True(mainUnit.position.x > 0.5f && unit1.position.x < 0.5f, mainUnit.position.x + " " + unit1.position.x);
		Engine.RunFrames(60);
		Assert.Equal(new[] { 0f, 1f }, new[] { mainUnit.position.x, unit1.position.x });
		GUILayout.Press("Units move while dragging");
		Engine.RunFrames(2);
		// Drawn holds each control's label as last drawn, so the trap alert pressed earlier still
		// shows as checked.
		Assert.Equal(new[] { "[Move Unit]", "[x] Units move while dragging", "[ ] Ghosted units move while dragging", "[x] Alert before stepping on trap" }, GUILayout.Drawn);
		Assert.Empty(GameWorld.Errors);
	}
}
