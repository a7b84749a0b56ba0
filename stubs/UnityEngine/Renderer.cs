// Stand-in for UnityEngine.Renderer: keeps enabled, materials, sorting and shadow flags; draws nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		private bool m_enabled = true;
		private Material[] m_materials = new Material[0];
		private int m_sortingOrder;
		private string m_sortingLayerName = "Default";
		private bool m_castShadows = true;
		private bool m_receiveShadows = true;

		public bool enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}

		public Material material
		{
			get
			{
				if (m_materials.Length == 0 || m_materials[0] == null)
				{
					material = new Material();
				}
				return m_materials[0];
			}
			set
			{
				if (m_materials.Length == 0)
				{
					m_materials = new Material[1];
				}
				m_materials[0] = value;
			}
		}

		/// <summary>
		/// This is the same slot as material here, whereas in Unity material hands back a
		/// per-renderer copy of this shared one, so edits made through it stay on that renderer.
		/// </summary>
		public Material sharedMaterial
		{
			get { return material; }
			set { material = value; }
		}

		public Material[] materials
		{
			get { return (Material[])m_materials.Clone(); }
			set { m_materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		public int sortingOrder
		{
			get { return m_sortingOrder; }
			set { m_sortingOrder = value; }
		}

		public string sortingLayerName
		{
			get { return m_sortingLayerName; }
			set { m_sortingLayerName = value; }
		}

		public bool castShadows
		{
			get { return m_castShadows; }
			set { m_castShadows = value; }
		}

		public bool receiveShadows
		{
			get { return m_receiveShadows; }
			set { m_receiveShadows = value; }
		}

		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds();
				Matrix4x4 m = transform.localToWorldMatrix;
				Vector3 min = local.min;
				Vector3 max = local.max;
				Vector3 lo = Vector3.zero;
				Vector3 hi = Vector3.zero;
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
					Vector3 p = m.MultiplyPoint(corner);
					lo = i == 0 ? p : Vector3.Min(lo, p);
					hi = i == 0 ? p : Vector3.Max(hi, p);
				}
				return new Bounds((lo + hi) * 0.5f, hi - lo);
			}
		}

		internal virtual Bounds LocalBounds()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			if (filter != null && filter.sharedMesh != null)
			{
				return filter.sharedMesh.LocalBounds();
			}
			return new Bounds(Vector3.zero, Vector3.zero);
		}
	}
}
