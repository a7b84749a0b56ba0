// Stand-in for UnityEngine.UI.Selectable: the interactable flag and target graphic of a UI control.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		private bool m_interactable = true;

		public Graphic targetGraphic { get; set; }

		public bool interactable
		{
			get { return m_interactable; }
			set { m_interactable = value; }
		}

		public Image image
		{
			get { return targetGraphic as Image; }
			set { targetGraphic = value; }
		}

		public virtual bool IsInteractable()
		{
			return m_interactable;
		}
	}
}
