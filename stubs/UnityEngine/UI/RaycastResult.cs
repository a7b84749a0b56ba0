// Stand-in
namespace UnityEngine.EventSystems
{
	public struct RaycastResult
	{
	}
}
