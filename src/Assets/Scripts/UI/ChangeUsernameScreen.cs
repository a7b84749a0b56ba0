/*
 * Edits the player's display name under a 20-character limit and sends it to the server. Pressing
 * Okay with non-empty text sets the name locally, then SetDisplayName shows a loading popup and
 * waits for the request. On success it marks the user as no longer first-time and goes back; on
 * failure it shows an error and stays.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChangeUsernameScreen : BaseShellScreen
{
  #region inspector fields
  [SerializeField] private InputField m_usernameInput;
  [SerializeField] private TextMeshProUGUI m_usernameCharacterLimitText;
  #endregion

  #region member fields
  private bool m_showInput = true;
  #endregion

  #region public
  protected override void Awake() {
    base.Awake();
  }

  public override void Initialize(StateParameters parameters) {
    base.Initialize(parameters);

    var charLimit = 20;
    m_usernameInput.text = GameMaster.Instance.LocalPlayerData.DisplayName;
    m_usernameInput.characterLimit = charLimit;
    m_usernameCharacterLimitText.text = string.Format(Localization.Instance.Get("strEditNameCharacterLimit"), charLimit);
    m_showInput = true;
  }

  public override void OnTransitionInFinished() {
    base.OnTransitionInFinished();

    // m_showInput limits automatic focus to the first finished transition after each Initialize.
    if (m_showInput) {
      m_showInput = false;
      m_usernameInput.ActivateInputField();
    }
  }

  /// <summary>
  /// Flushes the data store when the screen is destroyed, whatever the request outcome.
  /// </summary>
  protected override void OnDestroy() {
    DataStore.Instance.SynchToDisk();
    base.OnDestroy();
  }

  public override void ActionKey(string key) {
    if (key == "OkayButton" && !string.IsNullOrEmpty(m_usernameInput.text)) {
      GameMaster.Instance.LocalPlayerData.DisplayName = m_usernameInput.text;
      m_shellRoot.StartCoroutine(SetDisplayName());
      return;
    }

    base.ActionKey(key);
  }

  IEnumerator SetDisplayName() {
    var lspp = new LoadingServerPopupParameters();
    lspp.loadingBody = Localization.Instance.Get("strLoadingChangeUsername");
    StateBehavior.RunState("loadingServerPopup", lspp);

    var tRequest = new TSetDisplayName(m_usernameInput.text);
    var networkManager = GameMaster.Instance.NetworkManager;
    var reqRoutine = networkManager.SendRequest(tRequest);

    // The loading popup stays up for at least half a second, even when the request returns sooner.
    yield return new WaitForSeconds(0.5f);

    yield return reqRoutine;

    // Removes the loading popup before either outcome is shown.
    StateBehavior.RemoveTopState();

    if (tRequest.Success) {
      var ds = DataStore.Instance;
      ds.Save("firstTimeUser", false);
      ds.SynchToDisk();
      ActionKey("ButtonBack");
    } else {
      var epp = new ErrorPopupParameters();
      epp.title = Localization.Instance.Get("strErrorChangeUsernameTitle");
      epp.failReason = string.Format(Localization.Instance.Get("strErrorChangeUsernameBody"),
        tRequest.ErrorCodeString);
      StateBehavior.RunState("errorPopup", epp);
      yield break;
    }

  }
  #endregion
}
