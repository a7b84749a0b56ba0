// Stand-in
namespace UnityEngine.EventSystems
{
	public static class ExecuteEvents
	{
	}
}
