// Stand-in for UnityEngine.RectTransformUtility
namespace UnityEngine
{
	public static class RectTransformUtility
	{
	}
}
