/*
 * Runs the battle screen state: it configures a child SimulationMaster from the parameters given
 * to Initialize, starts the simulation once the intro transition finishes, and routes the back key
 * to it. Ending a battle stamps the saved instance code onto the rewards parameters. A win makes a
 * server round trip that records the finish, fills in the rewards and updates local player data
 * before the next state runs. A loss goes to the next state directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class BattleRoot : ShellRoot
{
	private const float FINISH_BATTLE_LOADING_TIMER = 0.3f;

	private SimulationMaster m_simulationMaster;
	private uint m_instanceCode;
    private string m_helperId;

	protected override void Awake()
	{
		m_simulationMaster = GetComponentInChildren<SimulationMaster>();
		base.Awake();
	}
	
	public override void Initialize(StateParameters parameters)
	{
		// Without parameters a default set is built from the "game" entry of Common/states.json;
		// it is a plain StateParameters, so the battle setup below is skipped.
		if (parameters == null)
		{
			parameters = new StateParameters(GameUtil.GetJSON("Common/states.json")["game"] as Dictionary<string, object>);
		}
		base.Initialize(parameters);
		
		Application.targetFrameRate = 60;
		
		BattleRootParameters brp = parameters as BattleRootParameters;
		if (brp != null)
		{
			Debug.Log("Initializing with Story/Act/Chapter " + brp.DungeonStory.StoryId + "/" + brp.Act + "/" + brp.Chapter + "; instance code: " + brp.InstanceCode);
			m_simulationMaster.TutorialId = brp.TutorialId;
            m_simulationMaster.PlayerUndying = brp.PlayerUndying;
			m_simulationMaster.SetPlayerParty(brp.Party, brp.HelperUnitData, brp.PreferredSpawnTiles);
			m_simulationMaster.SetStoryActChapter(brp.DungeonStory, brp.Act, brp.Chapter);
			m_instanceCode = brp.InstanceCode;
            m_helperId = brp.HelperId;
            Debug.Log("BattleRoot set helperid to " + m_helperId);
		}
		else
		{
			Debug.Log("No params for BattleRoot!");
		}
	}
	
	public Coroutine PrepareSimulation()
	{
		return m_simulationMaster.PrepareSimulation();
	}
	
	/// <summary>
	/// Returns the base transition coroutine so the override can run it through StartCoroutine and
	/// wait for it.
	/// </summary>
	IEnumerator BaseTransitionHelper(string transitionName) 
	{
		return base.DoTransitionAnimationMain(transitionName); 
	}
	
	protected override IEnumerator DoTransitionAnimationMain(string transitionName) 
	{
		// The simulation hears that the intro is starting before the base animation plays.
		if (transitionName == "DoIntroNew")
		{
			m_simulationMaster.OnTransitionInStart();
		}
		yield return StartCoroutine(BaseTransitionHelper(transitionName)); 
	}
	
	public override void OnTransitionInFinished()
	{
		base.OnTransitionInFinished ();
		GameMaster.Instance.PrefabFactory.PrintStats();
		
		m_simulationMaster.StartSimulation();
	}
	
	public void FinishBattle(string nextState, BattleRewardsParameters brp)
	{
		brp.InstanceCode = m_instanceCode;
        Debug.Log("setting finishbattle brp instance code: " + brp.InstanceCode);
		// Only a victory contacts the server; a defeat passes brp on with just the instance code
		// added.
		if (brp.Victory)
		{
			StartCoroutine(SendEndBattleTransaction(nextState, brp));
		}
		else
		{
			StateBehavior.RunState(nextState, brp);
		}
	}
	
	public override void OnKeyPressed(KeyCode key)
	{
		if (key == KeyCode.Escape && !m_noBack)
		{
			ActionKey("ButtonBack");
		}
	}
	
	public override void ActionKey(string key)
	{
		// Back reaches the simulation only when no screens are stacked; every other key is
		// ignored.
		if (key == "ButtonBack" && m_screenStack.Count <= 0)
		{
			m_simulationMaster.OnBackButton();
			return;
		}
	}
	
	public override int NumScreensAtWhichBackQuits
	{
		get { return -1; }
	}
	
	private IEnumerator SendEndBattleTransaction(string nextState,  BattleRewardsParameters brp)
	{
		LoadingServerPopupParameters lspp = new LoadingServerPopupParameters();
		lspp.allowCancel = false;
		lspp.loadingBody = Localization.Instance.Get("strLoadingFinishBattle");
		StateBehavior.RunState("loadingServerPopup", lspp);
		
		// Copied before the server call so reward units can be checked against what was seen
		// before this battle.
		List<string> unitsSeen = new List<string>(GameMaster.Instance.LocalPlayerData.UnitsSeen);
		
		List<string> events = new List<string>();
		events.Add ("default");
		Debug.Log("end battle data: " + brp.InstanceCode + ", " + brp.Victory + ", " + events);
		YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
		if (!string.IsNullOrEmpty(brp.TutorialId))
		{
			// Retries with no limit until the tutorial finish succeeds; each failure shows an OK
			// popup and waits for it before sending again.
			while(true)
			{
				TFinishTutorial tutTransaction = new TFinishTutorial(brp.TutorialId);
				Coroutine netTutRequest = networkManager.SendRequest(tutTransaction);
				yield return netTutRequest;

				if(tutTransaction.Success)
					break;

				SimplePopupOutput popupResult = new SimplePopupOutput();
				yield return StartCoroutine(SimplePopup.CreateAndShowOkPopup(Localization.Instance.Get("strErrorFinishBattleTitle"), Localization.Instance.Get("strErrorFinishBattleBody"), popupResult));
			}
		}
		
		TFinishBattle transaction = new TFinishBattle(brp.InstanceCode, brp.Victory, events);
		transaction.BattleTime = brp.Duration;
		Coroutine netRequest = networkManager.SendRequest(transaction);
		// The request is already running; the extra half second keeps the loading popup up at
		// least that long before it is removed.
		yield return new WaitForSeconds(0.5f);
		yield return netRequest;
		StateBehavior.RemoveTopState();
		if (transaction.Success)
		{
			PlayerDataDB playerData = GameMaster.Instance.LocalPlayerData;
			
			// Add the Rewards to the Rewards screen
			RewardsDataDB totalRewards = transaction.TotalRewards;
			
			brp.CoinsEarned = totalRewards.Coins;
			brp.GemsEarned = totalRewards.Gems;
			brp.XpEarned = totalRewards.PlayerXP;
			brp.EventRewards = transaction.Rewards;
			
			List<BasicUnitDataDB> units = totalRewards.Units;
			List<string> unseenUnits = new List<string>();
			// Each reward unit joins the rewards list, and its meta id is recorded once if unseen
			// before; rewards A, A, B with B already seen give unseen [A].
			foreach (BasicUnitDataDB unit in units)
			{
				InventoryUnitDataDB iu = new InventoryUnitDataDB(unit);
				brp.UnitRewards.Add(iu);
				if (!unitsSeen.Contains(iu.UnitMetaId) && !unseenUnits.Contains(iu.UnitMetaId))
				{
					unseenUnits.Add(iu.UnitMetaId);
				}
			}
			brp.UnseenUnitRewards = unseenUnits;
            brp.HelperId = m_helperId;
            Debug.Log("set brp.helperid to " + brp.HelperId);
			// Update the player's data, so they don't need to reload the server to see the changes
			if (!transaction.UpdatedPlayerData)
			{
				// Applied locally only when the server sent no updated player data; each reward
				// unit gets a newly created inventory id.
				playerData.Stats.TotalXP += brp.XpEarned;
				playerData.Stats.Coins += brp.CoinsEarned;
				playerData.Stats.Gems += brp.GemsEarned;
				foreach(InventoryUnitDataDB iu in brp.UnitRewards)
				{
					playerData.SetUnit(playerData.Stats.CreateNewInventoryUnitId(), iu);
				}
			}
			
			StateBehavior.RunState(nextState, brp);
		}
		else
		{
			// Problem on the server. Ask whether to try again
			RetryPopupParameters rpp = new RetryPopupParameters();
			rpp.title = Localization.Instance.Get("strErrorFinishBattleTitle");
			rpp.failReason = string.Format(Localization.Instance.Get("strErrorFinishBattleBody"), transaction.ErrorCodeString);
			rpp.nextState = "menu";
			// Retrying reruns the whole coroutine, loading popup and tutorial step included, with
			// the same brp.
			rpp.retryFunction = delegate(bool retry)
			{
				if (retry)
				{
					// Restart the process
					StartCoroutine(SendEndBattleTransaction(nextState, brp));
				}
			};
			StateBehavior.RunState("retryPopupGame", rpp);
		}
	}	
	
    protected override void Cleanup()
    {
        m_simulationMaster.Cleanup();
        base.Cleanup();
    }
}
