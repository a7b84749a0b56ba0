/*
 * Menu entry widget whose properties write into its labels and images, and most setters skip an
 * unassigned reference. Setting the status text marks the item dirty, and the next LateUpdate
 * resizes the status background to fit the label. OnMenuItemSelected passes this item to
 * OnMenuClicked subscribers, and Cleanup drops them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShellMenuItemController : MonoBehaviour
{
  // Inspector variables
  [SerializeField] private Sprite m_menuSprite;
  [SerializeField] private TextMeshProUGUI m_titleLabel;
  [SerializeField] private TextMeshProUGUI m_eventInfoLabel;
  [SerializeField] private TextMeshProUGUI m_eventStatusLabel;
  [SerializeField] private GameObject m_eventStatusBg;
  [SerializeField] private Image m_eventStatusNew;
  [SerializeField] private TextMeshProUGUI m_newText;
  [SerializeField] private Image m_menuIconBg;
  [SerializeField] private Image m_menuIcon;
  [SerializeField] private Image m_menuItemBase;

  // Member variables
  bool m_dirty = false;

  public delegate void MenuEvent(ShellMenuItemController smi);
  /// <summary>
  /// Subscribers receive the clicked item itself, so one handler can serve several items.
  /// </summary>
  public event MenuEvent OnMenuClicked;

  public string TitleText
  {
    get { return m_titleLabel.text; }
    set { m_titleLabel.text = value; }
  }

  public string TitleColor
  {
    set { m_titleLabel.color = GameUtil.HexToColor(value); }
  }
  
  public string EventInfoText
  {
    get { return m_eventInfoLabel.text; }
    set {

      if (m_eventInfoLabel != null)
      {
        m_eventInfoLabel.text = value;
      }
    }
  }

  public string EventStatusText
  {
    get { return m_eventStatusLabel.text; }
    set
    {
      if (m_eventStatusLabel != null)
      {
        m_eventStatusLabel.text = value;
        // The dirty flag is set only when the label exists, and the resize waits for LateUpdate.
        m_dirty = true;
      }
    }
  }

  public Sprite MenuIconBg
  {
    get { return m_menuIconBg.sprite; }
    set 
    {
      // A null sprite is ignored here and the current background is kept, unlike MenuIcon, which
      // accepts null.
      if (m_menuIconBg != null && value != null) 
      { 
        m_menuIconBg.sprite = value; 
      }
    }
  }

  public Sprite MenuIcon 
  {
    get { return m_menuIcon.sprite; }
    set 
    {
      if (m_menuIcon != null)
      {
        m_menuIcon.sprite = value;
        // Assigning a null sprite hides the icon object, and any other sprite shows it.
        m_menuIcon.gameObject.SetActive(m_menuIcon.sprite != null);
      }
    }
  }

  public Sprite MenuItemBase
  {
    get { return m_menuItemBase.sprite; }
    set { m_menuItemBase.sprite = value; }
  }

  public bool IsNew
  { 
    get { return m_eventStatusNew.gameObject.activeSelf; }
    set 
    {
      if (m_eventStatusNew != null)
      {
        m_eventStatusNew.gameObject.SetActive(value);
      }
    }
  }

  public string NewText
  {
    get { return m_newText.text; }
    set { m_newText.text = value; }
  }

  private void Awake()
  {
    MenuIcon = m_menuSprite; // do this after inspector variables have been finalized so that custom icons are not reset
  }

  public void OnMenuItemSelected()
  {
    // The null check avoids raising an event that has no subscribers.
    if (this.OnMenuClicked != null)
    {
      this.OnMenuClicked(this);
    }
  }
  
  private void LateUpdate()
  {
    if (m_dirty)
    {
      m_dirty = false;
      ResizeStatusBg();
    }
  }

  private void ResizeStatusBg()
  {
    if (m_eventStatusBg != null)
    {
      // The background is hidden when the status text is null or empty.
      m_eventStatusBg.SetActive(!string.IsNullOrEmpty(m_eventStatusLabel.text));
      RectTransform statusBgTransform = m_eventStatusBg.transform as RectTransform;
      RectTransform statusLabelTransform = m_eventStatusLabel.transform as RectTransform;
      // For example, with the background at x 10 and the label at x 30 the offset is 20, so a
      // label 100 wide gives a background 140 wide with its height unchanged.
      float anchorOffset = Mathf.Abs(statusBgTransform.anchoredPosition.x - statusLabelTransform.anchoredPosition.x);
      statusBgTransform.sizeDelta = new Vector2(statusLabelTransform.rect.width + (2.0f * anchorOffset), statusBgTransform.sizeDelta.y);
    }
  }

  public void Cleanup()
  {
    // Clearing the event stops handlers from being called after cleanup.
    this.OnMenuClicked = null;
  }
}
