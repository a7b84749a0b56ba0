// Stand-in for UnityEngine.Resources: reads the Resources/ folder beside the binary. Text files load as TextAsset,
// <path>.prefab.json as a GameObject prefab, art as a blank placeholder named after its path.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
		private static readonly string[] s_textExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt", "" };

		public static string RootFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		internal static void ClearCache()
		{
			s_cache.Clear();
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			Object cached;
			if (s_cache.TryGetValue(key, out cached) && cached != null)
			{
				return cached;
			}
			Object loaded = LoadUncached(path, systemTypeInstance);
			if (loaded != null)
			{
				s_cache[key] = loaded;
			}
			return loaded;
		}

		private static Object LoadUncached(string path, Type type)
		{
			string basePath = Path.Combine(RootFolder, path);
			if (type == typeof(Object) || type == typeof(GameObject))
			{
				if (File.Exists(basePath + ".prefab.json"))
				{
					return PrefabDescription.LoadPrefab(path);
				}
			}
			if (type == typeof(Object) || type == typeof(TextAsset))
			{
				foreach (string ext in s_textExtensions)
				{
					if (File.Exists(basePath + ext))
					{
						return new TextAsset(path, File.ReadAllBytes(basePath + ext));
					}
				}
			}
			// Any art type gives a blank object named after the path even when no file exists,
			// whereas Unity's Resources.Load returns null for a missing asset.
			if (IsArt(type))
			{
				Object art = (Object)Activator.CreateInstance(type, true);
				art.name = Path.GetFileName(path);
				return art;
			}
			return null;
		}

		internal static bool IsArt(Type type)
		{
			return typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type)
				&& type != typeof(GameObject) && type != typeof(TextAsset) && type != typeof(Object) && !type.IsAbstract;
		}

		/// <summary>
		/// Loads at once and returns an already finished request, whereas Unity's LoadAsync loads
		/// in the background and finishes on a later frame.
		/// </summary>
		public static ResourceRequest LoadAsync(string path)
		{
			return new ResourceRequest(Load(path));
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return new ResourceRequest(Load<T>(path));
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			return new ResourceRequest(Load(path, type));
		}

		/// <summary>
		/// Frees nothing here, whereas Unity unloads assets nothing references any more.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.Complete();
			return op;
		}
	}

	public class TextAsset : Object
	{
		private readonly byte[] m_bytes;

		public TextAsset()
		{
			m_bytes = new byte[0];
		}

		internal TextAsset(string path, byte[] bytes)
		{
			name = Path.GetFileName(path);
			m_bytes = bytes;
		}

		public string text { get { return System.Text.Encoding.UTF8.GetString(m_bytes); } }

		public byte[] bytes { get { return m_bytes; } }
	}

	public class AsyncOperation : YieldInstruction
	{
		private bool m_isDone;

		internal void Complete()
		{
			m_isDone = true;
		}

		public bool isDone { get { return m_isDone; } }

		public float progress { get { return m_isDone ? 1f : 0f; } }

		public int priority { get; set; }
	}

	public class ResourceRequest : AsyncOperation
	{
		private readonly Object m_asset;

		internal ResourceRequest(Object asset)
		{
			m_asset = asset;
			Complete();
		}

		public Object asset { get { return m_asset; } }
	}
}
