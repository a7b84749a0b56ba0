// Stand-in for UnityEngine.GUILayout: immediate-mode GUI with no screen; buttons are never pressed, toggles keep their value.
namespace UnityEngine
{
	public static class GUILayout
	{
		public static void BeginArea(Rect screenRect) { }

		public static void EndArea() { }

		public static void BeginVertical(GUIStyle style) { }

		public static void EndVertical() { }

		public static void BeginHorizontal() { }

		public static void EndHorizontal() { }

		public static bool Button(string text)
		{
			return false;
		}

		public static bool Toggle(bool value, string text)
		{
			return value;
		}
	}
}
