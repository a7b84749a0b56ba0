// Stand-in for UnityEngine.BoxCollider2D: a box of a size and offset; no physics.
namespace UnityEngine
{
	public class BoxCollider2D : Collider2D
	{
		private Vector2 m_size = Vector2.one;
		/// <summary>
		/// Always zero here; Unity lets offset be set.
		/// </summary>
		private Vector2 m_offset = Vector2.zero;

		public Vector2 size
		{
			get { return m_size; }
			set { m_size = value; }
		}

		internal override bool ContainsLocal(Vector3 local)
		{
			return Mathf.Abs(local.x - m_offset.x) <= m_size.x * 0.5f && Mathf.Abs(local.y - m_offset.y) <= m_size.y * 0.5f;
		}
	}
}
