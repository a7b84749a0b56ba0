/*
 * Radial menu whose visuals are driven entirely by an Animator on the same object. Show and hide
 * triggers, per-option enabled and ability-ready flags, and the hovered option index are all
 * written as animator parameters. The component itself keeps only each option's action and enabled
 * flag, plus the current selection. MoveTouchRay projects a touch ray onto the menu's plane and
 * picks a sector, with the top wedge narrowed by m_topOptionAngle. It reports the result to the
 * animator, and callers read CurrentSelectedOptionAction.
 */
using System;
using UnityEngine;

/// <summary>
/// Animated radial menu with details, ability and buffs options, selected by where a touch ray hits the menu plane.
/// </summary>
public class RadialContextMenu2 : MonoBehaviour
{
	public enum RadialOptionAction
	{
		None,
		UnitDetails,
		ActiveAbility,
		Buffs
	}

	#region Subclasses
	[Serializable]
	class RadialOption
	{
		[SerializeField] RadialOptionAction m_action;
		/// <summary>
		/// Not serialized, so every option starts disabled until one of the Set*Enabled calls.
		/// </summary>
		bool m_enabled;

		public RadialOption()
		{
			m_action = RadialOptionAction.None;
			m_enabled = false;
		}

		public RadialOptionAction Action
		{
			get { return m_action; }
		}

		public bool Enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}
	}
	#endregion // Subclasses

	[SerializeField] RadialOption[] m_options;
	[SerializeField] float m_centerZoneRadius = 0.4f;
	[SerializeField] float m_outerZoneRadius = 1.2f;
	[SerializeField] float m_topOptionAngle = 60f;

	/// <summary>
	/// These fields map roles to slots and must be valid indexes into m_options. MoveTouchRay's
	/// sector numbers are fixed (0 left, 1 top, 2 right, 3 bottom). With the default values,
	/// details is left, ability is top and buffs is right.
	/// </summary>
	[SerializeField] int m_abilityOptionIndex = 1;
	[SerializeField] int m_buffsOptionIndex = 2;
	[SerializeField] int m_detailsOptionIndex = 0;

	[SerializeField] TMPro.TextMeshPro m_abilityAPCostReady;
	[SerializeField] TMPro.TextMeshPro m_abilityAPCostNotReady;
	[SerializeField] TMPro.TextMeshPro m_remainingUsesLabelReady;
	[SerializeField] TMPro.TextMeshPro m_remainingUsesLabelNotReady;

	int m_currentSelectedOption;
	Animator m_animator;
	[SerializeField] SegmentedMeter m_abilityCDMeter;

	public float CenterZoneRadius
	{
		get { return m_centerZoneRadius; }
		set { m_centerZoneRadius = value; }
	}

	public float OuterZoneRadius
	{
		get { return m_outerZoneRadius; }
		set { m_outerZoneRadius = value; }
	}

	public int CurrentSelectedOptionIndex { get { return m_currentSelectedOption; } }
	public RadialOptionAction CurrentSelectedOptionAction { get { return (m_currentSelectedOption >= 0 && m_currentSelectedOption < m_options.Length) ? m_options[m_currentSelectedOption].Action : RadialOptionAction.None; } }

	private void Awake()
	{
		m_currentSelectedOption = -1;
		m_animator = this.GetComponent<Animator>();
	}

	void Start()
	{
		
	}

	public void Show()
	{
		m_currentSelectedOption = -1;
		m_animator.SetInteger("HoveredOption", m_currentSelectedOption);
		// Triggers stay set until consumed. Clearing Hide here stops a Hide requested just before
		// from firing after this Show.
		m_animator.ResetTrigger("Hide");
		m_animator.SetTrigger("Show");
	}

	public void Hide()
	{
		m_animator.ResetTrigger("Show");
		m_animator.SetTrigger("Hide");
	}

	void OnEnable()
	{
		
	}

	void OnDisable()
	{
	}

	public void ResetOptions()
	{
		m_currentSelectedOption = -1;
		for (int i = 0; i < m_options.Length; i++)
		{
			m_options[i].Enabled = false;
		}
	}

	public void SetDetailsEnabled(bool detailsEnabled)
	{
		m_options[m_detailsOptionIndex].Enabled = detailsEnabled;
		m_animator.SetBool("DetailsEnabled", detailsEnabled);
	}

	public void SetAbilityEnabled(bool abilityEnabled)
	{
		m_options[m_abilityOptionIndex].Enabled = abilityEnabled;
		m_animator.SetBool("AbilityEnabled", abilityEnabled);
	}

	public void SetBuffsEnabled(bool buffsEnabled)
	{
		m_options[m_buffsOptionIndex].Enabled = buffsEnabled;
		m_animator.SetBool("BuffsEnabled", buffsEnabled);
	}

	public void SetAbilityReady(bool abilityReady, bool cooldownReady, bool apReady)
	{
		m_animator.SetBool("AbilityReady", abilityReady);
		m_animator.SetBool("AbilityCDReady", cooldownReady);
		m_animator.SetBool("AbilityAPReady", apReady);
	}

	public void SetAbilityProgress(float progress, int cost, int uses)
	{
		// The ready and not-ready labels get the same text, so whichever one the animator shows is
		// current.
		m_abilityAPCostReady.text = "" + cost;
		m_abilityAPCostNotReady.text = "" + cost;
		m_remainingUsesLabelReady.text = "" + uses;
		m_remainingUsesLabelNotReady.text = "" + uses;
	}

	public void MoveTouchRay(Ray touchRay)
	{
		float depthPlane = this.transform.position.z;
		float distToDepthPlane = (depthPlane - touchRay.origin.z) / touchRay.direction.z;
		Vector3 touchPosWorldSpace = touchRay.origin + (touchRay.direction * distToDepthPlane);

		Vector3 touchPosLocalSpace = this.transform.worldToLocalMatrix.MultiplyPoint3x4(touchPosWorldSpace);
		touchPosLocalSpace.z = 0f;

		int selectedOption = -1;
		// Tangent of half the top wedge angle. The default of 60 gives tan 30° ≈ 0.577, so the top
		// sector holds points within 30° of straight up, while the bottom sector keeps a full 90°
		// wedge.
		float oppX = Mathf.Tan(m_topOptionAngle * Mathf.Deg2Rad * 0.5f);
		if(touchPosLocalSpace.sqrMagnitude > (m_centerZoneRadius * m_centerZoneRadius))
		{
			// Example: local (0.5, 1.0) gives 1.0 * 0.577 > 0.5, so top (1). Local (0.7, 1.0)
			// fails both vertical tests and has x > 0, so right (2).
			if(touchPosLocalSpace.y * oppX > Mathf.Abs(touchPosLocalSpace.x))
			{
				selectedOption = 1;
			}
			else if(touchPosLocalSpace.y < -Mathf.Abs(touchPosLocalSpace.x))
			{
				selectedOption = 3;
			}
			else if(touchPosLocalSpace.x > 0f)
			{
				selectedOption = 2;
			}
			else
			{
				selectedOption = 0;
			}
		}
		if(selectedOption >= 0 && selectedOption < m_options.Length && !m_options[selectedOption].Enabled)
		{
			selectedOption = -1;
		}
		m_currentSelectedOption = selectedOption;
		// Sent on every call, including -1 for the centre zone or a disabled option, so the
		// animator always tracks the latest hover.
		m_animator.SetInteger("HoveredOption", m_currentSelectedOption);
	}
}
