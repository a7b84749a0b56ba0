// Stand-in for UnityEngine.UI.GraphicRaycaster: the canvas component that lets the EventSystem hit its graphics.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Empty here; Unity's raycaster finds the graphics under a pointer.
	/// </summary>
	public class GraphicRaycaster : UIBehaviour
	{
	}
}
