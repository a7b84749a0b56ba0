/*
 * Shows one ability's title, details, color icon and localized cooldown through write-only
 * properties.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnitDetailItem : MonoBehaviour {
    [SerializeField]
    private Image m_abilityColorImage;

    [SerializeField]
    private string m_abilityColorPrefix = string.Empty;

    [SerializeField]
    private TextMeshProUGUI m_titleText;

    [SerializeField]
    private TextMeshProUGUI m_detailsText;

    [SerializeField]
    private TextMeshProUGUI m_cooldownText;

    /// <summary>
    /// Loads the sprite named by the serialized prefix plus the given key, and does nothing when no
    /// image is assigned.
    /// </summary>
    public string AbilityColorImage {
        set {
            if (m_abilityColorImage != null) {
                m_abilityColorImage.sprite = ResourceObjects.Load(m_abilityColorPrefix + value);
            }
        }
    }

    public string Title {
        set {
            m_titleText.text = value;
        }
    }

    public string Details {
        set {
            m_detailsText.text = value;
        }
    }

    /// <summary>
    /// The value fills the first placeholder of the localized cooldown pattern.
    /// </summary>
    public float Cooldown {
        set {
            m_cooldownText.text = string.Format(
                Localization.Instance.Get("strDetailsCardItemCooldown"),
                value
            );
        }
    }

    public void Cleanup() {
    }
}
