// Stand-in for UnityEngine.Mesh: keeps vertex data as set; its bounds come from the vertices.
namespace UnityEngine
{
	/// <summary>
	/// Copies arrays in and out but ignores submeshes and normals: SetTriangles drops the submesh
	/// index and RecalculateNormals computes nothing, unlike Unity.
	/// </summary>
	public class Mesh : Object
	{
		private Vector3[] m_vertices = new Vector3[0];
		private int[] m_triangles = new int[0];
		private Vector2[] m_uv = new Vector2[0];
		private Vector2[] m_uv1 = new Vector2[0];
		private Color[] m_colors = new Color[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])m_vertices.Clone(); }
			set { m_vertices = (Vector3[])value.Clone(); }
		}

		public int[] triangles
		{
			get { return (int[])m_triangles.Clone(); }
			set { m_triangles = (int[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_uv.Clone(); }
			set { m_uv = (Vector2[])value.Clone(); }
		}

		public Vector2[] uv1
		{
			get { return (Vector2[])m_uv1.Clone(); }
			set { m_uv1 = (Vector2[])value.Clone(); }
		}

		public Color[] colors
		{
			get { return (Color[])m_colors.Clone(); }
			set { m_colors = (Color[])value.Clone(); }
		}

		public int vertexCount { get { return m_vertices.Length; } }

		public void SetTriangles(int[] triangles, int submesh)
		{
			this.triangles = triangles;
		}

		public void Clear()
		{
			m_vertices = new Vector3[0];
			m_triangles = new int[0];
			m_uv = new Vector2[0];
			m_uv1 = new Vector2[0];
			m_colors = new Color[0];
		}

		public void MarkDynamic() { }

		public void Optimize() { }

		public void RecalculateBounds() { }

		public void RecalculateNormals() { }

		internal Bounds LocalBounds()
		{
			if (m_vertices.Length == 0)
			{
				return new Bounds(Vector3.zero, Vector3.zero);
			}
			Vector3 lo = m_vertices[0];
			Vector3 hi = m_vertices[0];
			foreach (Vector3 v in m_vertices)
			{
				lo = Vector3.Min(lo, v);
				hi = Vector3.Max(hi, v);
			}
			return new Bounds((lo + hi) * 0.5f, hi - lo);
		}
	}
}
