/*
 * Friends menu screen that marks its friendRequests entry as new, with a localized count, while
 * friend invites are pending. The count is read in Initialize and again when the screen is
 * restored, so invites that arrive while another screen is on top show on return.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class FriendsScreen : GenericMenuScreen 
{
    public FriendsScreen(){}

    protected override void Awake()
    {
        base.Awake();
    }

    public override void Initialize(StateParameters parameters)
    {
        base.Initialize(parameters);
        UpdateFriendCount();
    }

    /// <summary>
    /// Skips the badge when the entry or its controller is missing; a count of 0 clears it.
    /// </summary>
    private void UpdateFriendCount()
    {
        int friendRequests = GameMaster.Instance.LocalPlayerData.MessageCount(MessageTypes.FRIEND_INVITE, true);
        Transform friendRequestTransform = ContentTransform.FindChild("friendRequests");
        if (friendRequestTransform != null)
        {
            ShellMenuItemController smic = friendRequestTransform.GetComponent<ShellMenuItemController>();
            if (smic != null) {
                if (friendRequests > 0) {
                    smic.IsNew = true;
                    smic.NewText = String.Format(Localization.Instance.Get("strFriendRequestsNew"), friendRequests);
                } else {
                    smic.IsNew = false;
                }
            }
        }
    }

    /// <summary>
    /// Wraps the base call because base access inside an iterator body produces unverifiable code.
    /// </summary>
    private IEnumerator BaseTransitionHelper(String transitionName) 
    {
        return base.DoTransitionAnimationMain(transitionName);
    }
    
    protected override IEnumerator DoTransitionAnimationMain(String transitionName)
    {
        if (transitionName == "DoIntroRestore")
        {
            UpdateFriendCount();
        }

        yield return StartCoroutine(BaseTransitionHelper(transitionName));
    }
}
