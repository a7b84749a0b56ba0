// Stand-in for UnityEngine.UI.GridLayoutGroup: cell size and column/row constraint of a grid layout; lays out nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class GridLayoutGroup : UIBehaviour
	{
		public enum Constraint
		{
			Flexible,
			FixedColumnCount,
			FixedRowCount
		}

		private Vector2 m_cellSize = new Vector2(100f, 100f);
		private Constraint m_constraint;
		private int m_constraintCount = 2;

		public Vector2 cellSize
		{
			get { return m_cellSize; }
			set { m_cellSize = value; }
		}

		public Constraint constraint
		{
			get { return m_constraint; }
			set { m_constraint = value; }
		}

		public int constraintCount
		{
			get { return m_constraintCount; }
			set { m_constraintCount = Mathf.Max(1, value); }
		}
	}
}
