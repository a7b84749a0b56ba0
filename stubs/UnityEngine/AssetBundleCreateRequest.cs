// Stand-in for UnityEngine.AssetBundleCreateRequest and AssetBundleRequest: loads that are done at once.
namespace UnityEngine
{
	public class AssetBundleCreateRequest : AsyncOperation
	{
	}

	public class AssetBundleRequest : AsyncOperation
	{
	}
}
