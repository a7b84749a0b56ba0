/*
 * Shows the unit count against inventory capacity and offers sell, fuse or expand routes out of
 * it. Each route closes this popup before running the next state. Only the expand route passes on
 * the callback received in the parameters, so only expanding can lead back to the caller's retry.
 */
using UnityEngine;
using TMPro;
using System;

public class CapacityReachedPopup : BaseShellScreen {
    #region inspector fields
    [SerializeField] private TextMeshProUGUI m_unitCountText;
    [SerializeField] private TextMeshProUGUI m_capacityText;
    #endregion

    #region member fields
    private Action<bool> m_expandFinishCallback;
    #endregion

    #region public
    public override void Initialize(StateParameters parameters) {
        base.Initialize(parameters);

        var data = GameMaster.Instance.LocalPlayerData;
        m_unitCountText.text = string.Format("{0:n0}", data.UnitInventoryMap.Count);
        m_capacityText.text = string.Format("{0:n0}", data.MaxInventorySpace);

        // Reset first so that a reused popup opened without CapacityReachedPopupParameters holds
        // no callback from an earlier opening.
        m_expandFinishCallback = null;
        var correctedParams = parameters as CapacityReachedPopupParameters;
        if (correctedParams != null) {
            m_expandFinishCallback = correctedParams.expandFinishCallback;
        }
    }

    public override void ActionKey(string key) {
        if (key == "SellButton") {
            StateBehavior.RemoveTopState();
            StateBehavior.RunState("sellUnitInventory");
        } else if (key == "FuseButton") {
            StateBehavior.RemoveTopState();
            StateBehavior.RunState("levelUpUnitInventory");
        } else if (key == "ExpandButton") {
            StateBehavior.RemoveTopState();
            var expandParameters = new ExpandInventoryPopupParameters();
            expandParameters.finishCallback = m_expandFinishCallback;
            StateBehavior.RunState("expandInventoryPopup", expandParameters);
        }

        base.ActionKey(key);
  }
    #endregion
}
