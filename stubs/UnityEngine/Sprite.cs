// Stand-in for UnityEngine.Sprite: a texture, a rect and a pivot; its bounds in world units.
namespace UnityEngine
{
	public class Sprite : Object
	{
		private Texture2D m_texture;
		private Rect m_rect;
		private Vector2 m_pivot = new Vector2(0.5f, 0.5f);
		private float m_pixelsPerUnit = 100f;

		internal Sprite() { }

		public float pixelsPerUnit { get { return m_pixelsPerUnit; } }

		public Texture2D texture
		{
			get
			{
				EnsureTexture();
				return m_texture;
			}
		}

		/// <summary>
		/// Makes up a blank texture and a full-size rect on first use. A Unity sprite gets both
		/// when it is created.
		/// </summary>
		private void EnsureTexture()
		{
			if (m_texture == null)
			{
				m_texture = new Texture2D();
				m_texture.name = name;
				m_rect = new Rect(0f, 0f, m_texture.m_width, m_texture.m_height);
			}
		}

		public Bounds bounds
		{
			get
			{
				EnsureTexture();
				Vector3 size = new Vector3(m_rect.width / m_pixelsPerUnit, m_rect.height / m_pixelsPerUnit, 0f);
				Vector3 center = new Vector3((0.5f - m_pivot.x) * size.x, (0.5f - m_pivot.y) * size.y, 0f);
				return new Bounds(center, size);
			}
		}
	}
}
