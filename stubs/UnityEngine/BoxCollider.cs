// Stand-in for UnityEngine.BoxCollider: keeps its size; no physics.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		private Vector3 m_size = Vector3.one;

		public Vector3 size
		{
			get { return m_size; }
			set { m_size = value; }
		}
	}
}
