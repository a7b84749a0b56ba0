// Stand-in
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
	}
}
