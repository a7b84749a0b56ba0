/*
 * Drives a four-sector radial menu. Each slot pairs an inspector-set OptionVisual (renderers and
 * icons) with a runtime OptionFunction holding the action and its parameter. Both arrays share
 * indexes because Awake sizes the functions array from the visuals. Callers fill slots with
 * SetOption, then feed touch rays to MoveTouchRay. That method projects the ray onto the menu's
 * plane, picks a sector, swaps the fill and icon sprites, and leaves the result in
 * CurrentSelectedOptionFunction. Disabling the object clears the selection and every slot.
 */
using System;
using UnityEngine;

/// <summary>
/// Radial menu of up to four actions, selected by where a touch ray hits the menu plane.
/// </summary>
public class RadialContextMenu : MonoBehaviour
{
	public enum OptionAction
	{
		None,
		ActiveAbility,
		Consumable,
		UnitDetails
	}

	#region Data Structures
	/// <summary>
	/// The default value has Action None (the first enum member) and a null CustomParameter.
	/// </summary>
	public struct OptionFunction
	{
		OptionAction m_action;
		string m_customParameter;

		public OptionAction Action { get { return m_action; } set { m_action = value; } }
		public string CustomParameter { get { return m_customParameter; } set { m_customParameter = value; } }
	}

	[Serializable]
	private class OptionVisual
	{
		public Sprite UnselectedIcon;
		public Sprite SelectedIcon;
		public SpriteRenderer FillRenderer;
		public SpriteRenderer IconRenderer;
		public bool Enabled;

		public OptionVisual()
		{
			UnselectedIcon = null;
			SelectedIcon = null;
			FillRenderer = null;
			IconRenderer = null;
			Enabled = true;
		}
	}
	#endregion // Data Structures

	[SerializeField] Sprite m_optionFillUnselected;
	[SerializeField] Sprite m_optionFillSelected;
	[SerializeField] Sprite m_defaultAbilityIcon;
	[SerializeField] Sprite m_defaultAbilityIconSelected;
	[SerializeField] Sprite m_defaultConsumableIcon;
	[SerializeField] Sprite m_defaultConsumableIconSelected;
	[SerializeField] Sprite m_defaultDetailsIcon;
	[SerializeField] Sprite m_defaultDetailsIconSelected;
	[SerializeField] OptionVisual[] m_optionVisuals = new OptionVisual[0];
	[SerializeField] float m_centerZoneRadius = 0.4f;
	[SerializeField] float m_outerZoneRadius = 1.2f;

	OptionFunction[] m_optionFunctions;
	int m_currentSelectedOption;

	public float OuterZoneRadius
	{
		get { return m_outerZoneRadius; }
		set { m_outerZoneRadius = value; }
	}

	public int CurrentSelectedOptionIndex { get { return m_currentSelectedOption; } }
	/// <summary>
	/// Any out-of-range index, including the -1 used for no selection, yields action None with an
	/// empty parameter.
	/// </summary>
	public OptionFunction CurrentSelectedOptionFunction { get { return (m_currentSelectedOption >= 0 && m_currentSelectedOption < m_optionFunctions.Length) ? m_optionFunctions[m_currentSelectedOption] : new OptionFunction() { Action = OptionAction.None, CustomParameter = string.Empty }; } }

	private void Awake()
	{
		m_currentSelectedOption = -1;
		// Must exist before SetOption, which indexes it with the same slot numbers as
		// m_optionVisuals.
		m_optionFunctions = new OptionFunction[m_optionVisuals.Length];
		for (int i = 0; i < m_optionFunctions.Length; i++)
		{
			m_optionFunctions[i] = default(OptionFunction);
		}
	}

	void Start()
	{
		
	}

	void OnEnable()
	{
		
	}

	void OnDisable()
	{
		m_currentSelectedOption = -1;
		this.ResetOptions();
	}

	public void ResetOptions()
	{
		m_currentSelectedOption = -1;
		for (int i = 0; i < m_optionVisuals.Length; i++)
		{
			this.SetOption(i, false, null, OptionAction.None, string.Empty);
		}
	}

