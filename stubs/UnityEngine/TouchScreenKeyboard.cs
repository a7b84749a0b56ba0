// Stand-in for UnityEngine.TouchScreenKeyboard: a keyboard that a test or the player answers through Submit.
namespace UnityEngine
{
	public class TouchScreenKeyboard
	{
		public string text { get; set; }
		public bool done { get; private set; }
		public bool wasCanceled { get; private set; }
		public bool active { get { return !done; } }

		private static TouchScreenKeyboard s_open;

		public static bool visible
		{
			get { return s_open != null && s_open.active; }
		}

		/// <summary>
		/// Unlike Unity, this stub ignores keyboardType and autocorrection.
		/// </summary>
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection)
		{
			TouchScreenKeyboard keyboard = new TouchScreenKeyboard();
			keyboard.text = text;
			s_open = keyboard;
			return keyboard;
		}

		// The person types text into the keyboard opened last and presses Done.
		public static void Submit(string text)
		{
			s_open.text = text;
			s_open.done = true;
		}
	}

	public enum TouchScreenKeyboardType
	{
		Default
	}
}
