// Stand-in for UnityEngine.UI.ScrollRect
using UnityEngine.EventSystems;
namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
	}
}
