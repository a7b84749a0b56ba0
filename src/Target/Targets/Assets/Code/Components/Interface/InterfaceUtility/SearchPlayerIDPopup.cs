/*
 * Shows the local player's code and lets the user search for another player by code. Initialize
 * fills the code label, disables the search button, clears the input and sets a flag so the next
 * LateUpdate focuses the input field. TextInputChanged keeps the button enabled only for usable
 * input, and the "SearchButton" key starts the DoSearch coroutine. DoSearch first checks cached
 * helper data for an existing friend. Otherwise it shows a loading popup, sends the request,
 * removes the popup and runs one of the "searchPlayerSuccess", "searchPlayerSuccessPlayerFull" or
 * "searchPlayerFail" states.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SearchPlayerIDPopup : BaseShellScreen
{

  // Inspector variables
  [SerializeField] private TextMeshProUGUI m_playerIdText;
  [SerializeField] private InputField m_searchIdInput;
  [SerializeField] private OkraButton m_searchButton;

  // Member variables
  private bool m_showInput = true;

  // Use this for initialization
  public override void Initialize(StateParameters parameters)
  {
    base.Initialize(parameters);

    m_playerIdText.text = GameMaster.Instance.LocalPlayerData.PlayerCode;

    m_searchButton.interactable = false;

    m_searchIdInput.text = string.Empty;
    // Focusing is deferred to LateUpdate through this flag rather than done here.
    m_showInput = true;
  }

  private void LateUpdate()
  {
    if (this.m_showInput)
    {
      // The flag is cleared before activating, so the field is focused once per Initialize and not
      // every frame.
      this.m_showInput = false;
      this.m_searchIdInput.ActivateInputField();
    }
  }

  public void TextInputChanged(string input)
  {
    // For example, an input equal to the player's own code leaves the button disabled, as does an
    // empty string.
    m_searchButton.interactable = input.Length > 0 && input != GameMaster.Instance.LocalPlayerData.PlayerCode;
  }
  
  public override void ActionKey(string key)
  {
    if (key == "SearchButton")
    {
      // Only empty text is rejected here; the own-code check lives solely in TextInputChanged.
      if (this.m_searchIdInput.text.Length == 0)
      {
        return;
      }
      StartCoroutine(DoSearch(this.m_searchIdInput.text));
    }
    else
    {
      base.ActionKey(key);
    }
  }

  private IEnumerator DoSearch(string playerCode)
  {
    // check if player is already a friend
    HelperUnitDataDB helperData = TGetHelper.GetHelperDataFromPlayerCode(playerCode);
    // A null result means the code is not cached locally, so the search falls through to the
    // network request.
    if (helperData != null && GameMaster.Instance.LocalPlayerData.HasFriend(helperData.PlayerId))
    {
      ErrorPopupParameters spp = new ErrorPopupParameters();
      spp.searchId = playerCode;
      spp.failReason = Localization.Instance.Get("strSearchFailedAlreadyFriendsDetails");

      StateBehavior.RunState("searchPlayerFail", spp);
    }
    else
    {
      LoadingServerPopupParameters lspp = new LoadingServerPopupParameters();
      lspp.allowCancel = false;
      lspp.loadingBody = Localization.Instance.Get("strLoadingPlayerSearch");
      StateBehavior.RunState("loadingServerPopup", lspp);

      TGetHelper getHelper = new TGetHelper(null, null, playerCode);
      YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
      Coroutine netRequest = networkManager.SendRequest(getHelper);
      // The request coroutine is already running, so the loading popup stays up for at least half
      // a second, or for the whole request if it takes longer.
      yield return new WaitForSeconds(0.5f); //wait even if no network activity happens 
      yield return netRequest;
      // The loading popup is removed before any result state runs, on success and on failure
      // alike.
      StateBehavior.RemoveTopState();
      if (getHelper.Success)
      {
        // The cache is read again because a successful request may have added this player code.
        helperData = TGetHelper.GetHelperDataFromPlayerCode(playerCode);
        if (helperData != null)
        {
          PlayerFoundPopupParameters pfpp = new PlayerFoundPopupParameters();
          pfpp.helperData = helperData;
          pfpp.helperId = helperData.PlayerId;
          pfpp.searchId = playerCode;

          PlayerDataDB pd = GameMaster.Instance.LocalPlayerData;
          // For example, 50 friends with a maximum of 50 selects the "full" variant of the success
          // state.
          if (pd.FriendCount() >= pd.MaxFriendSpace)
          {
            StateBehavior.RunState("searchPlayerSuccessPlayerFull", pfpp);
          }
          else
          {
            StateBehavior.RunState("searchPlayerSuccess", pfpp);
          }
          // Returning here skips the fallback block below.
          yield break;
        }
      }
      else
      {
        ErrorPopupParameters spp = new ErrorPopupParameters();
        spp.searchId = playerCode;
        spp.failReason = string.Format(Localization.Instance.Get("strSearchFailedRequestDetails"), getHelper.ErrorCodeString);

        StateBehavior.RunState("searchPlayerFail", spp);
        // Returning here also skips the fallback block, so it runs only when the request succeeded
        // but no helper data was found.
        yield break;
      }
      {
        // Reached when the request succeeded yet the player code still maps to no cached helper
        // data.
        ErrorPopupParameters spp = new ErrorPopupParameters();
        spp.searchId = playerCode;
        spp.failReason = string.Format(Localization.Instance.Get("strSearchFailedDetails"), getHelper.ErrorCodeString);
        StateBehavior.RunState("searchPlayerFail", spp);
      }
    }
  }
}

/// <summary>
/// Parameter type that carries a searched player code as searchId.
/// </summary>
public class SearchPlayerParameters : StateParameters
{
  public string searchId;
}
