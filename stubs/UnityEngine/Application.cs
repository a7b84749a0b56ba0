// Stand-in for UnityEngine.Application: the player's settings, and level loads and Quit through Engine.
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		private static string s_persistentDataPath;

		public static string persistentDataPath
		{
			get
			{
				if (s_persistentDataPath == null)
				{
					s_persistentDataPath = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
					Directory.CreateDirectory(s_persistentDataPath);
				}
				return s_persistentDataPath;
			}
			// Unity's persistentDataPath is read-only; here it can be set, creating the folder.
			set
			{
				s_persistentDataPath = value;
				Directory.CreateDirectory(value);
			}
		}

		/// <summary>
		/// Always LinuxPlayer here, whatever system runs the game.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		public static int targetFrameRate { get; set; } = -1;

		public static bool isPlaying { get { return true; } }

		public static bool HasProLicense()
		{
			return true;
		}

		public static void OpenURL(string url)
		{
			// Only logs; Unity opens the URL.
			Debug.Log("OpenURL " + url);
		}

		public static void Quit()
		{
			Engine.RequestQuit();
		}

		public static void LoadLevel(string name)
		{
			Engine.QueueSceneLoad(name, false);
		}

		public static void LoadLevelAdditive(string name)
		{
			Engine.QueueSceneLoad(name, true);
		}

		public static AsyncOperation LoadLevelAsync(string name)
		{
			return Engine.QueueSceneLoad(name, false);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			return Engine.QueueSceneLoad(name, true);
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}
}
