// Stand-in for UnityEngine.EventSystems.EventTrigger
namespace UnityEngine.EventSystems
{
	public class EventTrigger : UIBehaviour
	{
	}
}
