// Stand-in for UnityEngine.Texture: an image's size.
namespace UnityEngine
{
	public class Texture : Object
	{
		internal int m_width = 2;
		internal int m_height = 2;
	}
}
