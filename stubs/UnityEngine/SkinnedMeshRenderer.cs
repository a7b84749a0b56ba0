// Stand-in for UnityEngine.SkinnedMeshRenderer: a Renderer holding a Mesh; draws nothing.
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
		private Mesh m_sharedMesh;

		public Mesh sharedMesh
		{
			get { return m_sharedMesh; }
			set { m_sharedMesh = value; }
		}

		internal override Bounds LocalBounds()
		{
			return m_sharedMesh == null ? new Bounds(Vector3.zero, Vector3.zero) : m_sharedMesh.LocalBounds();
		}
	}
}
