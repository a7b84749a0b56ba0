// Stand-in for UnityEngine.Rigidbody: keeps its values; no physics.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		private bool m_useGravity = true;

		public bool useGravity
		{
			get { return m_useGravity; }
			set { m_useGravity = value; }
		}
	}
}
