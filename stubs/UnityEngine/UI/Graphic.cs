// Stand-in for UnityEngine.UI.Graphic: a UI element with a color on a RectTransform; draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		private Color m_color = Color.white;

		public virtual Color color
		{
			get { return m_color; }
			set { m_color = value; }
		}

		public RectTransform rectTransform
		{
			get
			{
				if (!(transform is RectTransform))
				{
					gameObject.AddComponent<RectTransform>();
				}
				return (RectTransform)transform;
			}
		}

		public CanvasRenderer canvasRenderer
		{
			get
			{
				CanvasRenderer cr = GetComponent<CanvasRenderer>();
				return cr != null ? cr : gameObject.AddComponent<CanvasRenderer>();
			}
		}
	}
}
