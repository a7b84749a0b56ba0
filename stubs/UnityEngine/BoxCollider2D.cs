// Stand-in for UnityEngine.BoxCollider2D: keeps size and offset; no physics.
namespace UnityEngine
{
	public class BoxCollider2D : Collider2D
	{
	}
}
