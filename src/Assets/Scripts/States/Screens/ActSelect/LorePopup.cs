using TMPro;
using UnityEngine;

/*
 * LorePopup
 *    Shows an act's name and story text over the act select screen.
 */
public class LorePopup : BaseShellScreen
{
	[SerializeField]
	private TextMeshProUGUI m_actName;
	[SerializeField]
	private TextMeshProUGUI m_actDescription;

	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);
		LorePopupParameters lpp = parameters as LorePopupParameters;
		if (lpp != null && lpp.dungeonAct != null)
		{
			m_actName.text = Localization.Instance.Get(lpp.dungeonAct.StrName);
			m_actDescription.text = Localization.Instance.Get(lpp.dungeonAct.StrDescription);
		}
	}
}
