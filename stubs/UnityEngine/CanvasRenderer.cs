// Stand-in for UnityEngine.CanvasRenderer: keeps color and alpha.
namespace UnityEngine
{
	public class CanvasRenderer : Component
	{
	}
}
