/*
 * Shows an ability's name on a label and sets the animator's "Up" bool. The Animator must sit on
 * the same GameObject.
 */
using UnityEngine;
using TMPro;


public class AbilityUsedEffect : SpecialEffectBase
{
	[SerializeField]
	private TextMeshPro m_abilityNameLabel;

	private Animator m_animator;

	protected override void Awake()
	{
		base.Awake();

		this.m_animator = GetComponent<Animator>();
	}

	public void SetDisplayName(string displayName)
	{
		this.m_abilityNameLabel.text = displayName;
	}

	public void SetUp(bool up)
	{
		this.m_animator.SetBool("Up", up);
	}
}
