// Stand-in for UnityEngine.Animator: parameters kept in dictionaries, the played state, speed; animates nothing.
namespace UnityEngine
{
	public class Animator : Behaviour
	{
	}
}
