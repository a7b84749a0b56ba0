// Stand-in for UnityEngine.UI.InputField
namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
	}
}
