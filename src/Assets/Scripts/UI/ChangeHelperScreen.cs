/*
 * Shows the local player's details and the current helper unit, and lets the player pick a new
 * helper through the "chooseHelper" state. The choice comes back through UpdateSelectedHelper,
 * which stores and saves it, refreshes the card, and notifies either the delegate from the
 * parameters or the shell root. When no helper is set, the chooser opens on its own once the
 * screen finishes transitioning in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ChangeHelperScreen : BaseShellScreen
{
  #region inspector fields
  [SerializeField] private TextMeshProUGUI m_playerLevelText;
  [SerializeField] private TextMeshProUGUI m_playerNameText;
  [SerializeField] private TextMeshProUGUI m_playerIDText;
  [SerializeField] private TextMeshProUGUI m_unitNameText;
  [SerializeField] private UnitCardController m_unitCard;
  [SerializeField] private OkraButton m_detailsButton;
  #endregion

  #region member fields
  private InventoryUnitDataDB m_unit;
  private UnitMetaData m_umd;
  private UnitStatsCard m_usc;
  private bool m_autoChoose;

  private InventoryScreen.UnitsSelectedDelegate m_helperUpdatedDelegate;
  #endregion

  #region public
  public override void Initialize(StateParameters parameters) {
    base.Initialize(parameters);

    var correctedParam = parameters as ChangeHelperScreenParameters;
    if (correctedParam != null) {
      m_helperUpdatedDelegate = correctedParam.helperUpdatedDelegate;
    }

    var data = GameMaster.Instance.LocalPlayerData;
    Debug.Log("playerData: " + data);
    m_playerNameText.text = data.DisplayName;
    m_playerIDText.text = string.Format(Localization.Instance.Get("strUnitOptionsPlayerId"), data.PlayerCode);
    m_playerLevelText.text = string.Format(Localization.Instance.Get("strUnitOptionsPlayerLevel"),
      GameConstants.CalculatePlayerLevelFromTotalXp(data.Stats.TotalXP));
    var id = data.HelperInventoryUnitId;
    var unit = data.GetUnit(id);
    m_unit = unit;
    if (m_unit == null) {
      m_autoChoose = true;
    }
    m_unitCard.InventoryUnitData = unit;
    UpdateUnitDetails();
  }

  /// <summary>
  /// Builds the stats card that the details popup shows: the level comes from the unit's total XP
  /// along its meta XP curve, and the card carries the foil flag and traits. With no unit the
  /// details button is disabled, since m_umd and m_usc are set only here, for a unit.
  /// </summary>
  void UpdateUnitDetails() {
    m_unitCard.InventoryUnitData = m_unit;

    if (m_unit == null) {
      m_unitNameText.text = Localization.Instance.Get("strChangeHelperEmptyHelperName");
      m_detailsButton.enabled = false;
    } else {
      m_umd = DataLibrary.Instance.GetUnitMeta(m_unit.UnitMetaId);
      var level = GameConstants.CalculateUnitLevelFromTotalXp(m_unit.TotalXP, m_umd.LevelCurveXp);
      m_usc = m_umd.CreateStatsCardByUnitLevel(level);
      m_usc.Shiny = m_unit.IsFoil;
      m_usc.Traits.AddRange(m_unit.Traits);
      m_unitNameText.text = Localization.Instance.Get(m_umd.StrDisplayName);
      m_detailsButton.enabled = true;
    }
  }

  public override void OnTransitionInFinished() {
    if (m_autoChoose) {
      m_autoChoose = false;
      StartCoroutine(AutoChooseHelper());
    }
  }

  /// <summary>
  /// Waits one frame after OnTransitionInFinished before opening the chooser.
  /// </summary>
  IEnumerator AutoChooseHelper() {
    yield return null;
    ActionKey("ChangeButton");
  }

  /// <summary>
  /// Only the first selected unit becomes the helper; the whole list is passed on to the listener.
  /// </summary>
  void UpdateSelectedHelper(List<InventoryUnitDataDB> unitsData) {
    var data = GameMaster.Instance.LocalPlayerData;
    
    m_unit = unitsData[0];
    data.HelperInventoryUnitId = m_unit.InventoryUnitId;
    GameMaster.Instance.SavePlayerData();

    UpdateUnitDetails();
    if (m_helperUpdatedDelegate != null) {
      m_helperUpdatedDelegate(unitsData);
    } else {
      m_shellRoot.HelperUpdated(unitsData);
    }
  }

  /// <summary>
  /// CancelButton is renamed to ButtonBack and handled by the base class; ChangeButton and
  /// DetailsButton return without reaching it.
  /// </summary>
  public override void ActionKey(string key) {
    if (key == "CancelButton") {
      key = "ButtonBack";
    } else if (key == "ChangeButton") {
      var parameters = new InventoryScreenParameters();
      parameters.unitsSelectedDelegate = UpdateSelectedHelper;
      StateBehavior.RunState("chooseHelper", parameters);
      return;
    } else if (key == "DetailsButton") {
      var parameters = new DetailsCardParameters();
      parameters.metaData = m_umd;
      parameters.statsCard = m_usc;
      parameters.ignoreFirstTouch = false;
      StateBehavior.RunState("detailsCard", parameters);
      return;
    }

    base.ActionKey(key);
  }
  #endregion
}
