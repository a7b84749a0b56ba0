// Stand-in for UnityEngine.EventSystems.BaseEventData: the event passed to UI handlers.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}
}
