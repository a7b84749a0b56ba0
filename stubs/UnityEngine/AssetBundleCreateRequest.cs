// Stand-in for UnityEngine.AssetBundleCreateRequest and AssetBundleRequest: asset bundle loads that are done at once.
namespace UnityEngine
{
	public class AssetBundleCreateRequest : AsyncOperation
	{
		private readonly AssetBundle m_assetBundle;

		internal AssetBundleCreateRequest(AssetBundle bundle)
		{
			m_assetBundle = bundle;
			Complete();
		}

		public AssetBundle assetBundle { get { return m_assetBundle; } }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		private readonly Object m_asset;

		internal AssetBundleRequest(Object asset)
		{
			m_asset = asset;
			Complete();
		}

		public Object asset { get { return m_asset; } }
	}
}
