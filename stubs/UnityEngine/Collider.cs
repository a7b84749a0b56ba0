// Stand-in for UnityEngine.Collider: an enabled flag; no physics.
namespace UnityEngine
{
	public class Collider : Component
	{
		private bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}
	}
}
