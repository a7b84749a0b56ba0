// Stand-in for UnityEngine.LineRenderer: keeps its points, colors and widths; draws nothing.
namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		private Vector3[] m_positions = new Vector3[0];
		private Color m_startColor = Color.white;
		private Color m_endColor = Color.white;
		private float m_startWidth = 1f;
		private float m_endWidth = 1f;
		private bool m_useWorldSpace = true;

		public bool useWorldSpace
		{
			get { return m_useWorldSpace; }
			set { m_useWorldSpace = value; }
		}

		public void SetVertexCount(int count)
		{
			System.Array.Resize(ref m_positions, count);
		}

		public void SetPosition(int index, Vector3 position)
		{
			m_positions[index] = position;
		}

		public void SetColors(Color start, Color end)
		{
			m_startColor = start;
			m_endColor = end;
		}

		public void SetWidth(float start, float end)
		{
			m_startWidth = start;
			m_endWidth = end;
		}
	}
}
