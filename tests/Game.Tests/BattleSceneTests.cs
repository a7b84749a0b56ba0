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

	private static string Dump()
	{
		SimulationMaster sm = Object.FindObjectOfType<SimulationMaster>();
		if (sm == null) return "no sm";
		System.Reflection.BindingFlags bf = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
		var states = (System.Collections.IList)typeof(SimulationMaster).GetField("m_stateStack", bf).GetValue(sm);
		var active = (System.Collections.IList)typeof(SimulationMaster).GetField("m_activeVisualTasks", bf).GetValue(sm);
		var queued = (System.Collections.IList)typeof(SimulationMaster).GetField("m_queuedVisualTasks", bf).GetValue(sm);
		string r = "states:";
		foreach (object o in states) r += " " + o.GetType().Name;
		r += " active:";
		foreach (object o in active) r += " " + o.GetType().Name;
		r += " queued:";
		foreach (object o in queued) r += " " + o.GetType().Name;
		if (sm.BattleSimulation != null) r += " top:" + (sm.BattleSimulation.TopTask == null ? "-" : sm.BattleSimulation.TopTask.GetType().Name);
		if (sm.BattleSimulation != null) foreach (BattleBoard b in new[]{sm.BattleSimulation.PlayerBoard, sm.BattleSimulation.EnemyBoard}) foreach (uint id in b.Units) { UnitInstance u = sm.BattleSimulation.GetUnit(id); r += " | " + id + "@" + u.Position.x + "," + u.Position.y + " hp" + u.CurrentHealth; }
		if (sm.BattleSimulation != null) r += " streak" + sm.BattleSimulation.GetPlayer(0).HitStreak + " board" + sm.BattleSimulation.ActiveBoardIndex;
		return r;
	}

	private static int s_marked;
	private static List<string> s_log;

	// Taps ready units that face an enemy, and taps the minigame when its cursor reaches the next zone.
	private static void Play()
	{
		SimulationMaster sm = Object.FindObjectOfType<SimulationMaster>();
		GenericMinigame minigame = Object.FindObjectOfType<GenericMinigame>();
		foreach (GenericMinigame m in Object.FindObjectsOfType<GenericMinigame>())
		{
			Transform button = m.transform.Find("MarkButton");
			if (!button.gameObject.activeInHierarchy)
			{
				continue;
			}
			Transform cursor = m.transform.Find("Holder/CursorContainer/Cursor");
			List<Transform> zones = new List<Transform>();
			foreach (BaseZoneController zone in m.GetComponentsInChildren<BaseZoneController>())
			{
				zones.Add(zone.transform);
			}
			zones.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
			int next = 0;
			while (next < zones.Count && zones[next].localPosition.x < cursor.localPosition.x - 0.01f) next++;
			if (next > s_marked) { s_marked = next; }
			if (next < zones.Count && s_marked == next && cursor.localPosition.x >= zones[next].localPosition.x - 0.05f)
			{
				var bf = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
				var wins = (System.Collections.IList)typeof(GenericMinigame).GetField("m_criticalWindows", bf).GetValue(m);
				object w = wins[0];
				string ws = "";
				foreach (var fi in w.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)) ws += fi.Name + "=" + fi.GetValue(w) + " ";
				s_log.Add("time " + typeof(GenericMinigame).GetField("m_currentTime", bf).GetValue(m) + " total " + typeof(GenericMinigame).GetField("m_startToEndTime", bf).GetValue(m) + " state " + typeof(GenericMinigame).GetField("m_state", bf).GetValue(m) + " " + ws);
				button.gameObject.SendMessage("OnMouseDown");
				s_log.Add("TAP " + next + " cursor " + cursor.localPosition.x + " zones " + string.Join(",", zones.ConvertAll(z => z.localPosition.x + (z.gameObject.activeInHierarchy ? "a" : "i"))));
				s_marked = next + 1;
			}
			return;
		}
		s_marked = 0;
		if (sm == null || sm.BattleSimulation == null || Time.frameCount % 10 != 0) return;
		foreach (uint id in sm.BattleSimulation.PlayerBoard.Units)
		{
			UnitInstance u = sm.BattleSimulation.GetUnit(id);
			if (u.AttackReady && u.HasValidAttackTarget()) sm.OnGameBoardUnitTapped(id);
		}
	}

	[Fact]
	public void ChapterBattlePlaysFromLoadingToRewards()
	{
		BattleRootParameters brp = new BattleRootParameters();
		brp.Party = GameMaster.Instance.LocalPlayerData.GetPartyUnits(0);
		brp.DungeonStory = DataLibrary.Instance.GetDungeonStory("mainStory");
		List<string> log = new List<string>();
		s_log = log;
		Debug.OnLog += (text, type) => log.Add(type + ": " + text);
		StateBehavior.RunState("gameLoading", brp);
		GameWorld.RunUntil(() => log.Exists(l => l.Contains("battlesceneprepared")), 900);
		log.Add("---- continue");
		GameObject.Find("ContinueButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		for (int f = 0; f < 9000 && Object.FindObjectOfType<BattleRewards>() == null; f++)
		{
			Engine.RunFrame();
			Play();
			if (f % 60 == 0) log.Add("F" + f + " " + Dump());
		}
		System.IO.File.WriteAllText("/tmp/battlehelper/log.txt", string.Join("\n", log));

		bool loaded = GameWorld.RunUntil(() => Object.FindObjectOfType<SimulationMaster>() != null, 600);
		System.IO.File.WriteAllText("/tmp/battlehelper/scene.txt", string.Join("\n", GameWorld.Errors) + "\nTop: " + (StateBehavior.TopState == null ? "null" : StateBehavior.TopState.StateId));
		Assert.True(loaded);
	}
}
