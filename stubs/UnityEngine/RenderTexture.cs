// Stand-in for UnityEngine.RenderTexture: a size, depth and format; renders nothing.
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		private int m_depth;
		private RenderTextureFormat m_format;

		internal RenderTexture() { }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_width = width;
			m_height = height;
			m_depth = depth;
			m_format = format;
		}

		public bool Create()
		{
			return true;
		}

		public void DiscardContents() { }
	}
}
