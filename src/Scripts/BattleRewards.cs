/*
 * Runs the post-battle screen. On a victory it lays out reward cards, XP, coins and gems, reveals
 * the cards on a tap and then routes the player onward; on a defeat it shows the revive cost and
 * the player's gems. Initialize fills the state that ActionKey and the coroutines share: the card
 * list, the unseen ids, the reveal index and the exit and quit flags. A never-seen unit hands off
 * to a separate unveil state, which calls back to resume the reveal. Revive, give-up and
 * next-tutorial server calls run as coroutines behind a loading popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class BattleRewards : BaseShellScreen
{
	/// <summary>
	/// Called after a revive succeeds. When no delegate is supplied, ButtonContinue goes straight
	/// to the menu instead of charging gems.
	/// </summary>
	public delegate void BattleRewardContinueDelegate();
	private BattleRewardContinueDelegate m_continueDelegate = null;

	[SerializeField] private TextMeshProUGUI m_crystalsAvailable = null;
	[SerializeField] private TextMeshProUGUI m_continueCostText = null;
	[SerializeField] private TextMeshProUGUI m_chapterName = null;
	[SerializeField] private TextMeshProUGUI m_xpEarned = null;
	[SerializeField] private GameObject m_eventParent = null;
	[SerializeField] private TextMeshProUGUI m_eventTitle = null;
	[SerializeField] private TextMeshProUGUI m_crystalsWon = null;
	[SerializeField] private TextMeshProUGUI m_coinsWon = null;
	
	/// <summary>
	/// Rows that take the reward cards in order, m_unitsPerRewardRow cards per row. Rows that get
	/// no card stay hidden.
	/// </summary>
	[SerializeField] private List<RectTransform> m_unitRewardRows = null;
	/// <summary>
	/// Card list in reward order. Each card gets it with its own index; ShowRewards and
	/// RevealUnitRewards walk it, and Cleanup empties it.
	/// </summary>
	private List<SortableUnit> m_rewardCards = new List<SortableUnit>();

	[SerializeField] private int m_unitsPerRewardRow = 3;
	[SerializeField] private float m_timeBetweenRewardShow = 0.3f;
	[SerializeField] private float m_timeBetweenRewardReveal = 0.3f;

	[SerializeField] private AudioClip m_musicClip = null;
	[SerializeField] private TextMeshProUGUI m_continueText = null;

	/// <summary>
	/// Meta ids of units the player has not seen before. Each unveil removes one entry, so if a
	/// unit appears on two cards but is listed once, only the first card gets the unveil state.
	/// </summary>
	private List<string> m_unseenCards = new List<string>();

	/// <summary>
	/// Gems charged for a revive, compared against the player's balance. The default of 1 is
	/// replaced by brp.ReviveCostGems whenever parameters are supplied.
	/// </summary>
	private uint m_continueCrystalCost = 1;

	/// <summary>
	/// While this is false, a background tap starts the reveal instead of leaving. It becomes true
	/// when the reveal starts, or at once if there are no unit rewards.
	/// </summary>
	private bool m_buttonExits = false;

	/// <summary>
	/// Blocks both the cancel exit and the background-tap exit. It is set for a tutorial defeat
	/// with no revive cost and while the next tutorial battle is being started.
	/// </summary>
	private bool m_disableQuit = false;

	/// <summary>
	/// Index of the next card to open. Exit taps are ignored until it reaches the card count.
	/// </summary>
	private int m_nextRewardCardToOpen = 0;

	private BattleRewardsParameters m_brp;

	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);
		SetNoBack(true);

		m_disableQuit = false;

		TutorialManager tm = GameMaster.Instance.TutorialManager;
		tm.BattleFinished = true;

		BattleRewardsParameters brp = parameters as BattleRewardsParameters;
		m_brp = brp;
		if (brp != null)
		{
			m_continueDelegate = brp.ContinueDelegate;
			m_continueCrystalCost = brp.ReviveCostGems;

			if (brp.Victory)
			{
				string eventTitle = null;
				// Picks the title of the first listed event whose id is a key in brp.EventRewards.
				// If none match, eventTitle stays null.
				Dictionary<string, object> eventsJson = GameUtil.GetJSON(parameters.StateJsonData["eventsJson"] as string);
				if (eventsJson != null)
				{
					List<object> eventsJsonList = JSONUtil.GetListFromJSON(eventsJson, "events", new List<object>());
					foreach (object o in eventsJsonList)
					{
						Dictionary<string, object> data = o as Dictionary<string, object>;
						string evtTitleId = JSONUtil.GetStringFromJSON(data, "event", string.Empty);
						if (brp.EventRewards.ContainsKey(evtTitleId))
						{
							eventTitle = JSONUtil.GetStringFromJSON(data, "string", null);
							Debug.Log("using title '" + eventTitle + "' for event '" + evtTitleId + "'");
							break;
						}
					}
				}

				if (brp.DungeonChapter != null)
				{
					m_chapterName.text = Localization.Instance.Get(brp.DungeonChapter.StrName);
				}

				Debug.Log("unit reward count: " + brp.UnitRewards.Count);
				string rewardCardPrefabName = "RewardUnitCard";

				// Hide every row first, so only rows that receive a card are shown.
				for (int i = 0; i < m_unitRewardRows.Count; ++i)
				{
					m_unitRewardRows[i].gameObject.SetActive(false);
				}
				for (int i = 0; i < brp.UnitRewards.Count; ++i)
				{
					// With three cards per row, reward index 4 goes to row 4 / 3 = 1, which is the
					// second row.
					int rowIndex = i / m_unitsPerRewardRow;
					m_unitRewardRows[rowIndex].gameObject.SetActive(true);

					RewardUnitCard uc = this.CreateNewRewardUnitCard(rewardCardPrefabName);
					m_rewardCards.Add(uc.SortableUnit);
					uc.transform.SetParent(m_unitRewardRows[rowIndex], false);
					uc.LongTouchDisabled = true;

					uc.SetChangeCardDelegate(null, m_rewardCards, i);

					// Tapping a card counts as tapping the background, so it either starts the
					// reveal or exits.
					uc.Button.onClick.AddListener(() =>
					{ 
						ActionKey("BossVictoryBG");
					});

					InventoryUnitDataDB unitReward = brp.UnitRewards[i];
					uc.InventoryUnitData = unitReward;
				}

				// Copied so that the removals made during the reveal leave the parameter list
				// untouched.
				m_unseenCards = new List<string>(brp.UnseenUnitRewards);

				// With no unit rewards there is nothing to reveal, so the first background tap
				// exits.
				if (brp.UnitRewards.Count > 0)
				{
					m_continueText.text = Localization.Instance.Get("strBattleRewardsTapToReveal");
				}
				else
				{
					m_buttonExits = true;
				}

				m_xpEarned.text = string.Format("{0:n0}", brp.XpEarned);

				if (brp.GemsEarned > 0 || brp.CoinsEarned > 0)
				{
					m_eventParent.SetActive(true);
					m_eventTitle.text = Localization.Instance.Get(eventTitle);
					m_coinsWon.text = string.Format("{0:n0}", brp.CoinsEarned);
					m_crystalsWon.text = string.Format("{0:n0}", brp.GemsEarned);
				}
				else
				{
					m_eventParent.SetActive(false);
				}

				Debug.Log("setting ds_xp_earned to: " + brp.XpEarned);
				DataStore ds = DataStore.Instance;
				ds.Save("xpEarned", brp.XpEarned);
				ds.SynchToDisk();

				GameMaster.Instance.DefaultMusicPlayer.TransitionToClip(m_musicClip, 1f);

				// Preload the unveil state's textures only when at least one card will need them.
				if (m_unseenCards != null && m_unseenCards.Count > 0)
				{
					m_shellRoot.StartCoroutine(GameUtil.AsyncPreloadStateTextures("cardUnveilLevel2"));
				}
			}
			else
			{
				// Defeat: show the current gems next to the revive cost, which fills the first
				// placeholder of the localized template.
				m_crystalsAvailable.text = string.Format("{0:n0}", GameMaster.Instance.LocalPlayerData.Stats.Gems);
				m_continueCostText.text = string.Format(Localization.Instance.Get("strBattleRewardsContinueDetails1"), m_continueCrystalCost);

				// A tutorial defeat with a zero revive cost cannot be quit, which leaves only
				// ButtonContinue working.
				if (!string.IsNullOrEmpty(brp.TutorialId) && brp.ReviveCostGems <= 0)
				{
					m_disableQuit = true;
				}
			}
		}
	}

	/// <summary>
	/// Takes an instance from the prefab factory by name. Cleanup hands it back with RecyclePrefab.
	/// </summary>
	private RewardUnitCard CreateNewRewardUnitCard(string prefabName)
	{
		GameObject ucPrefab = GameMaster.Instance.PrefabFactory.GetOrCreatePrefab(prefabName);
		RewardUnitCard uc = ucPrefab.GetComponent<RewardUnitCard>();

		return uc;
	}

	public override void OnTransitionInFinished()
	{
		base.OnTransitionInFinished();
		// Cards start animating in only after the screen's own transition has finished.
		StartCoroutine(ShowRewards());
	}

	/// <summary>
	/// Triggers each card's show animation in list order, spaced by m_timeBetweenRewardShow. With
	/// three cards at 0.3 s, the last card starts 0.6 s after the first.
	/// </summary>
	private IEnumerator ShowRewards()
	{
		foreach (SortableUnit su in m_rewardCards)
		{	
			RewardUnitCard card = su.VisualObject as RewardUnitCard;
			card.Animator.SetTrigger("DoShow");
			yield return new WaitForSeconds(m_timeBetweenRewardShow);
		}
	}

	/// <summary>
	/// Opens cards from m_nextRewardCardToOpen onward. A seen unit opens and is followed by a
	/// m_timeBetweenRewardReveal pause. An unseen unit opens, launches the unveil state and ends
	/// this run; CardUnveilFinished then restarts it at the following card. firstCard is true only
	/// for the tap-started run, and it stops that run's first unveil from auto-continuing.
	/// </summary>
	private IEnumerator RevealUnitRewards(bool firstCard)
	{
		Debug.Log("RevealUnitRewards called");
		// Set first so that later background taps never restart the reveal; instead they are
		// ignored until every card is open.
		m_buttonExits = true;
		yield return null;
		while (m_nextRewardCardToOpen < m_rewardCards.Count)
		{
			RewardUnitCard card = m_rewardCards[m_nextRewardCardToOpen].VisualObject as RewardUnitCard;
			string unitMetaId = card.UnitMetaData.MetaId;

			// Long touch is turned off when a card is created and turned back on once the card is
			// reached here.
			card.LongTouchDisabled = false;

			if (!m_unseenCards.Contains(unitMetaId))
			{
				card.Animator.SetTrigger("DoOpen");

				yield return new WaitForSeconds(m_timeBetweenRewardReveal);
			}
			else
			{
				m_unseenCards.Remove(unitMetaId);
				card.Animator.SetTrigger("DoOpen");

				CardUnveilParameters cup = new CardUnveilParameters();
				cup.inventoryUnitData = card.InventoryUnitData;
				cup.autoContinue = !firstCard; // Delay post-battle messaging until after this card is shown
				cup.cardUnveilFinished = CardUnveilFinished;

				StateBehavior.RunState("cardUnveilLevel2", cup);

				// Advance the index here, because yield break skips the increment at the end of
				// the loop.
				++m_nextRewardCardToOpen;

				// Wait for the card unveil to finish
				yield break;
			}
			++m_nextRewardCardToOpen;
		}

		// Reached only after every card is open.
		m_continueText.text = Localization.Instance.Get("strBattleRewardsTapToContinue");
	}

	private void CardUnveilFinished()
	{
		StartCoroutine(RevealUnitRewards(false));
	}

	/// <summary>
	/// Routes the screen's buttons. ButtonCancel gives up the battle, BossVictoryBG starts the
	/// reveal or leaves, and ButtonContinue pays for a revive. Other keys, and ButtonContinue when
	/// a delegate exists, also reach the base screen.
	/// </summary>
	public override void ActionKey(string key)
	{
		Debug.Log("ActionKey: " + key);
		if (key == "ButtonCancel") // Satisfies tutorial check
		{
			if (m_disableQuit) { return; }

			// Giving up only acts while the loaded scene is a battle.
			ShellRoot sr = LoadableSceneContent.GetLoadedScene<ShellRoot>();
			BattleRoot br = sr as BattleRoot;
			if (br != null)
			{
				string nextState = "menu";
				StartCoroutine(SendEndBattleTransaction(nextState));
			}
			return;
		}

		if (key == "BossVictoryBG") { // Satisfies tutorial check
			if (m_disableQuit) { return; }
			if (m_buttonExits)
			{
				// Ignore exit taps until the reveal has opened every card.
				if (m_nextRewardCardToOpen < m_rewardCards.Count)
				{
					return;
				}
				Debug.Log("m_brp.helperid: " + m_brp.HelperId);

				PlayerDataDB pdb = GameMaster.Instance.LocalPlayerData;

				List<string> screenList = new List<string>();
				List<StateParameters> screenListParameters = new List<StateParameters>();

				// Check to see if helper request popup should appear before battle end screen
				if (!string.IsNullOrEmpty(m_brp.HelperId))
				{
					// The add-helper popup is queued only for a helper whose data is found, who is
					// not fake and who is not already a friend.
					HelperUnitDataDB hdb = TGetHelper.GetHelperDataFromPlayerId(m_brp.HelperId);
					Debug.Log("helperData: " + hdb + ", isfake? " + ((hdb == null) ? string.Empty : hdb.IsFake.ToString()));
					if ((hdb != null) && (!hdb.IsFake) && (!pdb.HasFriend(m_brp.HelperId)))
					{
						Debug.Log("add addHelperPopup to screenList");
						screenList.Add("addHelperPopup");

						AddHelperPopupParameters addHelperPopupParameters = new AddHelperPopupParameters();
						addHelperPopupParameters.helperId = m_brp.HelperId;
						screenListParameters.Add(addHelperPopupParameters);
					}
				}

				bool hasNextTutorial = false;

				PlayerDataDB playerData = GameMaster.Instance.LocalPlayerData;
				string nextTutId = playerData.TutorialData.CurrentTutorial;

				// A pending tutorial mission comes first: StartTutorial leaves for that battle,
				// and any queued screens are dropped.
				if (!string.IsNullOrEmpty(nextTutId))
				{
					TutorialManager.TutorialMission nextTutMissionData = GameMaster.Instance.TutorialManager.GetMission(nextTutId);
					if (nextTutMissionData != null)
					{
						hasNextTutorial = true;
						BattleRootParameters brp = nextTutMissionData.CreateBattleParameters();
						StartCoroutine(StartTutorial(brp));
					}
				}

				if (hasNextTutorial)
				{
				}
				else if (screenList.Count == 0)
				{
					Debug.Log("goto menu");
					StateBehavior.RunState("menu", m_brp);
				}
				else
				{
					// The menu goes last, so the messaging state shows the queued popups before
					// it. Each screen's parameters sit at the same index in the second list.
					screenList.Add("menu");
					screenListParameters.Add(m_brp);
					Debug.Log("goto postbattlemessaging");
					PostBattleMessagingParameters postBattleMessagingParameters = new PostBattleMessagingParameters();
					postBattleMessagingParameters.screenList = screenList;
					postBattleMessagingParameters.screenListParameters = screenListParameters;

					StateBehavior.RunState("postBattleMessaging", postBattleMessagingParameters);
				}

				return;
			}
			// First background tap: start revealing and clear the tap-to-reveal hint.
			StartCoroutine(RevealUnitRewards(true));

			m_continueText.text = string.Empty;
			return;
		}

		if (key == "ButtonContinue") // Satisfies tutorial check "BattleRewards_BattleRewards_ButtonContinue"
		{
			if (m_continueDelegate != null)
			{
				PlayerDataDB playerData = GameMaster.Instance.LocalPlayerData;
				// Too few gems: after a purchase the store flow calls DoContinue, which checks the
				// balance again.
				if (playerData.Stats.Gems < m_continueCrystalCost)
				{
					NoGemsPopupParameters p = new NoGemsPopupParameters();
					p.purchaseFinishedCallback = DoContinue;
					StateBehavior.RunState("noGemsPopup", p);
				}
				else
				{
					m_shellRoot.StartCoroutine(SendContinueTransaction());
				}
			}
			else
			{
				StateBehavior.RunState("menu", m_brp);
				return;
			}
		}

		base.ActionKey(key);
	}

	/// <summary>
	/// Retries the start-battle request until it succeeds, showing an OK popup after each failure.
	/// It then loads the battle with the returned instance code. m_disableQuit stays set, so taps
	/// cannot leave in the meantime.
	/// </summary>
	private IEnumerator StartTutorial(BattleRootParameters brp)
	{
		m_disableQuit = true;

		while (true)
		{
			TStartBattle transaction = new TStartBattle(0, brp.DungeonStory.StoryId, brp.Act, brp.Chapter, null, 0);

			//send the transaction to the server
			YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
			yield return networkManager.SendRequest(transaction);

			if (transaction.Success == true)
			{
				brp.InstanceCode = transaction.InstanceCode;
				break;
			}
			else
			{
				SimplePopupOutput popupResult = new SimplePopupOutput();
				yield return StartCoroutine(SimplePopup.CreateAndShowOkPopup(Localization.Instance.Get("strErrorStartGameTitle"), Localization.Instance.Get("strErrorStartGameBody"), popupResult));
			}
		}

		StateBehavior.RunState("gameLoading", brp);
	}

	/// <summary>
	/// Purchase callback. It removes the top state, then sends ButtonContinue again so the gem
	/// check runs on the new balance. The bool argument is not read.
	/// </summary>
	private void DoContinue(bool ignore)
	{
		StateBehavior.RemoveTopState();
		ActionKey("ButtonContinue");
	}

	/// <summary>
	/// Shows a loading popup that cannot be cancelled, waits for both the minimum time and the
	/// revive request, then removes the popup. On success it calls the continue delegate and sends
	/// ButtonBack to the base screen. Without an instance code there is no server call, and the
	/// continue path runs after the wait.
	/// </summary>
	private IEnumerator SendContinueTransaction()
	{
		var p = new LoadingServerPopupParameters();
		p.allowCancel = false;
		p.loadingBody = Localization.Instance.Get("strLoadingContinueBattle");
		StateBehavior.RunState("loadingServerPopup", p);

		if (m_brp.InstanceCode != 0)
		{
			//create the transaction
			TReviveInBattle transaction = new TReviveInBattle(m_brp.InstanceCode);

			//send the transaction to the server
			YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
			Coroutine netRequest = networkManager.SendRequest(transaction);

			// Wait a minimum amount of time to prevent popup flicker
			yield return new WaitForSeconds(0.5f);
			// The request starts before the wait, so the total time is the longer of 0.5 s and the
			// request.
			yield return netRequest;

			StateBehavior.RemoveTopState();

			//handle the status
			if (transaction.Success == true)
			{
				//now send the delegate
				m_continueDelegate();

				ActionKey("ButtonBack");
			}
			else
			{
				ErrorPopupParameters epp = new ErrorPopupParameters();
				epp.title = Localization.Instance.Get("strErrorContinueBattleTitle");
				epp.failReason = string.Format(Localization.Instance.Get("strErrorContinueBattleBody"), transaction.ErrorCodeString);
				StateBehavior.RunState("errorPopupGame", epp);
			}
		}
		else
		{
			// Wait a minimum amount of time to prevent popup flicker
			yield return new WaitForSeconds(0.5f);
			StateBehavior.RemoveTopState();

			//now send the delegate
			m_continueDelegate();

			ActionKey("ButtonBack");
		}
	}

	/// <summary>
	/// Ends the battle on the server before moving to nextState. A battle with an instance code
	/// sends a finish-battle request; a tutorial without one sends a finish-tutorial request;
	/// otherwise only the minimum wait runs. A failed request shows an error popup whose next state
	/// is the menu.
	/// </summary>
	private IEnumerator SendEndBattleTransaction(string nextState)
	{
		var p = new LoadingServerPopupParameters();
		p.allowCancel = false;
		p.loadingBody = Localization.Instance.Get("strLoadingGiveUpBattle");
		StateBehavior.RunState("loadingServerPopup", p);

		List<string> events = new List<string>();
		events.Add("default");

		Debug.Log("end battle data give up: " + m_brp.InstanceCode + ", " + m_brp.Victory + ", " + events);

		if (m_brp.InstanceCode != 0)
		{
			//create the transaction
			TFinishBattle transaction = new TFinishBattle(m_brp.InstanceCode, m_brp.Victory, events);
			transaction.BattleTime = m_brp.Duration;

			//send the transaction to the server
			YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
			Coroutine netRequest = networkManager.SendRequest(transaction);

			// Wait a minimum amount of time to prevent popup flicker
			yield return new WaitForSeconds(0.5f);
			yield return netRequest;

			StateBehavior.RemoveTopState();

			//handle the status
			if (transaction.Success == true)
			{
				//now show up the defeat screen
				StateBehavior.RunState(nextState, m_brp);
			}
			else
			{
				ErrorPopupParameters epp = new ErrorPopupParameters();
				epp.title = Localization.Instance.Get("strErrorFinishBattleTitle");
				epp.failReason = string.Format(Localization.Instance.Get("strErrorFinishBattleBody"), transaction.ErrorCodeString);
				epp.nextState = "menu";
				StateBehavior.RunState("errorPopupGame", epp);
			}
		}
		else if (!string.IsNullOrEmpty(m_brp.TutorialId))
		{
			//create the transaction
			TFinishTutorial transaction = new TFinishTutorial(m_brp.TutorialId);

			//send the transaction to the server
			YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
			Coroutine netRequest = networkManager.SendRequest(transaction);

			// Wait a minimum amount of time to prevent popup flicker
			yield return new WaitForSeconds(0.5f);
			yield return netRequest;

			StateBehavior.RemoveTopState();

			//handle the status
			if (transaction.Success == true)
			{
				StateBehavior.RunState(nextState, m_brp);
			}
			else
			{
				ErrorPopupParameters epp = new ErrorPopupParameters();
				epp.title = Localization.Instance.Get("strErrorFinishBattleTitle");
				epp.failReason = string.Format(Localization.Instance.Get("strErrorFinishBattleBody"), transaction.ErrorCodeString);
				epp.nextState = "menu";
				StateBehavior.RunState("errorPopupGame", epp);
			}

		}
		else
		{
			// Wait a minimum amount of time to prevent popup flicker
			yield return new WaitForSeconds(0.5f);
			StateBehavior.RemoveTopState();

			StateBehavior.RunState(nextState, m_brp);
		}
	}

	/// <summary>
	/// Returns every card to the prefab factory and empties the list. Initialize only ever appends
	/// cards, so without this the next visit would show old cards too.
	/// </summary>
	protected override void Cleanup()
	{
		foreach (SortableUnit su in m_rewardCards)
		{
			RewardUnitCard card = su.VisualObject as RewardUnitCard;
			card.Cleanup();
			GameMaster.Instance.PrefabFactory.RecyclePrefab(card.gameObject);
		}
		m_rewardCards.Clear();

		base.Cleanup();
	}
}

/// <summary>
/// Data the battle hands to the rewards screen. The same instance is passed on to the menu and to
/// the post-battle messaging screens.
/// </summary>
public class BattleRewardsParameters : StateParameters
{
	private Dictionary<string, RewardsDataDB> m_eventRewards;
	private List<InventoryUnitDataDB> m_unitRewards;
	private List<string> m_unseenUnitIds;
	private bool m_victory;
	private long m_coinsEarned;
	private long m_xpEarned;
	private long m_gemsEarned;
	private uint m_instanceCode;
	private uint m_reviveCostGems; // Cost of revive, if there is a cost available; if not, it's zero
	private string m_dungeonStoryId;
	private int m_dungeonActIndex = -1;
	private DungeonChapter m_dungeonChapter;
	private BattleRewards.BattleRewardContinueDelegate m_continueDelegate = null;
	private string m_helperId;
	private string m_tutorialId;
	private float m_duration;

	/// <summary>
	/// Collections start empty and ids start as empty strings, so Initialize can read Count and
	/// ContainsKey on a fresh instance.
	/// </summary>
	public BattleRewardsParameters()
	{
		m_eventRewards = new Dictionary<string, RewardsDataDB>();
		m_unitRewards = new List<InventoryUnitDataDB>();
		m_unseenUnitIds = new List<string>();
		m_victory = false;
		m_helperId = string.Empty;
		m_tutorialId = string.Empty;
	}

	public Dictionary<string, RewardsDataDB> EventRewards
	{
		get { return m_eventRewards; }
		set { m_eventRewards = value; }
	}

	public List<InventoryUnitDataDB> UnitRewards
	{
		get { return m_unitRewards; }
		set { m_unitRewards = value; }
	}

	public List<string> UnseenUnitRewards
	{
		get { return m_unseenUnitIds; }
		set { m_unseenUnitIds = value; }
	}

	public bool Victory
	{
		get { return m_victory; }
		set { m_victory = value; }
	}

	public long CoinsEarned
	{
		get { return m_coinsEarned; }
		set { m_coinsEarned = value; }
	}

	public long XpEarned
	{
		get { return m_xpEarned; }
		set { m_xpEarned = value; }
	}

	public long GemsEarned
	{
		get { return m_gemsEarned; }
		set { m_gemsEarned = value; }
	}

	public uint InstanceCode
	{
		get { return m_instanceCode; }
		set { m_instanceCode = value; }
	}

	public uint ReviveCostGems
	{
		get { return m_reviveCostGems; }
		set { m_reviveCostGems = value; }
	}

	public string DungeonStoryId
	{
		get { return m_dungeonStoryId; }
		set { m_dungeonStoryId = value; }
	}
	public int DungeonActIndex
	{
		get { return m_dungeonActIndex; }
		set { m_dungeonActIndex = value; }
	}

	public DungeonChapter DungeonChapter
	{
		get { return m_dungeonChapter; }
		set { m_dungeonChapter = value; }
	}

	public BattleRewards.BattleRewardContinueDelegate ContinueDelegate
	{
		get { return m_continueDelegate; }
		set { m_continueDelegate = value;}
	}

	public string HelperId
	{
		get { return m_helperId; }
		set { m_helperId = value; }
	}

	public string TutorialId
	{
		get { return m_tutorialId; }
		set { m_tutorialId = value; }
	}

	public float Duration
	{
		get { return m_duration; }
		set { m_duration = value; }
	}
}
