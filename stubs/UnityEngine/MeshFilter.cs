// Stand-in for UnityEngine.MeshFilter: holds a Mesh.
namespace UnityEngine
{
	/// <summary>
	/// mesh returns the held mesh itself, where Unity gives each object its own copy of sharedMesh.
	/// </summary>
	public class MeshFilter : Component
	{
		private Mesh m_mesh;

		public Mesh mesh
		{
			get
			{
				if (m_mesh == null)
				{
					m_mesh = new Mesh();
				}
				return m_mesh;
			}
			set { m_mesh = value; }
		}

		public Mesh sharedMesh
		{
			get { return m_mesh; }
			set { m_mesh = value; }
		}
	}
}
