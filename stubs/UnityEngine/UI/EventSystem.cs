// Stand-in for UnityEngine.EventSystems.EventSystem
namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
	}
}
