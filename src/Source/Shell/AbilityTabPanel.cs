using UnityEngine;

/*
 * AbilityTabPanel
 *      This class will handle setting up the tab panel on the ultra tab of
 *      the DetailsCard.
 */
public class AbilityTabPanel : MonoBehaviour
{
    [SerializeField]
    private DetailsButton m_otherTabButton = null;

    [SerializeField]
    private UnityEngine.UI.Image m_primaryAbilityIcon = null;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_primaryAbilityNameLabel = null;

    [SerializeField]
    private UnityEngine.UI.Image m_secondaryAbilityIcon = null;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_secondaryAbilityNameLabel = null;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_descriptionLabel = null;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_costLabel = null;

    [SerializeField]
    private UnityEngine.UI.Image m_costIconRenderer = null;

    [SerializeField]
    private Sprite[] m_costSprites = null;

    public AbilityTabPanel()
    {
    }

    public DetailsButton OtherTabButton
    {
        get { return m_otherTabButton; }
    }

    #region Setup
    /*
     * SETUP TEXT
     *      Sets the text of the info you are trying to find.
     */
    public void SetupText(string primaryTitle, string secondaryTitle, string description, string cost, int costValue)
    {
        m_primaryAbilityNameLabel.text = primaryTitle;
        m_secondaryAbilityNameLabel.text = secondaryTitle;
        m_descriptionLabel.text = description;
        m_costLabel.text = cost;
        // The cost icon and sprite array are optional; if either is unassigned, the icon is left
        // untouched.
        if (m_costIconRenderer != null && m_costSprites != null)
        {
            // Index 0 is never shown, so costValue must be 1 to Length-1. With 4 sprites, costs 1
            // to 3 show an icon; 0, negatives and 4 or more hide it.
            if (costValue > 0 && costValue < m_costSprites.Length)
            {
                m_costIconRenderer.sprite = m_costSprites[costValue];
                m_costIconRenderer.gameObject.SetActive(true);
            }
            else
            {
                m_costIconRenderer.gameObject.SetActive(false);
            }
        }
    }
   
    /*
     * HIGHTLIGHT BUTTON
     *      Highlights the button given by setting the text color and changing the sprite state used by the button component
     */
    public void SetupButtonsAndColoring(DetailsCard.ElementalSet es, bool hasPrimary, bool hasSecondary, bool isPrimary)
	{
        // The two labels always get opposite colors, so exactly one tab reads as active.
        m_primaryAbilityNameLabel.color = isPrimary ? es.ActiveTextColor : es.InactiveTextColor;
        m_secondaryAbilityNameLabel.color = isPrimary ? es.InactiveTextColor : es.ActiveTextColor;

        m_primaryAbilityIcon.sprite = isPrimary ? es.ActivePrimaryIcon : es.InactivePrimaryIcon;
        m_secondaryAbilityIcon.sprite = isPrimary ? es.InactiveSecondaryIcon : es.ActiveSecondaryIcon;

        // Based on the existence of the primary and secondary, we want to setup the control button so that it's enabled 
        // and can actually be used or not
        bool controlButtonIsUsable = ((isPrimary && hasSecondary) || (!isPrimary && hasPrimary));
        // The switch button only appears when the other tab has content. For example, on the
        // primary tab with no secondary ability, it is hidden.
        m_otherTabButton.gameObject.SetActive(controlButtonIsUsable);
        m_primaryAbilityNameLabel.gameObject.SetActive(hasPrimary);
        m_primaryAbilityIcon.gameObject.SetActive(hasPrimary);
        m_secondaryAbilityNameLabel.gameObject.SetActive(hasSecondary);
        m_secondaryAbilityIcon.gameObject.SetActive(hasSecondary);
    }
    #endregion

}
