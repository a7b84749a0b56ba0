// Stand-in for UnityEngine.GUILayout
namespace UnityEngine
{
	public static class GUILayout
	{
	}
}
