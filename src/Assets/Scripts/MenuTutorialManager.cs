/*
 * Runs a sequence of tutorial dialogs over the menu screens, using tutorial data from the game's
 * tutorial manager and a shared dialog index. StartMenuTutorial loads a tutorial and either shows
 * its first dialog or waits for a named state to close or a message to arrive. ShowNextDialog
 * shows the dialog at the current index, highlights any control the player must press, and moves
 * the index forward. Dismissal events, button clicks, StateClosed, TransitionInFinished,
 * TransactionFinished and SendTutorialMessage each resume the sequence by calling ShowNextDialog
 * once their wait has been met. When the dialogs run out, it sends a finish transaction, chains to
 * the next tutorial, or restores back navigation.
 */
using System.Collections;
using UnityEngine;

public class MenuTutorialManager : MonoBehaviour
{
    /// <summary>
    /// Overlay that shows the dialogs; Awake subscribes to its dismissal event.
    /// </summary>
    [SerializeField] private TutorialDialogMenus m_tutorialDialogMenus;

    private ShellRoot m_shellRoot;

    private string m_tutorialId;
    private TutorialManager.TutorialMenu m_tutorial;
    private OkraButton m_tutorialButton;
    /// <summary>
    /// State id the sequence is waiting on. Null or empty means it is not waiting; StateClosed
    /// compares closing states against it.
    /// </summary>
    private string m_waitForStateClose;
    /// <summary>
    /// Set when a dialog must wait for a screen transition. The index is not advanced on that path,
    /// so the same dialog is fetched again when TransitionInFinished calls back.
    /// </summary>
    private bool m_waitForTransitionIn;
    private bool m_tutorialActive;

    /// <summary>
    /// Transaction name of the dialog on screen. While it is non-empty, ButtonClicked does not
    /// advance, and TransactionFinished drives the next step.
    /// </summary>
    private string m_transaction;

    /// <summary>
    /// Copied from the tutorial whenever a dialog is shown. When the dialogs run out and it is
    /// true, the finish transaction is sent before chaining or cleanup.
    /// </summary>
    private bool m_finishTutorial;

    private string m_waitForMessage;

    /// <summary>
    /// Index of the next dialog to fetch. It is incremented after each shown dialog and stepped
    /// back after a failed transaction so that dialog is replayed.
    /// </summary>
    private int m_dialogIndex = -1;
    /// <summary>
    /// Instance number that ShowText returned for the current dialog. It is -1 after a button
    /// click, so a later dismissal of that message does not advance a second time.
    /// </summary>
    private int m_dialogInstance = -1;

    /// <summary>
    /// Only the first StartMenuTutorial call on this component ignores the wait conditions. After
    /// that, chained tutorials honour WaitForStateClose and WaitForMessage.
    /// </summary>
    private bool m_firstTutorial = true;

    private void Awake() {
      m_tutorialDialogMenus.OnDialogDismissed += DialogDelegate;
    }

    public void StartMenuTutorial(string tutorialId, ShellRoot shellRoot) {
      m_shellRoot = shellRoot;
      m_waitForStateClose = null;
      m_tutorialId = tutorialId;
      m_tutorialDialogMenus.gameObject.SetActive(true);

      TutorialManager tutorialManager = GameMaster.Instance.TutorialManager;
      m_tutorial = tutorialManager.GetMenuTutorial(tutorialId);

      m_tutorialActive = true;

      // The tutorial's state is run before the wait checks below, so it runs even when those
      // branches return early.
      if(!string.IsNullOrEmpty(m_tutorial.State))
      {
        StateBehavior.RunState(m_tutorial.State);
      }

      m_dialogIndex = 0;
      
      // The first tutorial is shown right away; later ones may wait for a state or message.
      if(!m_firstTutorial && !string.IsNullOrEmpty(m_tutorial.WaitForStateClose))
      {
        m_tutorialDialogMenus.gameObject.SetActive(false);
        m_waitForStateClose = m_tutorial.WaitForStateClose;
        return;
      } else if (!m_firstTutorial && !string.IsNullOrEmpty(m_tutorial.WaitForMessage))
      {
        m_tutorialDialogMenus.gameObject.SetActive(false);
        m_waitForMessage = m_tutorial.WaitForMessage;
        return;
      } else {
        m_firstTutorial = false;
        ShowNextDialog();
      }
    }

