/*
 * Shows a localized ability title and description through two child TextLabels and an animator
 * "Show" trigger, and raises OnAbilityAnnoucementFinished from popupDismissAnimDone.
 */
using UnityEngine;

public class AbilityInfoPopup : MonoBehaviour
{
	Animator            m_animator      = null;
	TextLabel           m_titleLabel    = null;
	TextLabel           m_descriptionLabel = null;

	// Events
	public delegate void AbilityInfoDelegate();
	public event AbilityInfoDelegate OnAbilityAnnoucementFinished;

	void Awake()
	{
		m_animator = GetComponent<Animator>();
		// Child paths are fixed; Awake must run before ShowInfo, which uses the cached labels and
		// animator.
		m_titleLabel = transform.FindChild("DummyRoot/AbilityTitle").GetComponent<TextLabel>();
		m_descriptionLabel = transform.FindChild("DummyRoot/AbilityDescription").GetComponent<TextLabel>();
	}

	void Update () 
	{
	}

	void popupDismissAnimDone()
	{
		if(OnAbilityAnnoucementFinished != null) OnAbilityAnnoucementFinished();
	}

	public void ShowInfo(AbilityBase ability, UnitInstance unit, UnitCard unitCard)
	{
		m_titleLabel.Text = Localization.Instance.Get(ability.StrDisplayName); 
		m_descriptionLabel.Text = Localization.Instance.Get(ability.StrInBattleDescription); 
		m_animator.SetTrigger("Show");
	}
}
