// Stand-in for UnityEngine.UI.GraphicRaycaster
using UnityEngine.EventSystems;
namespace UnityEngine.UI
{
	public class GraphicRaycaster : UIBehaviour
	{
	}
}
