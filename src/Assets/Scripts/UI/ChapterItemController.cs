/*
 * Drives one chapter entry in a list, which can show a normal or an epic layout. Mode switches the
 * visible panel, retargets the button's graphic and resizes the button. Completed toggles the
 * completion icon against the new indicator of whichever layout is current. The text setters write
 * to both layouts, so switching mode keeps the labels; show and hide animations are triggered
 * through DisplayUpdate, and clicks reach subscribers through OnClick.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChapterItemController : MonoBehaviour
{
  public delegate void EventDelegate(ChapterItemController item);
  public event EventDelegate OnClick;

  #region inspector fields
  [SerializeField] private Animator m_animator;
  [SerializeField] private RectTransform m_buttonTransform;

  [SerializeField] private Image m_previewImage;
  [SerializeField] private Image m_elementBanner;

  [Header("Normal Mode UI")]
  [SerializeField] private RectTransform m_normalPanel;
  [SerializeField] private TextMeshProUGUI m_normalEnergyCostLabel;
  [SerializeField] private TextMeshProUGUI m_normalBattlesLabel;

  [Header("Epic Mode UI")]
  [SerializeField] private RawImage m_epicPreviewImage;
  [SerializeField] private Image m_epicElementBanner;
  [SerializeField] private RectTransform m_epicPanel;
  [SerializeField] private TextMeshProUGUI m_epicEnergyCostLabel;
  [SerializeField] private TextMeshProUGUI m_epicBattlesLabel;
  [SerializeField] private GameObject m_epicCompletionIcon;
  [SerializeField] private GameObject m_epicNewIndicatorPanel;

  [Header("Normal & Epic")]
  [SerializeField] private RectTransform m_newIndicatorPanel;
  [SerializeField] private Image m_completionIcon;
  #endregion

  public enum DisplayMode
  {
    Normal,
    Epic
  }

  #region properties
  public Sprite PreviewSprite {
    get { return m_previewImage.sprite; }
    set { m_previewImage.sprite = value; }
  }

  public Sprite ElementBanner {
    get { return m_elementBanner.sprite; }
    set { m_elementBanner.sprite = value; }
  }

  public Texture2D EpicPreviewSprite {
    set { m_epicPreviewImage.texture = value; }
  }

  public Sprite EpicElementBanner {
    set { m_epicElementBanner.sprite = value; }
  }

  /// <summary>
  /// Only the current layout's icons change; Mode reapplies m_completed to the other layout when it
  /// is switched.
  /// </summary>
  public bool Completed {
    get {
      return m_completed;
    }
    set {
      m_completed = value;
      if (m_displayMode == DisplayMode.Normal) {
        m_completionIcon.gameObject.SetActive(value);
        m_newIndicatorPanel.gameObject.SetActive(!value);
      } else if (m_displayMode == DisplayMode.Epic) {
        m_epicCompletionIcon.SetActive(value);
        m_epicNewIndicatorPanel.SetActive(!value);
      }
    }
  }

  public DisplayMode Mode {
    get {
      return m_displayMode;
    }
    set {
      m_displayMode = value;
      m_normalPanel.gameObject.SetActive(m_displayMode == DisplayMode.Normal);
      m_epicPanel.gameObject.SetActive(m_displayMode == DisplayMode.Epic);

      // Adjust target graphic
      var button = m_buttonTransform.GetComponent<OkraButton>();

      if (value == DisplayMode.Epic) {
        button.targetGraphic = m_epicPreviewImage;
        // The button's width delta becomes the epic panel's width less the button's own width, and
        // the button is shifted right by half of that. A panel of 600 and a button of 400 give a
        // size delta of 200 at x 100.
        m_buttonTransform.sizeDelta = new Vector2(m_epicPanel.rect.width - m_buttonTransform.rect.width, m_buttonTransform.sizeDelta.y);
        m_buttonTransform.anchoredPosition = new Vector2(m_buttonTransform.sizeDelta.x * 0.5f, 0);

        m_epicCompletionIcon.SetActive(m_completed);
        m_epicNewIndicatorPanel.SetActive(!m_completed);
      } else {
        button.targetGraphic = m_previewImage;
        // Normal mode restores a zero width delta and a zero position.
        m_buttonTransform.sizeDelta = new Vector2(0, m_buttonTransform.sizeDelta.y);
        m_buttonTransform.anchoredPosition = Vector2.zero;

        m_completionIcon.gameObject.SetActive(m_completed);
        m_newIndicatorPanel.gameObject.SetActive(!m_completed);
      }
    }
  }

  public string EnergyCostText {
    get {
      return m_energyCostText;
    }
    set {
      m_energyCostText = value;
      m_normalEnergyCostLabel.text = value;
      m_epicEnergyCostLabel.text = value;
    }
  }

  public string BattlesText {
    get {
      return m_battlesText;
    }
    set {
      m_battlesText = value;
      m_normalBattlesLabel.text = value;
      m_epicBattlesLabel.text = value;
    }
  }
  #endregion

  #region member fields
  private DisplayMode m_displayMode;
  private string m_energyCostText = string.Empty;
  private string m_battlesText = string.Empty;
  private bool m_completed;
  #endregion

  #region public
  /// <summary>
  /// Completed runs its setter while m_displayMode still holds its default of Normal, so the normal
  /// icons are set; the epic panel starts hidden.
  /// </summary>
  void Awake() {
    Completed = false;
    m_displayMode = DisplayMode.Normal;
    m_epicPanel.gameObject.SetActive(false);
  }

  void OnEnable() {
    // Disable all raycast blockers upon enable, to prevent blocking in scroll rect
    // else it wont be scrollable if user starts drag on one of these objects
    var graphics = GetComponentsInChildren<CanvasGroup>();
    foreach (var graphic in graphics) {
      graphic.blocksRaycasts = false;
    }
  }

  public void OnClicked() {
    Debug.Log("OnClicked");
    if (OnClick != null) {
      OnClick(this);
    }
  }

  /// <summary>
  /// Waits the delay at least once, and again for as long as the object is inactive. It then sets
  /// "Shown"/"Hidden" for an immediate change or "Show"/"Hide" for an animated one.
  /// </summary>
  public IEnumerator DisplayUpdate(bool show, bool immediate, float delay) {
    do {
      yield return new WaitForSeconds(delay);
    } while (!gameObject.activeInHierarchy);

    if (immediate) {
      m_animator.SetTrigger(show ? "Shown" : "Hidden");
    } else {
      m_animator.SetTrigger(show ? "Show" : "Hide");
    }
  }

  public void SetHidden() {
    m_animator.SetTrigger("Hidden");
  }

  /// <summary>
  /// Drops every OnClick subscriber and shows the current layout's new indicator again.
  /// </summary>
  public void Cleanup() {
    OnClick = null;
    Completed = false;
  }
  #endregion
}
