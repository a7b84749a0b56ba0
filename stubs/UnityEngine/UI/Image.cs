// Stand-in for UnityEngine.UI.Image: a sprite and fill amount kept for a UI element.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		private float m_fillAmount = 1f;

		public Sprite sprite { get; set; }

		public float fillAmount
		{
			get { return m_fillAmount; }
			set { m_fillAmount = Mathf.Clamp01(value); }
		}
	}
}
