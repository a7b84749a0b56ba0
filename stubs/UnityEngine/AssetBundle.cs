// Stand-in for UnityEngine.AssetBundle: holds the bytes; loaded assets are blank placeholders.
namespace UnityEngine
{
	public class AssetBundle : Object
	{
	}
}
