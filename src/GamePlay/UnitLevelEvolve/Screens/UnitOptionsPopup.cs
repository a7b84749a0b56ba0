/*
 * A popup that shows the local player's name, code and level above one unit's card and name. The
 * level-up button is enabled while the unit is below its max level, and the evolve button is
 * enabled when evolutions exist. ActionKey turns button keys into state changes. ChangeCard keeps
 * the popup on the unit that the details card pages to, then forwards the change to the caller's
 * delegate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UnitOptionsPopup : BaseShellScreen
{
    [SerializeField]
    private TMPro.TextMeshProUGUI m_playerLevelText;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_playerNameText;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_playerIDText;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_unitNameText;
    [SerializeField]
    private UnitCardController m_unitCard;
    [SerializeField]
    private OkraButton m_levelUpButton;
    [SerializeField]
    private OkraButton m_evolveButton;

    private InventoryUnitDataDB m_unit;
    private UnitMetaData m_umd;
    private UnitStatsCard m_usc;
    private int m_unitScreenIndex;
    private DetailsCard.ChangeCardDelegate m_changeCardDelegate;
    private List<SortableUnit> m_changeCardList;

    /// <summary>
    /// The parameters must be UnitOptionsPopupParameters, because the result of the "as" cast is
    /// dereferenced without a check.
    /// </summary>
    public override void Initialize(StateParameters parameters)
    {
        base.Initialize(parameters);

        PlayerDataDB playerData = GameMaster.Instance.LocalPlayerData;
        m_playerNameText.text = playerData.DisplayName;
        m_playerIDText.text = string.Format(Localization.Instance.Get("strUnitOptionsPlayerId"), playerData.PlayerCode);
        uint playerLevel = GameConstants.CalculatePlayerLevelFromTotalXp(playerData.Stats.TotalXP);
        m_playerLevelText.text = string.Format(Localization.Instance.Get("strUnitOptionsPlayerLevel"), playerLevel);

        UnitOptionsPopupParameters uOptionsStateParameters = parameters as UnitOptionsPopupParameters;
        m_unit = uOptionsStateParameters.unit;
        m_changeCardDelegate = uOptionsStateParameters.changeCardDelegate;
        m_changeCardList = uOptionsStateParameters.changeCardList;
        m_unitScreenIndex = uOptionsStateParameters.unitScreenIndex;
        UpdateUnitDetails();
    }

    /// <summary>
    /// Assigning the card's InventoryUnitData refreshes the whole card. A separate stats card is
    /// built here at the stored Level for the details view.
    /// </summary>
    private void UpdateUnitDetails()
    {
        m_unitCard.InventoryUnitData = m_unit;
        m_umd = DataLibrary.Instance.GetUnitMeta(m_unit.UnitMetaId);
        m_usc = m_umd.CreateStatsCardByUnitLevel(m_unit.Level);
        m_usc.Shiny = m_unit.IsFoil;
        m_usc.Traits.AddRange(m_unit.Traits);
        m_unitNameText.text = Localization.Instance.Get(m_umd.StrDisplayName);

        // Example: level 9 with a max of 10 enables the button, and level 10 disables it.
        m_levelUpButton.interactable = m_unit.Level < m_umd.MaxLevel;

        List<EvolutionEntry> evolutions = DataLibrary.Instance.GetAllEvolutionsForUnit(m_unit.UnitMetaId);
        m_evolveButton.interactable = evolutions.Count > 0;
    }

    /// <summary>
    /// Cancel is renamed to ButtonBack before the base handles it. Evolve returns without calling
    /// the base. Details and level up start their state and still pass the key on to the base.
    /// </summary>
    public override void ActionKey(string key)
    {
        // Forcing clicked button (cancel/ gear) to just "back" - normally it goes to inactive after
        if (key == "CancelButton")
        {
            key = "ButtonBack"; // ButtonBack state (goes to inactive (monobehavior) like this state)
        }
        else if (key == "EvolveButton")
        {
            EvolveUnitScreenParameters parameters = new EvolveUnitScreenParameters();
            parameters.baseUnit = m_unit;
            StateBehavior.RunState("evolveUnit", parameters);
            return;
        }
        else if (key == "DetailsButton")
        {
            DetailsCardParameters parameters = new DetailsCardParameters();
            parameters.ignoreFirstTouch = false;
            parameters.metaData = m_umd;           
            parameters.statsCard = m_usc;
            parameters.unitScreenIndex = m_unitScreenIndex;
            // Passing the popup's own ChangeCard lets it follow the paging before it forwards to
            // the caller.
            parameters.changeCardDelegate = ChangeCard;
            parameters.changeCardList = m_changeCardList;
            StateBehavior.RunState("detailsCard", parameters);
        }
        else if (key == "LevelUpButton")
        {
            LevelUpUnitParameters parameters = new LevelUpUnitParameters();
            parameters.unitData = m_unit;
            StateBehavior.RunState("levelUpUnit", parameters);
        }
        
        base.ActionKey(key);
    }

    /// <summary>
    /// Acts only for the same list instance, compared by reference. If the entry at index has no
    /// UnitCardController, the popup keeps its unit but still forwards the change.
    /// </summary>
    private void ChangeCard(List<SortableUnit> changeCardList, int index)
    {
        if (changeCardList == m_changeCardList)
        {
            UnitCardController ucc = m_changeCardList[index].VisualObject as UnitCardController;
            if (ucc != null)
            {
                m_unit = ucc.InventoryUnitData;
                m_unitScreenIndex = index;
                UpdateUnitDetails();
            }

            if (m_changeCardDelegate != null)
            {
                m_changeCardDelegate(changeCardList, index);
            }
        }
    }

    protected override IEnumerator DoTransitionAnimationMain(string transitionName)
    {
        // On DoIntroRestore, the unit details are rebuilt from m_unit before the base transition
        // runs.
        if (transitionName == "DoIntroRestore")
        {
            UpdateUnitDetails();
        }

        yield return StartCoroutine(base.DoTransitionAnimationMain(transitionName));
    }
}
