// Stand-in for UnityEngine.Collider2D: a 2D shape for point tests; no physics.
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public bool OverlapPoint(Vector2 point)
		{
			return enabled && ContainsLocal(transform.InverseTransformPoint(point));
		}

		internal virtual bool ContainsLocal(Vector3 local)
		{
			// Shapes that don't override this never hold a point, unlike Unity.
			return false;
		}
	}
}
