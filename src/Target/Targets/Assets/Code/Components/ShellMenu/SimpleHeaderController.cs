/*
 * Header bar that exposes its back button, title, cloth sprite, content panel and filter totals
 * label as properties. FilterListTotalsText works without an assigned label, reading an empty
 * string and ignoring writes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SimpleHeaderController : MonoBehaviour
{

  // Inspectory variables
  [SerializeField] private OkraButton m_backButton;
  [SerializeField] private TextMeshProUGUI m_titleLabel;
  [SerializeField] private Image m_headerCloth;
  [SerializeField] private RectTransform m_contentPanel;

  // Member variables
  [SerializeField] private TextMeshProUGUI m_filterListTotalsText;

  public delegate void HeaderEvent();

  public bool BackEnabled
  {
    get { return m_backButton.enabled; }
    // This toggles the button component's enabled flag, not the game object's active state.
    set { m_backButton.enabled = value; }
  }

  public string TitleText
  {
    get { return m_titleLabel.text; }
    set { m_titleLabel.text = value; }
  }

  public Sprite HeaderCloth
  {
    get { return m_headerCloth.sprite; }
    set { m_headerCloth.sprite = value; }
  }

  public RectTransform ContentPanel
  {
    get { return m_contentPanel; }
  }

  public Color TitleTextColor
  {
    get { return m_titleLabel.color; }
    set { m_titleLabel.color = value; }
  }

  public string FilterListTotalsText
  {
    get { return m_filterListTotalsText != null ? m_filterListTotalsText.text : string.Empty; }
    set { if(m_filterListTotalsText != null) m_filterListTotalsText.text = value; }
  }
}
