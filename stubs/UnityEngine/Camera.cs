// Stand-in for UnityEngine.Camera: orthographic or perspective projection math from its transform; renders nothing.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		private bool m_orthographic;
		private float m_orthographicSize = 5f;
		private float m_fieldOfView = 60f;
		/// <summary>
		/// Unity exposes nearClipPlane and fieldOfView as settable properties; here both stay at
		/// these defaults.
		/// </summary>
		private float m_nearClipPlane = 0.3f;
		private float m_aspect = -1f;
		private RenderTexture m_targetTexture;
		private TransparencySortMode m_transparencySortMode;

		public static Camera main
		{
			get
			{
				foreach (Camera cam in FindObjectsOfType<Camera>())
				{
					if (cam.enabled && cam.CompareTag("MainCamera"))
					{
						return cam;
					}
				}
				return null;
			}
		}

		public bool isOrthoGraphic
		{
			get { return m_orthographic; }
			set { m_orthographic = value; }
		}

		public float orthographicSize
		{
			get { return m_orthographicSize; }
			set { m_orthographicSize = value; }
		}

		public float aspect
		{
			get { return m_aspect > 0f ? m_aspect : (float)pixelWidth / pixelHeight; }
			set { m_aspect = value; }
		}

		public RenderTexture targetTexture
		{
			get { return m_targetTexture; }
			set { m_targetTexture = value; }
		}

		public TransparencySortMode transparencySortMode
		{
			get { return m_transparencySortMode; }
			set { m_transparencySortMode = value; }
		}

		private int pixelWidth { get { return m_targetTexture != null ? m_targetTexture.m_width : Screen.width; } }

		private int pixelHeight { get { return m_targetTexture != null ? m_targetTexture.m_height : Screen.height; } }

		private float HalfHeightAt(float depth)
		{
			return m_orthographic ? m_orthographicSize : depth * Mathf.Tan(m_fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfH = HalfHeightAt(local.z);
			float halfW = halfH * aspect;
			return new Vector3(local.x / (2f * halfW) + 0.5f, local.y / (2f * halfH) + 0.5f, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
		}

		private Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfH = HalfHeightAt(position.z);
			float halfW = halfH * aspect;
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfW, (position.y - 0.5f) * 2f * halfH, position.z);
			return transform.position + transform.rotation * local;
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, m_nearClipPlane));
			Vector3 direction = m_orthographic ? transform.forward : origin - transform.position;
			return new Ray(origin, direction);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}
	}
}
