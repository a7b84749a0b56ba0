// Stand-in for UnityEngine.GUIStyle and GUIStyleState: a look for immediate-mode GUI, kept.
namespace UnityEngine
{
	public class GUIStyle
	{
		private GUIStyleState m_normal = new GUIStyleState();

		public GUIStyleState normal
		{
			get { return m_normal; }
			set { m_normal = value; }
		}
	}

	public class GUIStyleState
	{
		public Texture2D background { get; set; }
	}
}
