// Stand-in
namespace UnityEngine.EventSystems
{
	public class PointerEventData : BaseEventData
	{
	}
}
