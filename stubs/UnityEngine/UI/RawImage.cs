// Stand-in for UnityEngine.UI.RawImage: a texture and its UV rectangle kept for a UI element.
namespace UnityEngine.UI
{
	public class RawImage : MaskableGraphic
	{
		private Rect m_uvRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture { get; set; }

		public Rect uvRect
		{
			get { return m_uvRect; }
			set { m_uvRect = value; }
		}
	}
}