    public void ShowNextDialog()
    {
      // A null dialog means the index has passed the last dialog.
      TutorialManager.TMDialog dialog = m_tutorial.GetDialog(m_dialogIndex);

      if(dialog == null)
      {
        // The coroutine clears the flag and calls back here with the index unchanged. The dialog
        // is still null, so the call then falls through to chaining or cleanup.
        if (m_finishTutorial)
        {
          StartCoroutine(SendFinishTutorialTransaction());
          return;
        }

        if(!string.IsNullOrEmpty(m_tutorial.NextTutorial))
        {
          StartMenuTutorial(m_tutorial.NextTutorial, m_shellRoot);
        } else
        {
          var screens = m_shellRoot.ScreenStack;
          for(int i = 1; i < screens.Count; i++)
          {
            var screen = screens[i];
            screen.SetNoBack(false);
          }

          m_tutorialActive = false;
          m_tutorialDialogMenus.gameObject.SetActive(false);
        }
        
      }
      else
      {
        // On the first call the overlay is hidden and the flag is set without moving the index.
        // When TransitionInFinished calls again the flag is true, so the else branch shows this
        // same dialog and clears the flag.
        if(dialog.WaitForTransitionIn && !m_waitForTransitionIn)
        {
          m_tutorialDialogMenus.gameObject.SetActive(false);
          m_waitForTransitionIn = true;
        }
        else
        {
          if (m_shellRoot.TopScreen != null)
          {
            m_shellRoot.TopScreen.SetNoBack(true);
          }

          m_waitForTransitionIn = false;
          m_transaction = dialog.Transaction;

          m_finishTutorial = m_tutorial.FinishTutorial;
          // If the overlay is still visible, ShowText first reports the previous message as
          // dismissed, then returns a new instance number.
          m_dialogInstance = m_tutorialDialogMenus.ShowText(Localization.Instance.Get(dialog.StrText), dialog.Zone, m_tutorial.Portrait);

          MonoBehaviour parent = null;
          var isParentShellRoot = dialog.IsShellAction;

          // Button and inventoryUnit dialogs turn off the default button and the modal, so only
          // the highlighted control can advance. Unknown and none dialogs restore normal dismissal
          // and hide the blocker and pointer.
          switch (dialog.Type)
          {
            case TutorialManager.TMDialog.ActionType.button:
                m_tutorialDialogMenus.DefaultButtonEnabled = false;
                m_tutorialDialogMenus.ModalEnabled = false;

                string buttonKey = dialog.ActionName;
                parent = m_shellRoot;

                if(!isParentShellRoot)
                {
                  parent = m_shellRoot.TopScreen;
                }

                OkraButton[] buttons = parent.GetComponentsInChildren<OkraButton>();
                foreach(OkraButton button in buttons)
                {
                  // The path is checked by suffix, so the key only has to match the tail of the
                  // hierarchy path. The first match in GetComponentsInChildren order wins; if
                  // nothing matches, no button is highlighted.
                  string buttonPath =  GameUtil.GetPath(button.transform);

                  // Remove "(Clone)" keyword.
                  if(buttonPath.EndsWith("(Clone)"))
                  {
                    // Remove last index of "(Clone)" keyword.
                    int lastKeywordIndex = buttonPath.LastIndexOf("(Clone)");
                    // Remove(index) cuts everything from that index onward, which drops the
                    // trailing "(Clone)" from instantiated objects.
                    buttonPath = buttonPath.Remove(lastKeywordIndex);
                  }

                  Debug.Log("buttonPath: " + buttonPath);

                  if(buttonPath.EndsWith(buttonKey))
                  {
                    SetTutorialButton(button);
                    break;
                  }
                }
              break;
            case TutorialManager.TMDialog.ActionType.inventoryUnit:
                m_tutorialDialogMenus.DefaultButtonEnabled = false;
                m_tutorialDialogMenus.ModalEnabled = false;

                int invIndex = dialog.Index;
                string key = dialog.Parent;
                parent = m_shellRoot;

                // The target unit id is the first starter unit code plus the dialog's Index. For
                // example, StarterUnits[0] = 1000 and Index = 2 looks for InventoryUnitId 1002.
                uint starterCode = GameMaster.Instance.LocalPlayerData.TutorialData.StarterUnits[0];

                if(!isParentShellRoot)
                {
                  parent = m_shellRoot.TopScreen;
                }

                // Key is a path under the parent. Its first child is treated as the unit list, and
                // each child of that list is a slot that carries the OkraButton, while the card
                // may sit deeper in the slot.
                RectTransform firstObj = parent.transform.Find(key) as RectTransform;
                if(firstObj != null)
                {
                  RectTransform unitList = firstObj.GetChild(0) as RectTransform;
                  if(unitList != null)
                  {
                    int childCount = unitList.childCount;
                    for(int i = 0; i < childCount; i++)
                    {
                      RectTransform unitObj = unitList.GetChild(i) as RectTransform;
                      var unitCard = unitObj.GetComponentInChildren<UnitCardController>();

                      if(unitCard != null)
                      {
                        var sortableUnit = unitCard.SortableUnit;
                        if(sortableUnit != null && (uint)sortableUnit.InventoryUnitData.InventoryUnitId == (starterCode + invIndex))
                        {
                          OkraButton button = unitObj.GetComponent<OkraButton>();
                          if(button != null)
                          {
                            SetTutorialButton(button);
                          }
                        
                          // The search stops at the first matching unit, even if that unit has no
                          // button.
                          break;
                        }
                      }
                    }
                  }
                }
              break;
            case TutorialManager.TMDialog.ActionType.unknown:
                m_tutorialDialogMenus.DefaultButtonEnabled = true;
                m_tutorialDialogMenus.ModalEnabled = true;
                m_tutorialDialogMenus.HideInputBlocker();
                m_tutorialDialogMenus.HidePointer();
                Debug.Log("unknown action type in dialog");
              break;
            case TutorialManager.TMDialog.ActionType.none:
                m_tutorialDialogMenus.DefaultButtonEnabled = true;
                m_tutorialDialogMenus.ModalEnabled = true;
                m_tutorialDialogMenus.HideInputBlocker();
                m_tutorialDialogMenus.HidePointer();
              break;
          }

          // The index only advances when a dialog is actually shown, never on the transition-wait
          // path.
          m_dialogIndex ++;
        }
      }
    }

