// Stand-in for UnityEngine.Texture: an image's size.
namespace UnityEngine
{
	public class Texture : Object
	{
		internal int m_width = 2;
		internal int m_height = 2;

		public virtual int width { get { return m_width; } }

		public virtual int height { get { return m_height; } }
	}
}
