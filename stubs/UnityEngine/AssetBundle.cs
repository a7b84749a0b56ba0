// Stand-in for UnityEngine.AssetBundle: holds the bytes; an asset loaded from it is a blank placeholder of the asked type.
using System;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		private byte[] m_bytes;

		internal AssetBundle() { }

		public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
		{
			AssetBundle bundle = new AssetBundle();
			bundle.m_bytes = binary;
			return bundle;
		}

		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
		{
			return new AssetBundleCreateRequest(CreateFromMemoryImmediate(binary));
		}

		public Object Load(string name)
		{
			return Load(name, typeof(Object));
		}

		public Object Load(string name, Type type)
		{
			if (!Resources.IsArt(type))
			{
				return null;
			}
			Object asset = (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			return asset;
		}

		public AssetBundleRequest LoadAsync(string name, Type type)
		{
			return new AssetBundleRequest(Load(name, type));
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			m_bytes = null;
		}
	}
}
