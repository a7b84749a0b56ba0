/*
 * A pop-up panel filled through write-only properties: a title plus either a description with an
 * optional extra-data section, or damage, speed and hit-count figures. DetailsCard.SetTooltip
 * decides which set to write.
 */
using TMPro;
using UnityEngine;

public class DetailsTooltip : MonoBehaviour {
    [SerializeField]
    private TextMeshProUGUI m_titleText;

    [SerializeField]
    private TextMeshProUGUI m_descriptionText;

    [SerializeField]
    private GameObject m_extraDataParent;

    [SerializeField]
    private TextMeshProUGUI m_extraDataText;

    [SerializeField]
    private TextMeshProUGUI m_damageText;

    [SerializeField]
    private TextMeshProUGUI m_speedText;

    [SerializeField]
    private TextMeshProUGUI m_hitCountText;

    public string Title {
        set {
            m_titleText.text = value;
        }
    }

    /// <summary>
    /// Skipped when no description text is assigned.
    /// </summary>
    public string Description {
        set {
            if (m_descriptionText != null) {
                m_descriptionText.text = value;
            }
        }
    }

    /// <summary>
    /// Null hides the extra section and shrinks the panel by that section's height; text shows it
    /// and grows the panel. Resizing happens only when visibility changes, so a height of 200 with
    /// a 50-tall section becomes 250 when shown and returns to 200 when hidden, and repeated sets
    /// don't stack.
    /// </summary>
    public string ExtraData {
        set {
            if (value == null) {
                if (m_extraDataParent.activeSelf) {
                    m_extraDataParent.SetActive(false);

                    RectTransform rt = this.transform as RectTransform;
                    RectTransform rtData = m_extraDataParent.transform as RectTransform;

                    rt.sizeDelta = new Vector2(rt.sizeDelta.x, rt.sizeDelta.y - rtData.rect.height);
                }
            } else {
                if (m_extraDataParent.activeSelf == false) {
                    m_extraDataParent.SetActive(true);

                    RectTransform rt = this.transform as RectTransform;
                    RectTransform rtData = m_extraDataParent.transform as RectTransform;

                    rt.sizeDelta = new Vector2(rt.sizeDelta.x, rt.sizeDelta.y + rtData.rect.height);
                }

                m_extraDataText.text = value;
            }
        }
    }

    /// <summary>
    /// "N0" gives a whole number with group separators, so 1234.7 becomes "1,235" under an English
    /// culture; Speed's "N1" keeps one decimal, so 2.46 becomes "2.5".
    /// </summary>
    public float Damage {
        set {
            m_damageText.text = string.Format("{0:N0}", value);
        }
    }

    public float Speed {
        set {
            m_speedText.text = string.Format("{0:N1}", value);
        }
    }

    public uint HitCount {
        set {
            m_hitCountText.text = string.Format("{0}", value);
        }
    }

    public void Cleanup() {
    }
}
