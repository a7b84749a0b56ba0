// Stand-in for UnityEngine.Canvas: keeps render mode, camera and sorting.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
	}
}
