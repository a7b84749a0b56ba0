// Stand-in for UnityEngine.Collider: enabled and trigger flag; no physics.
namespace UnityEngine
{
	public class Collider : Component
	{
	}
}
