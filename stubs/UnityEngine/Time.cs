// Stand-in for UnityEngine.Time: the clock of the fixed-step frame loop in Engine.
namespace UnityEngine
{
	public static class Time
	{
		internal static float s_time;
		internal static float s_unscaledTime;
		internal static float s_deltaTime;
		internal static int s_frameCount;

		public static float time { get { return s_time; } }
		public static float deltaTime { get { return s_deltaTime; } }
		public static float realtimeSinceStartup { get { return s_unscaledTime; } }
		public static float fixedTime { get { return s_time; } }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get { return s_frameCount; } }
	}
}