    /// <summary>
    /// Listens for the button's click, maps its rect into canvas units, cuts an input hole there
    /// and points at it.
    /// </summary>
    private void SetTutorialButton(OkraButton button)
    {
      m_tutorialButton = button;
      m_tutorialButton.onClick.AddListener(ButtonClicked);

      RectTransform t = button.transform as RectTransform;

      Matrix4x4 m = t.localToWorldMatrix;
      // The rect's min and max corners, bottom-left and top-right in local space, are moved into
      // world space.
      Vector2 p0 = (Vector2)m.MultiplyPoint(t.rect.min);
      Vector2 p1 = (Vector2)m.MultiplyPoint(t.rect.max);

      // World points go through the canvas camera into viewport space (0 to 1), then get scaled by
      // the canvas size. For example, viewport x 0.25 on a canvas 1920 wide gives x0 = 480. This
      // needs Canvas.worldCamera to be set.
      Vector2 sxy0 = (Vector2)m_shellRoot.Canvas.worldCamera.WorldToViewportPoint(p0);
      Vector2 sxy1 = (Vector2)m_shellRoot.Canvas.worldCamera.WorldToViewportPoint(p1);

      Vector2 cs = (m_shellRoot.Canvas.transform as RectTransform).sizeDelta;

      float x0 = sxy0.x * cs.x;
      float y0 = sxy0.y * cs.y;

      float width = (sxy1.x - sxy0.x) * cs.x;
      float height = (sxy1.y - sxy0.y) * cs.y;

      Rect screenRect = new Rect(x0, y0, width, height);

      m_tutorialDialogMenus.SetInputBlockerHole(screenRect);

      // The pointer aims at the centre of the top edge. For example, x0 480, width 200, y0 100 and
      // height 80 give (580, 180).
      Vector2 pointerPos = new Vector2(x0 + width * 0.5f, y0 + height);

      m_tutorialDialogMenus.PointAt(pointerPos, 2, 0.0f);
    }

    public bool IsActive()
    {
      // True only while a sequence is running.
      return m_tutorialDialogMenus != null && m_tutorialActive;
    }

