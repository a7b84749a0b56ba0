/*
 * Lets the player pick one of their saved parties before a dungeon battle and starts that battle
 * on the server. Initialize shows the story and chapter names and calls UpdateTeams, which binds a
 * numbered button to each party and selects the last team chosen. SelectTeam rebuilds the unit
 * cards, helper card and cost display for the chosen party. The battle key builds battle
 * parameters from the selected party plus the helper and runs StartBattle, which sends the start
 * request and then opens loading or an error popup. All of these read m_currTeamSelected, which is
 * reset when the screen is restored.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Events;
using TMPro;

public class TeamSelectScreen : BaseShellScreen
{
    // DS_LAST_TEAM_CHOSEN holds the player's last team chosen
    public const string DS_LAST_TEAM_CHOSEN = "teamSelectLastTeamChosen";

    /// <summary>
    /// Kept from Initialize so that later selections and the battle request can read the dungeon
    /// and helper.
    /// </summary>
    private TeamSelectParameters m_teamSelectParameters;

    // local references to dynamically generated unit cards
    private List<SortableUnit> m_teamCardItems;
    /// <summary>
    /// Number of team buttons actually bound, which is the upper bound for a valid team index.
    /// </summary>
    private int m_partyCount;

    // references to all the generated buttons for team numbers
    [SerializeField]
    private TextMeshProUGUI m_storyNameText;
    [SerializeField]
    private TextMeshProUGUI m_chapterNameText;
    [SerializeField]
    private TextMeshProUGUI m_teamNumberText;
    [SerializeField]
    private List<TeamNumberButtonController> m_teamNumberItems;
    [SerializeField]
    private TextMeshProUGUI m_costText;
    [SerializeField]
    private RectTransform m_teamMemberPanel;
    [SerializeField]
    private RectTransform m_helperPanel;
    [SerializeField]
    private PageSwipe m_pageSwipe;
    [SerializeField]
    private OkraButton m_battleButton;
    [SerializeField]
    private GameObject m_teamOverCostMessage;

    /// <summary>
    /// Index of the highlighted team, or -1 when none is highlighted; SelectTeam ignores requests
    /// for the index already held here.
    /// </summary>
    private int m_currTeamSelected = -1;
    protected override void Awake()
    {
        base.Awake();

        m_teamCardItems = new List<SortableUnit>();

        // cheap ghettofix, something weird with the prefabs
        if (m_teamNumberItems == null)
        {
            m_teamNumberItems = new List<TeamNumberButtonController>();
        }

        if (m_pageSwipe != null)
        {
            // A swipe moves the selection by the given direction. SelectTeam clamps moves past the
            // last team and ignores moves below zero, so the selection never wraps.
            m_pageSwipe.OnPageSwipe += (direction) =>
                {
                    SelectTeam(m_currTeamSelected + direction);
                };
        }
    }

    public override void Initialize(StateParameters parameters)
    {
        base.Initialize(parameters);

        TeamSelectParameters p = parameters as TeamSelectParameters;
        m_teamSelectParameters = p;

        // The parameters must be team select parameters with story and chapter set, since they are
        // read without a null check.
        m_storyNameText.text = Localization.Instance.Get(p.dungeonStory.StrName);
        m_chapterNameText.text = Localization.Instance.Get(p.dungeonChapter.StrName);

        UpdateTeams();
    }

    /// <summary>
    /// Goes through all the owned teams and generates the correct visuals for it
    /// by creating clickable numbered buttons
    /// </summary>
    private void UpdateTeams()
    {
        int numTeams = GameMaster.Instance.LocalPlayerData.Parties.Count;

        // go through all the team numbers that have been generated, and hide anything
        // they can't own
        int i = 0;
        // Buttons are bound in order to party indices, and parties beyond the number of serialized
        // buttons get none; with 5 parties and 4 buttons, m_partyCount ends at 4.
        for (int j = 0; j < numTeams; j++)
        {
            if (i >= m_teamNumberItems.Count)
            {
                continue;
            }

            TeamNumberButtonController curr = m_teamNumberItems[i];
            curr.gameObject.SetActive(true);

            curr.TeamNumber = i + 1;

            // Copies the index so each listener selects its own team instead of sharing the loop
            // variable.
            int currTeam = i;
            curr.Button.onClick.AddListener(() =>
                {
                    SelectTeam(currTeam);
                });

            i++;
        }
        m_partyCount = i;

        // fine, just hide anything that wasn't created
        for (int j = i; j < m_teamNumberItems.Count; j++)
        {
            m_teamNumberItems[j].gameObject.SetActive(false);
        }

        // Restores the saved choice, defaulting to team 0; SelectTeam clamps an index saved for a
        // party that no longer exists.
        SelectTeam(DataStore.Instance.Get(DS_LAST_TEAM_CHOSEN, 0));
    }

    private void SelectTeam(int teamNum)
    {
        // Clamps to the last team, so a saved 5 with 3 parties becomes 2; with no parties this
        // gives -1 and the method returns.
        if (teamNum >= m_partyCount)
        {
            teamNum = m_partyCount - 1;
        }

        if (teamNum < 0) { return; }

        // Reselecting the current team does nothing and rebuilds no cards;
        // DoTransitionAnimationMain resets the index to force a rebuild.
        if (teamNum == m_currTeamSelected) { return; }
        Debug.Log("oldTeam de-highlight: " + m_currTeamSelected + ", new Team: " + teamNum);
        if (m_currTeamSelected >= 0 && m_currTeamSelected < m_teamNumberItems.Count)
        {
            TeamNumberButtonController oldButton = m_teamNumberItems[m_currTeamSelected];
            oldButton.Highlight = false;
        }
        m_currTeamSelected = teamNum;
        // Each change is saved and written to disk straight away.
        DataStore.Instance.Save(DS_LAST_TEAM_CHOSEN, m_currTeamSelected);
        DataStore.Instance.SynchToDisk();

        // Team numbers are shown one-based, so index 0 reads as team 1.
        m_teamNumberText.text = Localization.Instance.Get("strTeamNumber") + (m_currTeamSelected + 1);

        TeamNumberButtonController newButton = m_teamNumberItems[m_currTeamSelected];
        newButton.Highlight = true;

        // Cards for the previous team are recycled before the new team's cards are built.
        foreach (SortableUnit unitCardSu in m_teamCardItems)
        {
            UnitCardController currUnitCard = unitCardSu.VisualObject as UnitCardController;

            currUnitCard.Cleanup();
            GameMaster.Instance.PrefabFactory.RecyclePrefab(currUnitCard.gameObject);
        }
        m_teamCardItems.Clear();

        List<InventoryUnitDataDB> retval = GameMaster.Instance.LocalPlayerData.GetPartyUnits(m_currTeamSelected);

        HelperUnitDataDB helperData = TGetHelper.GetHelperDataFromPlayerId(m_teamSelectParameters.helperId);
        InventoryUnitDataDB tempHelperUnitData = new InventoryUnitDataDB(helperData.BasicUnitData);
        // Party members past the maximum party size are dropped, then the helper unit is appended
        // so that it is always the last entry.
        if (retval.Count > GameConstants.MaxPartySize)
        {
            retval.RemoveRange((int)GameConstants.MaxPartySize, (int)(retval.Count - GameConstants.MaxPartySize));
        }
        retval.Add(tempHelperUnitData);

        uint costSoFar = 0;
        uint maxCost = GameMaster.Instance.LocalPlayerData.MaxTeamCost;

        float teamMemberCardXPos = 0f;

        string cardName = "TeamSelectCard";
        int j = 0;
        
        for (int i = 0; i < retval.Count; i++)
        {
            InventoryUnitDataDB currUnit = retval[i];
            // The last entry is the helper appended above, so it gets the helper card and its own
            // panel.
            bool isHelper = (i == retval.Count - 1);

            UnitCardController currUnitCard = InventoryHelper.CreateUnitCard(isHelper ? "HelperSelectCard" : cardName, currUnit, m_teamCardItems, true);

            // Null entries still get a card but add no cost and no change-card delegate; the
            // helper's cost is never counted toward the team cost.
            if (currUnit != null)
            {
                UnitMetaData unitMeta = DataLibrary.Instance.GetUnitMeta(currUnit.UnitMetaId);
                if (currUnit != tempHelperUnitData)
                {
                    costSoFar += unitMeta.TeamCost;
                }
                currUnitCard.SetChangeCardDelegate(null, m_teamCardItems, j);
            }

            RectTransform ucRect = currUnitCard.transform as RectTransform;
            if (isHelper)
            {
                ucRect.SetParent(m_helperPanel, false);
                ucRect.anchoredPosition = Vector2.zero;
            }
            else
            {
                ucRect.SetParent(m_teamMemberPanel, false);
                ucRect.anchoredPosition = new Vector2(teamMemberCardXPos, 0);
                // Team cards are laid out left to right at the running sum of card widths: two
                // 100-wide cards go at x 0 and x 100.
                teamMemberCardXPos += ucRect.sizeDelta.x;
            }

            // Per-iteration copies, so each card's click opens the options for its own unit and
            // index.
            InventoryUnitDataDB localUnit = currUnit;
            int localIndex = j;
            currUnitCard.Button.onClick.AddListener(() =>
                {
                    // A click on the helper card opens the friend popup with a temporary friend
                    // list item set to visitor or active state; the item is cleaned up and
                    // recycled once RunState returns.
                    if (isHelper)
                    {
                        // show helper popup?
                        HelperOptionsPopupParameters hopp = new HelperOptionsPopupParameters();
                        GameObject friendListItemGo = GameMaster.Instance.PrefabFactory.GetOrCreatePrefab("FriendListItem");
                        FriendListItemController friendListItem = friendListItemGo.GetComponent<FriendListItemController>();
                        friendListItem.State = m_teamSelectParameters.helperIsVisitor ? FriendListItemController.FriendState.Visitor : FriendListItemController.FriendState.Active;
                        friendListItem.HelperData = helperData;
                        hopp.friendListItem = friendListItem;
                        hopp.removeFriendDelegate = null;
                        StateBehavior.RunState("friendActivePopup", hopp);

                        friendListItem.Cleanup();
                        GameMaster.Instance.PrefabFactory.RecyclePrefab(friendListItem.gameObject);
                    }
                    else
                    {
                        // A click on a team card opens unit options pointing at that card's place
                        // in the card list.
                        UnitOptionsPopupParameters uopp = new UnitOptionsPopupParameters();

                        uopp.unit = localUnit;
                        uopp.changeCardDelegate = null;
                        uopp.changeCardList = m_teamCardItems;
                        uopp.unitScreenIndex = localIndex;

                        StateBehavior.RunState("unitOptionsPopup", uopp);
                    }
                });

            j++;
        }

        m_costText.text = string.Format("{0}/{1}", costSoFar, maxCost);

        // A team over the maximum cost can't be sent to battle: the battle button is disabled and,
        // when present, the over-cost message is shown.
        bool overCost = costSoFar > maxCost;
        m_battleButton.interactable = !overCost;

        if (m_teamOverCostMessage != null)
        {
            m_teamOverCostMessage.SetActive(overCost);
        }
    }

    public override void ActionKey(string key)
    {
        if (key == "BattleButton")
        {
            List<InventoryUnitDataDB> tempPartyUnits = GameMaster.Instance.LocalPlayerData.GetPartyUnits(m_currTeamSelected);
            // An empty team opens the team empty popup instead of starting a battle.
            if (tempPartyUnits.Count == 0)
            {
                StateBehavior.RunState("teamEmptyConfirmPopup");
            }
            else
            {
                PlayerDataDB pd = GameMaster.Instance.LocalPlayerData;

                // Builds the party the same way SelectTeam builds its list: trimmed to the maximum
                // size with the helper appended last. Act and chapter are given as indexes within
                // the story and the act.
                BattleRootParameters brp = new BattleRootParameters();
                brp.Party = pd.GetPartyUnits(m_currTeamSelected);

                HelperUnitDataDB helperData = TGetHelper.GetHelperDataFromPlayerId(m_teamSelectParameters.helperId);

                InventoryUnitDataDB helperUnitData = new InventoryUnitDataDB(helperData.BasicUnitData);

                if (brp.Party.Count > GameConstants.MaxPartySize)
                {
                    brp.Party.RemoveRange((int)GameConstants.MaxPartySize, (int)(brp.Party.Count - GameConstants.MaxPartySize));
                }
                brp.Party.Add(helperUnitData);
                brp.DungeonStory = m_teamSelectParameters.dungeonStory;
                brp.Act = m_teamSelectParameters.dungeonStory.Acts.IndexOf(m_teamSelectParameters.dungeonAct);
                brp.Chapter = m_teamSelectParameters.dungeonAct.Chapters.IndexOf(m_teamSelectParameters.dungeonChapter);
                brp.HelperId = m_teamSelectParameters.helperId;
                brp.HelperUnitData = helperUnitData;

                // The request runs as a coroutine while a non-cancelable loading popup covers the
                // screen.
                StartCoroutine(StartBattle(brp));

                LoadingServerPopupParameters p = new LoadingServerPopupParameters();
                p.allowCancel = false;
                p.loadingBody = Localization.Instance.Get("strLoadingStartBattle");
                StateBehavior.RunState("loadingServerPopup", p);
            }
            // The battle key is handled here and not passed on to the base handler, while the edit
            // team key falls through to it after opening team unit selection.
            return;
        }
        else if (key == "ButtonEditTeam")
        {
            TeamUnitSelectParameters tusp = new TeamUnitSelectParameters();
            tusp.shouldBattleGoBack = true;
            StateBehavior.RunState("teamUnitSelect", tusp);
        }

        base.ActionKey(key);
    }

    protected override IEnumerator DoTransitionAnimationMain(string transitionName)
    {
        if (transitionName == "DoIntroRestore")
        {
            // Clears the old highlight and resets the index, so the SelectTeam call inside
            // UpdateTeams rebuilds the cards from current party data even when the same team is
            // chosen.
            if (m_currTeamSelected >= 0 && m_currTeamSelected < m_teamNumberItems.Count)
            {
                TeamNumberButtonController oldButton = m_teamNumberItems[m_currTeamSelected];
                oldButton.Highlight = false;
            }

            m_currTeamSelected = -1;
            UpdateTeams();
        }

        yield return StartCoroutine(base.DoTransitionAnimationMain(transitionName));
    }

    public override void OnTransitionInFinished()
    {
        base.OnTransitionInFinished();

        TutorialManager tutMan = GameMaster.Instance.TutorialManager;

        string tutId = "teamSelect";
        // Shows the team select tutorial only while the tutorial manager has no record of it being
        // seen.
        if (!tutMan.HasSeenTutorial(tutId))
        {
            TutorialPopupParameters p = new TutorialPopupParameters();
            p.tutorialId = tutId;
            StateBehavior.RunState("tutorialPopup", p);
        }
    }

    private IEnumerator StartBattle(BattleRootParameters brp)
    {
        HelperUnitDataDB helperData = TGetHelper.GetHelperDataFromPlayerId(m_teamSelectParameters.helperId);

        // The request carries the team index, the story id, the act and chapter indexes, the
        // helper id and the helper's inventory id.
        TStartBattle transaction = new TStartBattle(m_currTeamSelected,
            brp.DungeonStory.StoryId,
            brp.Act,
            brp.Chapter,
            m_teamSelectParameters.helperId,
            helperData.InventoryId);

        YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
        yield return networkManager.SendRequest(transaction);

        if (transaction.Success)
        {
            // hack: only client can update in helper left out/in out scenarios
            PlayerDataDB pd = GameMaster.Instance.LocalPlayerData;
            // When the response did not update player data, the client applies the helper's use
            // itself. A friend helper gets an availability time set the configured number of
            // cooldown minutes after the current UTC time, and a visitor who isn't fake is
            // removed.
            if (!transaction.UpdatedPlayerData)
            {
                if (pd.HasFriend(brp.HelperId))
                {
                    pd.Times.SetHelperAvailability(brp.HelperId, DateTime.UtcNow.AddMinutes(GameConstants.HelperCooldownMinutes));
                }
                else if (pd.HasVisitor(brp.HelperId)
                    && !helperData.IsFake)
                {
                    pd.RemoveVisitor(brp.HelperId);
                }
            }

            // The server's instance code is passed with the parameters into the loading state.
            brp.InstanceCode = transaction.InstanceCode;

            Debug.Log("startbattle success, instancecode: " + brp.InstanceCode);
            StateBehavior.RunState("gameLoading", brp);
        }
        else
        {
            // On failure, an error popup shows the transaction's error code.
            ErrorPopupParameters epp = new ErrorPopupParameters();
            epp.title = Localization.Instance.Get("strErrorStartGameTitle");
            epp.failReason = string.Format(Localization.Instance.Get("strErrorStartGameBody"), transaction.ErrorCodeString);
            StateBehavior.RunState("errorPopupNoPush", epp);
        }
    }
    #region Cleanup
    protected override void Cleanup()
    {
		// Recycles the current team's cards and then empties the button list.
		foreach (SortableUnit unitCardSu in m_teamCardItems)
		{
			UnitCardController currUnitCard = unitCardSu.VisualObject as UnitCardController;

			currUnitCard.Cleanup();
			GameMaster.Instance.PrefabFactory.RecyclePrefab(currUnitCard.gameObject);

		}
		m_teamCardItems.Clear();

        m_teamNumberItems.Clear();

        base.Cleanup();
    }
    #endregion
}
