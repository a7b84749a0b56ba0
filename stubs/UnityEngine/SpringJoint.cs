// Stand-in for UnityEngine.SpringJoint: keeps its values; no physics.
namespace UnityEngine
{
	public class SpringJoint : Component
	{
	}
}
