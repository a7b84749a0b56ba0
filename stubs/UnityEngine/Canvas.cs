// Stand-in for UnityEngine.Canvas: keeps render mode, camera, scale and sorting; the pixel rect is the screen.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		private RenderMode m_renderMode = RenderMode.ScreenSpaceOverlay;
		private Camera m_worldCamera;
		private float m_scaleFactor = 1f;
		private string m_sortingLayerName = "Default";

		public RenderMode renderMode
		{
			get { return m_renderMode; }
			set { m_renderMode = value; }
		}

		public Camera worldCamera
		{
			get { return m_worldCamera; }
			set { m_worldCamera = value; }
		}

		public float scaleFactor
		{
			get { return m_scaleFactor; }
			set { m_scaleFactor = value; }
		}

		public string sortingLayerName
		{
			get { return m_sortingLayerName; }
			set { m_sortingLayerName = value; }
		}

		public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
	}
}
