// Stand-in for UnityEngine.CanvasRenderer: keeps the vertices it is given; draws nothing.
namespace UnityEngine
{
	public class CanvasRenderer : Component
	{
		private UIVertex[] m_vertices = new UIVertex[0];

		public void SetVertices(UIVertex[] vertices, int size)
		{
			m_vertices = new UIVertex[size];
			System.Array.Copy(vertices, m_vertices, size);
		}
	}
}
