// Stand-in for UnityEngine.UI.InputField: the edited text, cut to characterLimit, sent to onEndEdit when editing ends.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		public class SubmitEvent : UnityEvent<string>
		{
		}

		private string m_text = "";
		private int m_characterLimit;

		public SubmitEvent onEndEdit = new SubmitEvent();

		public string text
		{
			get { return m_text; }
			set
			{
				m_text = value ?? "";
				if (m_characterLimit > 0 && m_text.Length > m_characterLimit)
				{
					m_text = m_text.Substring(0, m_characterLimit);
				}
			}
		}

		public int characterLimit
		{
			get { return m_characterLimit; }
			set { m_characterLimit = Mathf.Max(0, value); text = m_text; }
		}

		public void ActivateInputField()
		{
			if (EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(gameObject);
			}
		}

		public void DeactivateInputField()
		{
			onEndEdit.Invoke(m_text);
		}
	}
}