    public void ButtonClicked()
    {
      // The listener is removed so that later clicks on the same button do not advance again.
      if (m_tutorialButton != null)
      {
        m_tutorialButton.onClick.RemoveListener(ButtonClicked);
        m_tutorialButton = null;
      }

      // Resetting the instance stops a later dismissal of this message from also calling
      // ShowNextDialog.
      m_dialogInstance = -1;

      // With a pending transaction, the next dialog waits for TransactionFinished.
      if (string.IsNullOrEmpty(m_transaction))
      {
        ShowNextDialog();
      }
    }

    public void DialogDelegate(int messageInstance)
    {
      // Dismissals of older or unrelated message instances are ignored.
      if (messageInstance == m_dialogInstance)
      {
        ShowNextDialog();
      }
    }

    public void StateClosed(string stateId)
    {
      if (stateId == m_waitForStateClose)
      {
        m_waitForStateClose = null;
        m_tutorialDialogMenus.gameObject.SetActive(true);
        ShowNextDialog();
      }
    }

    public void TransitionInFinished()
    {
      // Nothing resumes while a state close is still pending. After a failed transaction,
      // "errorPopup" must close first.
      if (m_waitForTransitionIn && string.IsNullOrEmpty(m_waitForStateClose))
      {
        m_tutorialDialogMenus.gameObject.SetActive(true);
        ShowNextDialog();
      }
    }

    public void TransactionFinished(bool success)
    {
      // Results are ignored when the current dialog has no transaction.
      if (string.IsNullOrEmpty(m_transaction))
      {
        return;
      }

      if (success)
      {
        ShowNextDialog();
      }
      else
      {
        m_tutorialDialogMenus.gameObject.SetActive(false);
        // After a failure the index is stepped back so the dialog with the transaction is shown
        // again once "errorPopup" closes. Because m_waitForTransitionIn is already true,
        // StateClosed shows that dialog at once instead of waiting for a transition again.
        m_dialogIndex--;
        m_waitForStateClose = "errorPopup";
        m_waitForTransitionIn = true;
      }
    }

    public string NextTutorial()
    {
      // Returns null before any tutorial has been loaded.
      if (m_tutorial == null)
      {
        return null;
      }

      return m_tutorial.NextTutorial;
    }

    /// <summary>
    /// Hides the overlay and retries until the finish request succeeds; success is the only way out
    /// of the loop. Each attempt shows a loading popup that cannot be cancelled, sends the request
    /// and then removes the popup. A failure shows an OK popup with the error code before trying
    /// again.
    /// </summary>
    private IEnumerator SendFinishTutorialTransaction()
    {
      m_tutorialDialogMenus.gameObject.SetActive(false);

      YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;

      while (true)
      {
        LoadingServerPopupParameters lspp = new LoadingServerPopupParameters();
        lspp.allowCancel = false;
        lspp.loadingBody = Localization.Instance.Get("strLoadingFinishTutorial");
        StateBehavior.RunState("loadingServerPopup", lspp);

        TFinishTutorial transaction = new TFinishTutorial(m_tutorialId, "menus");
        Coroutine netRequest = networkManager.SendRequest(transaction);

        // The request is already running, so the popup stays up for at least 0.5 s, or longer if
        // the request is still pending.
        yield return new WaitForSeconds(0.5f);
        yield return netRequest;

        // Removes the loading popup pushed at the top of this loop pass.
        StateBehavior.RemoveTopState();

        if (transaction.Success)
        {
          break;
        }

        SimplePopupOutput popupResult = new SimplePopupOutput();
        string body = string.Format(Localization.Instance.Get("strErrorFinishTutorialBody"), transaction.ErrorCodeString);
        yield return StartCoroutine(SimplePopup.CreateAndShowOkPopup(Localization.Instance.Get("strErrorFinishTutorialTitle"), body, popupResult));
      }

      // The flag is cleared before ShowNextDialog, so the null-dialog branch goes on to chaining
      // or cleanup instead of sending again.
      m_finishTutorial = false;
      m_tutorialDialogMenus.gameObject.SetActive(true);
      ShowNextDialog();
    }

    public void SendTutorialMessage(string message)
    {
      // Only an exact match with the awaited message resumes the sequence.
      if (m_tutorial != null && m_waitForMessage == message)
      {
        m_waitForMessage = null;
        m_tutorialDialogMenus.gameObject.SetActive(true);
        ShowNextDialog();
      }
    }
}
