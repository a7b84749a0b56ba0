/*
 * Shows tutorial text in a movable panel with a portrait, revealing it a character at a time, and
 * reports each dismissed message by its instance number through OnDialogDismissed. It can be
 * driven directly through ShowText, as MenuTutorialManager does, or opened as a shell state with
 * TutorialDialogMenusParameters. In the state case it steps through the JIT tutorial's texts
 * itself on each dismiss press and closes the state after the last one. It also offers an input
 * blocker with a hole and a pointer for highlighting a control.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TutorialDialogMenus : BaseShellScreen
{
    [Serializable]
    public class PortraitEntry
    {
        public string PortraitName = string.Empty;
        public Sprite PortraitSprite;
    }
    [Serializable]
    public class ZonePosition
    {
        public Vector2 AnchorMin = Vector2.zero;
        public Vector2 AnchorMax = Vector2.zero;
        public Vector2 Pivot = Vector2.zero;
    }

    public delegate void DialogDelegate(int messageInstance);

    /// <summary>
    /// Characters revealed per second. At 60, a 120-character text takes 2 s.
    /// </summary>
    [SerializeField] private float m_charTypingSpeed = 60.0f;
    [SerializeField] private RectTransform m_movablePanel;
    [SerializeField] private Toggle m_dontShowToggle;
    [SerializeField] private Image m_portrait;
    [SerializeField] private PortraitEntry[] m_portraitEntries = new PortraitEntry[0];
    [SerializeField] private TextMeshProUGUI m_textfield;
    [SerializeField] private ZonePosition[] m_zones = new ZonePosition[0];
    [SerializeField] private Button m_defaultButton;
    [SerializeField] private GameObject m_modal;
    [SerializeField] private UIInputBlocker m_inputBlocker;
    [SerializeField] private TutorialPointer m_tutorialPointer0;

    /// <summary>
    /// A dismiss press within 0.2 s of the press that finished the typing is ignored.
    /// </summary>
    private const float SpamDelayTime = 0.2f;

    public event DialogDelegate OnDialogDismissed;

    /// <summary>
    /// Incremented by every ShowText and every Dismiss, so an instance number stays valid only
    /// until the next of these.
    /// </summary>
    private int m_messageInstance = 0;
    private bool m_typing = false;

    private int m_currentCharCount;
    private int m_maxCharCount;
    private float m_charProgress;

    private float m_nextPressableTime = 0.0f;
    /// <summary>
    /// Index of the next text of m_tutorial to show.
    /// </summary>
    private int m_currText = 0;

    /// <summary>
    /// Set only in Initialize. When it is null, as with direct ShowText use, a dismiss press
    /// dismisses at once and the don't-show toggle stays hidden.
    /// </summary>
    private TutorialManager.TutorialJITMenu m_tutorial;

    public int CurrentMessageInstance
    {
      get { return m_messageInstance; }
    }

    protected override void Awake()
    {
      base.Awake();

      m_messageInstance = 0;
      m_nextPressableTime = 0.0f;
      m_currText = 0;
      m_dontShowToggle.gameObject.SetActive(false);
    }

    public override void Initialize(StateParameters parameters)
    {
      base.Initialize(parameters);

      TutorialDialogMenusParameters tutorialParameters = parameters as TutorialDialogMenusParameters;
      if (tutorialParameters != null)
      {
        m_tutorial = tutorialParameters.tutorial;

        // The first text is shown right away, and m_currText moves to 1.
        string strText = Localization.Instance.Get(tutorialParameters.tutorial.GetText(m_currText));
        m_currText ++;

        ShowText(strText, tutorialParameters.tutorial.Zone, tutorialParameters.tutorial.Portrait);
      }
    }

    public int ShowText(string text, int zone, string portrait)
    {
      // While the panel is visible, replacing its text counts as dismissing the current message,
      // so listeners get the old number before it changes.
      if (OnDialogDismissed != null && gameObject.activeSelf == true) { OnDialogDismissed(m_messageInstance); }

      m_messageInstance++;

      // The toggle appears on the last text. For example, with 3 texts, m_currText is 3 after the
      // third one is shown, and 3 >= 3.
      if(m_tutorial != null && (m_currText >= m_tutorial.StrTexts.Count))
      {
        m_dontShowToggle.gameObject.SetActive(true);
      }
      else
      {
        m_dontShowToggle.gameObject.SetActive(false);
      }

      m_typing = true;
      m_maxCharCount = text.Length;
      m_currentCharCount = 0;
      m_charProgress = 0.0f;
      m_textfield.text = text;
      m_textfield.maxVisibleCharacters = m_currentCharCount;

      Sprite portraitSprite = null;

      for(int i = 0; i < m_portraitEntries.Length; i++)
      {
        // If no portrait name matches, the sprite stays null.
        if(m_portraitEntries[i].PortraitName == portrait)
        {
          portraitSprite = m_portraitEntries[i].PortraitSprite;
          break;
        }
      }

      m_portrait.sprite = portraitSprite;

      // A zone outside the array keeps the panel's previous placement.
      if(zone >= 0 && zone < m_zones.Length)
      {
        m_movablePanel.anchorMin = m_zones[zone].AnchorMin;
        m_movablePanel.anchorMax = m_zones[zone].AnchorMax;
        m_movablePanel.pivot = m_zones[zone].Pivot;
      }

      gameObject.SetActive(true);

      return m_messageInstance;
    }

    protected override void Update()
    {
      base.Update();

      if (m_typing)
      {
        m_charProgress += Time.deltaTime * m_charTypingSpeed;

        // Progress is fractional and truncated to a whole count. With empty text, typing ends at
        // the first whole step, because 1 >= 0.
        int charCount = (int)m_charProgress;
        if (charCount != m_currentCharCount)
        {
          m_currentCharCount = charCount;
          m_textfield.maxVisibleCharacters = charCount;

          if (m_currentCharCount >= m_maxCharCount)
          {
            m_typing = false;
          }
        }
      }
    }

    public bool DefaultButtonEnabled
    {
      get { return m_defaultButton.gameObject.activeSelf; }
      set { m_defaultButton.gameObject.SetActive(value); }
    }

    public bool ModalEnabled
    {
      get { return m_modal.activeSelf; }
      set { m_modal.SetActive(value); }
    }
    
    public void OnButtonDismiss()
    {
      // The first press while typing reveals the whole text. A later press, after the delay, shows
      // the next JIT text or dismisses.
      if (m_typing)
      {
        m_typing = false;
        m_currentCharCount = m_maxCharCount;
        m_charProgress = (float)m_maxCharCount;
        m_textfield.maxVisibleCharacters = m_currentCharCount;
        m_nextPressableTime = Time.realtimeSinceStartup + SpamDelayTime;
      }
      else if (Time.realtimeSinceStartup > m_nextPressableTime)
      {
        if(m_tutorial != null && (m_currText < m_tutorial.StrTexts.Count))
        {
          string strText = Localization.Instance.Get(m_tutorial.GetText(m_currText));
          m_currText ++;

          ShowText(strText, m_tutorial.Zone, m_tutorial.Portrait);
        }
        else
        {
          Dismiss(m_messageInstance);
        }
      }
    }

    public override void ActionKey(string key)
    {
      // The back key acts as a dismiss press instead of leaving the screen.
      if (key == "ButtonBack")
      {
        OnButtonDismiss();
        return;
      }

      base.ActionKey(key);
    }

    public void Dismiss(int messageInstance)
    {
      // Stale instance numbers are ignored. Incrementing below means a second Dismiss with the
      // same number also does nothing.
      if (messageInstance == m_messageInstance)
      {
        // Marking as seen uses m_tutorial, so a checked toggle assumes the screen was set up by
        // Initialize.
        if (m_dontShowToggle.isOn)
        {
          TutorialManager tutorialManager = GameMaster.Instance.TutorialManager;
          tutorialManager.SetTutorialSeen(m_tutorial.JITId);
        }

        m_messageInstance++;

        if (OnDialogDismissed != null)
        {
          OnDialogDismissed(messageInstance);
        }

        // The state is only closed when the screen was opened as a shell state.
        if (!string.IsNullOrEmpty(m_stateId))
        {
          base.ActionKey("ButtonBack");
        }
      }
    }

    public void OnButtonGenerousToggle()
    {
      m_dontShowToggle.isOn = !m_dontShowToggle.isOn;
    }

    public void SetInputBlockerHole(Rect holeRect)
    {
      m_inputBlocker.gameObject.SetActive(true);
      // The hole is given in canvas units, as SetTutorialButton computes them.
      m_inputBlocker.SetHole(holeRect);
    }

    public void HideInputBlocker()
    {
      m_inputBlocker.gameObject.SetActive(false);
    }

    public void PointAt(Vector2 point, int dir, float distance)
    {
      m_tutorialPointer0.gameObject.SetActive(true);
      m_tutorialPointer0.PointAtPosition(point, dir, distance);
    }

    public void HidePointer()
    {
      m_tutorialPointer0.gameObject.SetActive(false);
    }
}
