// Stand-in for UnityEngine.LayerMask: layer names to numbers (Unity's built-in layers).
namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly string[] s_layerNames = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

		public static int NameToLayer(string layerName)
		{
			return System.Array.IndexOf(s_layerNames, layerName);
		}
	}
}
