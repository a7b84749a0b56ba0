// Stand-in for UnityEngine.UI.GridLayoutGroup
using UnityEngine.EventSystems;
namespace UnityEngine.UI
{
	public class GridLayoutGroup : UIBehaviour
	{
	}
}
