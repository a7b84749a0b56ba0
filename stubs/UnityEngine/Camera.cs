// Stand-in for UnityEngine.Camera: projection math from its transform; renders nothing.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
	}
}
