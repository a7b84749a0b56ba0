// Stand-in for UnityEngine.SpriteRenderer: keeps sprite and color; draws nothing.
namespace UnityEngine
{
	public class SpriteRenderer : Renderer
	{
		private Sprite m_sprite;
		private Color m_color = Color.white;

		public Sprite sprite
		{
			get { return m_sprite; }
			set { m_sprite = value; }
		}

		public Color color
		{
			get { return m_color; }
			set { m_color = value; }
		}

		internal override Bounds LocalBounds()
		{
			return m_sprite == null ? new Bounds(Vector3.zero, Vector3.zero) : m_sprite.bounds;
		}
	}
}
