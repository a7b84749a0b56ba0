// Stand-in for UnityEngine.AssetBundle: the bundle file is a JSON description of its assets, {"name": {"text": "..."}}
// for a text asset or {"name": {"type": "Texture2D"}} for art, which loads as a blank placeholder; a "*" entry stands
// for every other art name.
using System;
using System.Text.Json;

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
			JsonElement entry;
			JsonElement assets = m_bytes == null ? default(JsonElement) : JsonDocument.Parse(m_bytes).RootElement;
			if (m_bytes == null || !(assets.TryGetProperty(name, out entry) || assets.TryGetProperty("*", out entry)))
			{
				return null;
			}
			JsonElement text;
			if (entry.TryGetProperty("text", out text))
			{
				return new TextAsset(name, System.Text.Encoding.UTF8.GetBytes(text.GetString()));
			}
			JsonElement artType;
			if (entry.TryGetProperty("type", out artType) && type.IsAssignableFrom(typeof(Texture2D)) && artType.GetString() == "Texture2D")
			{
				type = typeof(Texture2D);
			}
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
