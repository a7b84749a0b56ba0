// Stand-in for UnityEngine.EventSystems.EventTriggerType: which event an EventTrigger entry answers.
namespace UnityEngine.EventSystems
{
	public enum EventTriggerType
	{
		PointerDown = 2,
		PointerUp = 3,
		PointerClick = 4,
		Drag = 5,
		BeginDrag = 13,
		EndDrag = 14,
		Submit = 15
	}
}
