// Stand-in for UnityEngine.RenderSettings
namespace UnityEngine
{
	public static class RenderSettings
	{
	}
}
