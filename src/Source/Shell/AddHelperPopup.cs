/*
 * Shows a popup that sends a friend invite to a helper player. Initialize looks up the helper from
 * the id in AddHelperPopupParameters, keeps its player code and hands the helper data to the list
 * item. ActionKey sends the send button either to a full-friend-list popup or to the SendInvite
 * coroutine. SendInvite shows a loading popup, sends the invite, removes the loading popup and
 * then shows a success or failure popup. If the parameters are of another type, the helper code
 * stays null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AddHelperPopup : BaseShellScreen
{
    #region Common

    [SerializeField]
    private FriendRequestListItem m_friendItem = null;

    private string m_helperCode;

    public AddHelperPopup()
    {
    }

    public override void Initialize(StateParameters parameters)
    {
        base.Initialize(parameters);

        AddHelperPopupParameters ahpp = parameters as AddHelperPopupParameters;

        if (ahpp != null)
        {
            HelperUnitDataDB helper = TGetHelper.GetHelperDataFromPlayerId(ahpp.helperId);
            m_helperCode = helper.PlayerCode;
            m_friendItem.HelperData = helper;
        }
    }

    public override void ActionKey(string key)
    {
        if (key == "SendButton")
        {
            PlayerDataDB player = GameMaster.Instance.LocalPlayerData;
            // The check uses >=, so a list that is exactly at capacity counts as full: 50 friends
            // with a maximum of 50 opens the full popup and sends nothing.
            if (player.FriendCount() >= player.MaxFriendSpace)
            {
                StateBehavior.RunState("friendListFullPopup");
            }
            else
            {
                StartCoroutine(SendInvite());
            }
        }
        else if (key == "CancelButton")
        {
            m_shellRoot.GoToNextState();
        }

        // The base handler runs for every key, including the two handled above.
        base.ActionKey(key);
    }

    private IEnumerator SendInvite()
    {
        // start loading modal
        LoadingServerPopupParameters lspp = new LoadingServerPopupParameters();
        lspp.allowCancel = false;
        lspp.loadingBody = Localization.Instance.Get("strLoadingSendInvite");
        StateBehavior.RunState("loadingServerPopup", lspp);

        TSendInvite sendInvite = new TSendInvite(null, m_helperCode);
        YahooNetworkManager network = GameMaster.Instance.NetworkManager;
        // The request starts before the half-second wait, so the wait and the network call
        // overlap. Yielding netRequest afterwards waits only for the time that remains.
        Coroutine netRequest = network.SendRequest(sendInvite);

        // always delay so there's not a "flicker" effect
        yield return new WaitForSeconds(0.5f);
        yield return netRequest;

        // loading screen removed
        StateBehavior.RemoveTopState();

        // Both flags must be true. A request that succeeds but reports the invite as not sent
        // takes the failure branch.
        if (sendInvite.Success && sendInvite.Sent)
        {
            // go back to FriendInviteSuccessful
            yield return StartCoroutine(SimplePopup.CreateAndShowOkPopup(Localization.Instance.Get("strAddHelperPopupSentTitle"),
                String.Format(Localization.Instance.Get("strAddHelperPopupSentBody"), m_helperCode), null));
            StateBehavior.RemoveTopState();
            m_shellRoot.GoToNextState();
        }
        else
        {
            // go back to AddFriendThem
            Debug.Log("player invite not sent: " + sendInvite.ErrorCodeString);

            // popup error
            ErrorPopupParameters spp = new ErrorPopupParameters();
            // The error popup gets the helper code as its search id and the server error string
            // formatted into its body.
            spp.searchId = m_helperCode;
            spp.failReason = String.Format(Localization.Instance.Get("strAddHelperPopupFailedBody"),
                sendInvite.ErrorCodeString);
            StateBehavior.RunState("addHelperFail", spp);
        }
    }

    #endregion
}

public class AddHelperPopupParameters : StateParameters
{
    public string helperId;

    public AddHelperPopupParameters()
    {
    }
}
