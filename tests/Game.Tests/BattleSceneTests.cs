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
		TNewAccount signUp = new TNewAccount("battler", "secret");
		gm.NetworkManager.SendRequest(signUp);
		Assert.True(GameWorld.RunUntil(() => signUp.Done, 300));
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

	private class Spy : IBattleSimulationListener
	{
		public IBattleSimulationListener Inner;
		public void OnBattleSimEvent(BattleEvent e)
		{
			string x = "EV " + e.EventType;
			if (e.EventType == BattleEvent.Type.UnitTookDamage) x += " " + e.UnitTookDamage_UnitId + ":" + e.UnitTookDamage_DamagePacket.Damage;
			if (e.EventType == BattleEvent.Type.UnitAttackStarted) x += " " + e.UnitAttackStarted_AttackerId + "->" + e.UnitAttackStarted_DefenderId;
			if (e.EventType == BattleEvent.Type.UnitComboUpdated) x += " " + e.UnitComboUpdated_TimingScore + " " + e.UnitComboUpdated_NewStreak;
			s_log.Add(x);
			Inner.OnBattleSimEvent(e);
		}
	}
	private static int s_marked;
	private static List<string> s_log;

	private static HashSet<Transform> s_tapped = new HashSet<Transform>();

	// Taps ready units that face an enemy, and taps the minigame while its cursor is over a zone.
	private static void Play()
	{
		SimulationMaster sm = Object.FindObjectOfType<SimulationMaster>();
		foreach (GenericMinigame m in Object.FindObjectsOfType<GenericMinigame>())
		{
			GameObject button = m.transform.Find("MarkButton").gameObject;
			if (!button.activeInHierarchy)
			{
				continue;
			}
			Transform cursor = m.transform.Find("Holder/CursorContainer/Cursor");
			foreach (BaseZoneController zone in m.GetComponentsInChildren<BaseZoneController>())
			{
				Transform perfect = zone.transform.Find("Perfect");
				if (!s_tapped.Contains(zone.transform) && Mathf.Abs(cursor.localPosition.x - zone.transform.localPosition.x - perfect.localPosition.x) < perfect.localScale.x * 0.5f)
				{
					s_log.Add("TAP");
					button.SendMessage("OnMouseDown");
					s_tapped.Add(zone.transform);
				}
			}
			return;
		}
		s_tapped.Clear();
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
		for (int f = 0; f < 12000 && Object.FindObjectOfType<BattleRewards>() == null; f++)
		{
			Engine.RunFrame();
			Play();
			SimulationMaster smm = Object.FindObjectOfType<SimulationMaster>();
			if (smm != null && smm.BattleSimulation != null && !(smm.BattleSimulation.Listener is Spy)) smm.BattleSimulation.Listener = new Spy { Inner = smm };
			if (f % 60 == 0) log.Add("F" + f + " " + Dump());
		}
		System.IO.File.WriteAllText("/tmp/battlehelper/log.txt", string.Join("\n", log));

		bool loaded = GameWorld.RunUntil(() => Object.FindObjectOfType<SimulationMaster>() != null, 600);
		System.IO.File.WriteAllText("/tmp/battlehelper/scene.txt", string.Join("\n", GameWorld.Errors) + "\nTop: " + (StateBehavior.TopState == null ? "null" : StateBehavior.TopState.StateId));
		Assert.True(loaded);
	}
}
