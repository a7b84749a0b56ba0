using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
 * NewAccountSetup
 *    This screen is displayed when a player starts a new account
 * 
 */
public class NewAccountSetup : ShellRoot 
{
	[SerializeField]
	private HeroSelectCarousel m_slidingWindow = null;

    [SerializeField]
    private OkraButton m_startButton = null;

	private List<string> m_starterSets = null;

	private string m_selectedStarterSet = null;

    #region Common
    public NewAccountSetup()
    {
    }

    public override void Initialize(StateParameters parameters)
    {
        if (parameters == null)
        {
            // Without parameters, the "newAccountSetup" entry of states.json is used, so base
            // Initialize always receives state data.
            parameters = new StateParameters(GameUtil.GetJSON("Common/states.json")["newAccountSetup"] as Dictionary<string, System.Object>);
        }
        base.Initialize(parameters);

		m_starterSets = new List<string> ();
		m_selectedStarterSet = null;

		// Each Initialize call adds another subscription to the carousel event.
		m_slidingWindow.OnHeroDetails += new HeroSelectCarousel.HeroSelectDelegate(ViewHeroDetails);

        NewAccountSetupParameters nasp = parameters as NewAccountSetupParameters;
        if (nasp != null)
        {
        }
    }

    /// <summary>
    /// Relies on Initialize having created m_starterSets. Both lists are filled in the same
    /// dictionary order, so carousel index i maps to m_starterSets[i].
    /// </summary>
    void Start()
    {
		// get starter set heroes
		Dictionary<string, TutorialManager.StarterSet> starterSets = GameMaster.Instance.TutorialManager.StarterSets;
		List<string> heroIds = new List<string> ();
        foreach(KeyValuePair<string, TutorialManager.StarterSet> starterIt in starterSets)
        {
			m_starterSets.Add (starterIt.Key);
            heroIds.Add(starterIt.Value.HeroUnitId);
        }
        m_slidingWindow.SetCards(heroIds);
    }

    void Update()
    {
        // A negative index means no card is selected, so Start stays disabled.
        m_startButton.interactable = (m_slidingWindow.SelectedIndex >= 0);
    }

    /// <summary>
    /// Returns 0 for this shell root.
    /// </summary>
    public override int NumScreensAtWhichBackQuits
    {
        get { return 0; }
    }

    protected override System.Collections.IEnumerator DoTransitionAnimationMain(string transitionName)
    {
        // stubbed

        m_transitionAnimationFinished = true;
        yield break;
    }

    public override void OnTransitionInFinished()
    {
        base.OnTransitionInFinished();
        StartCoroutine(MainSequence());
    }

    private System.Collections.IEnumerator MainSequence()
    {
        PlayerDataDB player = GameMaster.Instance.LocalPlayerData;
        YahooNetworkManager network = GameMaster.Instance.NetworkManager;

        // first, set screen name
        if (String.IsNullOrEmpty(player.DisplayName))
        {
            StateBehavior.RunState("createNewUserPopup");
            // I know it's bad to have strings going in here, but at the moment
            // there is no post-create new user flow (outside of these hardcoded 
            // calls for now)
            while (m_screenStack.Count > 0)
            {
                yield return null;
            }
        }


        // then pick a starter set
        while (String.IsNullOrEmpty(player.TutorialData.StarterSet))
        {
            // Polls once per frame until ActionKey stores a choice.
            while (String.IsNullOrEmpty(m_selectedStarterSet))
            {
                yield return null;
            }

            TChooseStarter chooseStarter = new TChooseStarter(m_selectedStarterSet);
            yield return network.SendRequest(chooseStarter);

            if (!chooseStarter.Success)
            {
                SimplePopupOutput retryResult = new SimplePopupOutput();

                yield return StartCoroutine(SimplePopup.CreateAndShowYesNoPopup(Localization.Instance.Get("strErrorStartupNoNetworkTitle"),
                    Localization.Instance.Get("strStartupNoNetworkPopupRetry"),
                    retryResult));

                m_selectedStarterSet = null;
            }
        }
        StartCoroutine(StartTutorial());
        yield break;
    }

