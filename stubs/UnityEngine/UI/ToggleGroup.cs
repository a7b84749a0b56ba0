// Stand-in for UnityEngine.UI.ToggleGroup: keeps at most one of its toggles on.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ToggleGroup : UIBehaviour
	{
		private readonly List<Toggle> m_toggles = new List<Toggle>();

		/// <summary>
		/// Unread in this class; Unity's group turns a toggle on when none is and this is false.
		/// </summary>
		public bool allowSwitchOff { get; set; }

		internal void RegisterToggle(Toggle toggle)
		{
			if (!m_toggles.Contains(toggle))
			{
				m_toggles.Add(toggle);
			}
		}

		internal void UnregisterToggle(Toggle toggle)
		{
			m_toggles.Remove(toggle);
		}

		internal void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle t in m_toggles.ToArray())
			{
				if (t != toggle)
				{
					t.isOn = false;
				}
			}
		}

		internal bool AnyTogglesOn()
		{
			return m_toggles.Exists(t => t.isOn);
		}
	}
}
