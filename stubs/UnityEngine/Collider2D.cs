// Stand-in for UnityEngine.Collider2D: enabled and trigger flag; no physics.
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
	}
}