	private void ViewHeroDetails(int index)
	{
		// Guards against an index from the carousel that has no matching starter set.
		if (index >= 0 && index < m_starterSets.Count) {
			string starterSetId = m_starterSets [index];
			string heroUnitId = GameMaster.Instance.TutorialManager.StarterSets [starterSetId].HeroUnitId;

			Debug.Log ("Show details for " + heroUnitId);
			UnitMetaData metaData = DataLibrary.Instance.GetUnitMeta(heroUnitId);

			if (metaData != null)
			{
				// iterate through starter sets to create the card list for details
				List<SortableUnit> changeCardList = new List<SortableUnit>();

				// The list holds every starter hero in carousel order, so unitScreenIndex = index
				// points at the tapped hero.
				for (int i = 0; i < m_starterSets.Count; i++) {
					SortableUnit s = new SortableUnit();
					s.InventoryUnitData = new InventoryUnitDataDB();
					s.InventoryUnitData.UnitMetaId = GameMaster.Instance.TutorialManager.StarterSets [m_starterSets [i]].HeroUnitId;
					changeCardList.Add (s);
				}

				DetailsCardParameters dc = new DetailsCardParameters();
				dc.ignoreFirstTouch = false;
				dc.closedDelegate = OnHeroDetailsClosed;
				dc.metaData = metaData;
				// Details always show level 1 stats.
				dc.statsCard = metaData.CreateStatsCardByUnitLevel(1);
				dc.unitInstance = null;
				dc.changeCardList = changeCardList;
				dc.unitScreenIndex = index;
				StateBehavior.RunState("detailsCard", dc);
			}
		}
	}

	private void OnHeroDetailsClosed()
	{
		// do nothing for now
	}

	private IEnumerator StartTutorial()
	{
		PlayerDataDB player = GameMaster.Instance.LocalPlayerData;

		// check if we need to start the tutorial
		// CurrentTutorial of null means it's been completed
		if (!String.IsNullOrEmpty(player.TutorialData.CurrentTutorial))
		{		
			TutorialManager.TutorialMission tutorialData = GameMaster.Instance.TutorialManager.GetMission(player.TutorialData.CurrentTutorial);
			if (tutorialData != null)
			{
				if (tutorialData.Type == "battle")
				{
					// load level
					BattleRootParameters brp = tutorialData.CreateBattleParameters();
					// this should theoretically never fail but it's dangerous if it does,
					// so keep retrying until we get a proper instance. Lame, I know.
					while (true)
					{
						TStartBattle startBattle = new TStartBattle(0, brp.DungeonStory.StoryId, brp.Act, brp.Chapter, null, 0);
						YahooNetworkManager network = GameMaster.Instance.NetworkManager;
						yield return network.SendRequest(startBattle);

						if (startBattle.Success)
						{
							// The instance code must be stored before gameLoading receives these
							// parameters.
							brp.InstanceCode = startBattle.InstanceCode;            // reference to current instance
							break;
						}
						else
						{
							ErrorPopupParameters epp = new ErrorPopupParameters();
							epp.title = Localization.Instance.Get("strErrorStartGameTitle");
							epp.failReason = String.Format(Localization.Instance.Get("strErrorStartGameBody"),
								startBattle.ErrorCodeString);
							StateBehavior.RunState("errorPopupNoPush", epp);
						}
					}

					StateBehavior.RunState("gameLoading", brp);
				}
				else
				{
					// else this should not happen but someone edited the json wrong.
					// show them the menu
					StateBehavior.RunState("menu", null);
				}
			}
			else
			{
				Debug.LogError("Could not find tutorial mission " + player.TutorialData.CurrentTutorial);
				// No state is run here, so the player stays on this screen.
				yield break;
			}
		}
		else
		{
			//  default-show menu they are fully tutorialized
			StateBehavior.RunState("menu", null);
		}

		yield break;
	}

    /*
     * INPUT HANDLING
     */
    public override void ActionKey(string key)
    {
        if (key == "ButtonContinue")
        {
			// receiving here means we hit "Start" button
			// if we don't at least have one selected, don't even bother
			// (button is also greyed out but just in case)
			int index = m_slidingWindow.SelectedIndex;
			if (index >= 0 && index < m_starterSets.Count)
			{
				m_selectedStarterSet = m_starterSets [index];
			}
        }
        else
        {
            // ButtonContinue is handled entirely here and never reaches the base class.
            base.ActionKey(key);
        }
    }

    protected override void Cleanup()
    {
		// clean up unit prefabs
		if (m_slidingWindow != null) {
			// The carousel's unit prefabs are cleaned up before the base cleanup.
			m_slidingWindow.Cleanup ();
		}
        base.Cleanup();
    }
    #endregion
}

public class NewAccountSetupParameters : StateParameters
{
    public NewAccountSetupParameters()
    {
    }
}
