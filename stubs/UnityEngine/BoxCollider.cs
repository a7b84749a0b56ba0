// Stand-in for UnityEngine.BoxCollider: keeps size and center; no physics.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
	}
}