	public Sprite GetDefaultIconForAction(OptionAction action)
	{
		if (action == OptionAction.ActiveAbility)
		{
			return m_defaultAbilityIcon;
		}
		else if (action == OptionAction.Consumable)
		{
			return m_defaultConsumableIcon;
		}
		else if (action == OptionAction.UnitDetails)
		{
			return m_defaultDetailsIcon;
		}
		else
		{
			return null;
		}
	}

	public Sprite GetDefaultSelectedIconForAction(OptionAction action)
	{
		if (action == OptionAction.ActiveAbility)
		{
			return m_defaultAbilityIconSelected;
		}
		else if (action == OptionAction.Consumable)
		{
			return m_defaultConsumableIconSelected;
		}
		else if (action == OptionAction.UnitDetails)
		{
			return m_defaultDetailsIconSelected;
		}
		else
		{
			return null;
		}
	}

	public void SetOption(int option, bool enabled, Sprite icon, OptionAction action, string customParameter)
	{
		if (option >= 0 && option < m_optionVisuals.Length)
		{
			OptionVisual optionVisual = m_optionVisuals[option];
			optionVisual.Enabled = enabled;
			// With an action but no icon, the slot takes that action's default icon pair, so the
			// selected state shows a different sprite. A given icon, or no action, uses the same
			// sprite for both states.
			if (action != OptionAction.None && icon == null)
			{
				optionVisual.SelectedIcon = this.GetDefaultSelectedIconForAction(action);
				optionVisual.UnselectedIcon = this.GetDefaultIconForAction(action);
				icon = optionVisual.UnselectedIcon;
			}
			else
			{
				optionVisual.SelectedIcon = icon;
				optionVisual.UnselectedIcon = icon;
			}
			// A disabled option shows no icon. MoveTouchRay only updates icons of enabled options,
			// so this one stays blank.
			optionVisual.IconRenderer.sprite = enabled ? icon : null;
			m_optionFunctions[option] = new OptionFunction() { Action = action, CustomParameter = customParameter };
		}
	}

	public void MoveTouchRay(Ray touchRay)
	{
		float depthPlane = this.transform.position.z;
		// Distance along the ray to the plane at the menu's z. Example: a ray starting at z = -10
		// and pointing along +z reaches a menu at z = 0 after 10 units.
		float distToDepthPlane = (depthPlane - touchRay.origin.z) / touchRay.direction.z;
		Vector3 touchPosWorldSpace = touchRay.origin + (touchRay.direction * distToDepthPlane);

		Vector3 touchPosLocalSpace = this.transform.worldToLocalMatrix.MultiplyPoint3x4(touchPosWorldSpace);
		touchPosLocalSpace.z = 0f;

		int selectedOption = -1;
		// Touches inside the centre radius select nothing. Outside it, the sector comes from
		// comparing y with |x|. Example: local (0.3, 1.0) has squared length 1.09 > 0.16 and 1.0 >
		// 0.3, so it selects option 0 (top). Points exactly on a diagonal fall into the side
		// sectors because the comparisons are strict.
		if (touchPosLocalSpace.sqrMagnitude > (m_centerZoneRadius * m_centerZoneRadius))
		{
			if (touchPosLocalSpace.y > Mathf.Abs(touchPosLocalSpace.x))
			{
				selectedOption = 0;
			}
			else if (touchPosLocalSpace.y < -Mathf.Abs(touchPosLocalSpace.x))
			{
				selectedOption = 2;
			}
			else if (touchPosLocalSpace.x > 0f)
			{
				selectedOption = 1;
			}
			else
			{
				selectedOption = 3;
			}
		}
		// A disabled sector becomes -1. A sector with no matching visual keeps its index, which
		// CurrentSelectedOptionFunction then reports as None.
		if (selectedOption >= 0 && selectedOption < m_optionVisuals.Length && !m_optionVisuals[selectedOption].Enabled)
		{
			selectedOption = -1;
		}
		m_currentSelectedOption = selectedOption;

		for (int i = 0; i < m_optionVisuals.Length; i++)
		{
			m_optionVisuals[i].FillRenderer.sprite = (i == m_currentSelectedOption) ? m_optionFillSelected : m_optionFillUnselected;
			if (m_optionVisuals[i].Enabled)
			{
				m_optionVisuals[i].IconRenderer.sprite = (i == m_currentSelectedOption) ? m_optionVisuals[i].SelectedIcon : m_optionVisuals[i].UnselectedIcon;
			}
		}
	}
}
