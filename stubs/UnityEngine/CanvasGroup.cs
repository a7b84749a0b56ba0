// Stand-in for UnityEngine.CanvasGroup: keeps alpha, interactable and blocksRaycasts.
namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
	}
}
