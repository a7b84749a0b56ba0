// Stand-in for UnityEngine.Rigidbody: keeps its values; no physics.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
	}
}
