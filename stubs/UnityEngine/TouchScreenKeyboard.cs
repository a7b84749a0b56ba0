// Stand-in for UnityEngine.TouchScreenKeyboard: a keyboard that a test or the player answers through Submit.
namespace UnityEngine
{
	public class TouchScreenKeyboard
	{
		public string text { get; set; }
		public bool done { get; private set; }
		public bool wasCanceled { get; private set; }
		public bool active { get { return !done; } }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection)
		{
			TouchScreenKeyboard keyboard = new TouchScreenKeyboard();
			keyboard.text = text;
			return keyboard;
		}
	}

	public enum TouchScreenKeyboardType
	{
		Default
	}
}
