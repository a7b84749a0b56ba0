// Stand-in for UnityEngine.GUILayout: immediate-mode GUI with no screen. Each OnGUI pass records the controls it draws
// (Drawn); a press by label (Press) makes that button return true, or that toggle flip, on the next pass.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUILayout
	{
		private static readonly List<string> s_drawn = new List<string>();
		private static string s_pressed;

		public static List<string> Drawn
		{
			get { return s_drawn; }
		}

		public static void Press(string label)
		{
			s_pressed = label;
		}

		internal static void BeginPass()
		{
			s_drawn.Clear();
		}

		internal static void EndPass()
		{
			s_pressed = null;
		}

		private static bool Pressed(string label)
		{
			if (s_pressed != label)
			{
				return false;
			}
			s_pressed = null;
			return true;
		}

		public static void BeginArea(Rect screenRect) { }

		public static void EndArea() { }

		public static void BeginVertical(GUIStyle style) { }

		public static void EndVertical() { }

		public static void BeginHorizontal() { }

		public static void EndHorizontal() { }

		public static bool Button(string text)
		{
			s_drawn.Add("[" + text + "]");
			return Pressed(text);
		}

		public static bool Toggle(bool value, string text)
		{
			value = Pressed(text) ? !value : value;
			s_drawn.Add((value ? "[x] " : "[ ] ") + text);
			return value;
		}
	}
}
