// Stand-in for UnityEngine.UI.Toggle: an on/off state, flipped by a click, that reports changes to its listeners and its ToggleGroup.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		private bool m_isOn;
		private ToggleGroup m_group;

		public ToggleEvent onValueChanged = new ToggleEvent();

		public ToggleGroup group
		{
			get { return m_group; }
			set
			{
				if (m_group != null)
				{
					m_group.UnregisterToggle(this);
				}
				m_group = value;
				if (m_group != null && IsActive())
				{
					m_group.RegisterToggle(this);
					if (m_isOn)
					{
						m_group.NotifyToggleOn(this);
					}
				}
			}
		}

		public bool isOn
		{
			get { return m_isOn; }
			set
			{
				if (m_isOn == value)
				{
					return;
				}
				m_isOn = value;
				if (m_group != null && IsActive() && (m_isOn || (!m_group.AnyTogglesOn() && !m_group.allowSwitchOff)))
				{
					m_isOn = true;
					m_group.NotifyToggleOn(this);
				}
				if (m_isOn == value)
				{
					onValueChanged.Invoke(m_isOn);
				}
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable())
			{
				isOn = !isOn;
			}
		}

		private void OnEnable()
		{
			if (m_group != null)
			{
				m_group.RegisterToggle(this);
			}
		}

		private void OnDisable()
		{
			if (m_group != null)
			{
				m_group.UnregisterToggle(this);
			}
		}
	}
}
