/*
 * Social menu screen that shows "new" badges on its "messages" and "friends" items from counts in
 * the local player data. Initialize sets the badges, then starts a coroutine that sends a social
 * request and refreshes them once it returns. The badges are refreshed again when the
 * "DoIntroRestore" transition runs.
 */
using System.Collections;
using UnityEngine;

public class SocialScreen : GenericMenuScreen
{

  protected override void Awake()
  {
    base.Awake();
  }

  public override void Initialize(StateParameters parameters)
  {
    base.Initialize(parameters);

    UpdateCounts();
    // The coroutine runs on m_shellRoot, so its lifetime follows that object rather than this
    // screen.
    m_shellRoot.StartCoroutine(UpdateSocial());
  }

  private IEnumerator UpdateSocial()
  {
    TGetSocial social = new TGetSocial();
    YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
    yield return networkManager.SendRequest(social);

    // Recounted after the response, because the request may have changed the stored messages.
    UpdateCounts();
  }

  private void UpdateCounts()
  {
    int numRequests = GameMaster.Instance.LocalPlayerData.MessageCount(1, true);
    // Items are found by child name, and a missing child or controller is skipped without error.
    Transform messagesTransform = ContentTransform.FindChild("messages");
    if (messagesTransform != null)
    {
      ShellMenuItemController messagesController = messagesTransform.GetComponent<ShellMenuItemController>();
      if (messagesController != null)
      {
        // For example, three requests turn on the badge with its text formatted from the count,
        // while zero turns the badge off.
        if (numRequests > 0)
        {
          messagesController.IsNew = true;
          messagesController.NewText = string.Format(Localization.Instance.Get("strFriendRequestsNew"), numRequests);
        }
        else
        {
          messagesController.IsNew = false;
        }
      }
    }

    int numFriends = GameMaster.Instance.LocalPlayerData.MessageCount(2, true);
    Transform friendsTransform = ContentTransform.FindChild("friends");
    if (friendsTransform != null)
    {
      ShellMenuItemController friendsController = friendsTransform.GetComponent<ShellMenuItemController>();
      if (friendsController != null)
      {
        if (numFriends > 0)
        {
          friendsController.IsNew = true;
          friendsController.NewText = string.Format(Localization.Instance.Get("strFriendRequestsNew"), numFriends);
        }
        else
        {
          friendsController.IsNew = false;
        }
      }
    }
  }

  // Coroutine for DoIntroTransition so that it can be overridden by derived classes easily
  private IEnumerator BaseTransitionHelper(string transitionName)
  {
    // This method is not an iterator and simply returns the base enumerator, so the base call
    // stays outside the override's iterator body.
    return base.DoTransitionAnimationMain(transitionName);
  }

  override protected IEnumerator DoTransitionAnimationMain(string transitionName)
  {
    if (transitionName == "DoIntroRestore")
    {
      // Counts are updated before the restore animation starts, so the badges are current when the
      // screen reappears.
      UpdateCounts();
    }

    yield return StartCoroutine(BaseTransitionHelper(transitionName));
  }
}
