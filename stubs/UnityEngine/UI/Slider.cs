// Stand-in for UnityEngine.UI.Slider
namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
	}
}
