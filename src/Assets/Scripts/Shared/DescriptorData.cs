/*
 * Plain holder for a descriptor's id, display name, long and short flavor texts, icon name and
 * ability color, with no logic of its own. The constructor starts every string empty rather than
 * null, and the color at Red.
 */
using UnityEngine;

public class DescriptorData
{
    public DescriptorData()
    {
        m_descriptorId = string.Empty;
        m_strDisplayName = string.Empty;
        m_strFlavorText = string.Empty;
        m_strShortFlavorText = string.Empty;
        m_icon = string.Empty;
        m_abilityColor = AbilityColor.Red;
    }

	public string DescriptorId { get { return m_descriptorId; } set { m_descriptorId = value; } }
	public string StrDisplayName { get { return m_strDisplayName; } set { m_strDisplayName = value; } }
	public string StrFlavorText { get { return m_strFlavorText; } set { m_strFlavorText = value; } }
	public string StrShortFlavorText { get { return m_strShortFlavorText; } set { m_strShortFlavorText = value; } }
    public string Icon { get { return m_icon; } set { m_icon = value; } }
    public AbilityColor AbilityColor { get { return m_abilityColor; } set { m_abilityColor = value; } }

    private string m_descriptorId;
    private string m_strDisplayName;
    private string m_strFlavorText;
    private string m_strShortFlavorText;
    private string m_icon;
    private AbilityColor m_abilityColor;
}
