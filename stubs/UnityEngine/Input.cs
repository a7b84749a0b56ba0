// Stand-in for UnityEngine.Input: the pointer, touches and keys that the player or a test sends in, one frame at a time.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_keysQueued = new HashSet<KeyCode>();
		private static bool s_mouseHeld;

		public static Vector3 mousePosition { get; set; }

		public static bool multiTouchEnabled { get; set; }

		private static Touch[] s_touches = new Touch[0];

		public static int touchCount
		{
			get { return s_touches.Length; }
		}

		public static Touch GetTouch(int index)
		{
			return s_touches[index];
		}

		// The fingers on the screen from now on, until set again.
		public static void SetTouches(params Touch[] touches)
		{
			s_touches = touches;
		}

		public static void PressKey(KeyCode key)
		{
			s_keysQueued.Add(key);
		}

		// A tap on a world object: the pointer goes down at its screen point over the collider in its parents, which gets
		// OnMouseDown, stays held for one frame, and lifts with OnMouseUp. False when no collider or camera is there.
		public static bool Tap(GameObject target)
		{
			Collider collider = target.GetComponentInParent<Collider>();
			if (collider == null || Camera.main == null)
			{
				return false;
			}
			mousePosition = Camera.main.WorldToScreenPoint(target.transform.position);
			s_mouseHeld = true;
			collider.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
			Engine.RunFrame();
			s_mouseHeld = false;
			collider.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
			return true;
		}

		internal static void BeginFrame()
		{
			s_keysDown.Clear();
			s_keysDown.UnionWith(s_keysQueued);
			s_keysQueued.Clear();
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_keysDown.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return button == 0 && s_mouseHeld;
		}
	}

	public struct Touch
	{
		public Vector2 position;
		public TouchPhase phase;
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Ended
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Return = 13,
		Escape = 27,
		Space = 32
	}
}
