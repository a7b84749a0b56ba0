// Stand-in for UnityEngine.Input: the pointer, touches and keys that the player or a test sends in, one frame at a time.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_keysQueued = new HashSet<KeyCode>();
		private static bool s_mouseHeld;
		private static Collider s_pressed;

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

		// A press on a world object: the pointer goes down at its screen point over the collider in its parents, which gets
		// OnMouseDown, and stays held, following mousePosition, until Release. False when no collider or camera is there.
		public static bool Press(GameObject target)
		{
			Collider collider = target.GetComponentInParent<Collider>();
			if (collider == null || Camera.main == null)
			{
				return false;
			}
			mousePosition = Camera.main.WorldToScreenPoint(target.transform.position);
			s_mouseHeld = true;
			s_pressed = collider;
			collider.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
			return true;
		}

		// The held pointer lifts; the collider it went down on gets OnMouseUp.
		public static void Release()
		{
			s_mouseHeld = false;
			if (s_pressed != null)
			{
				s_pressed.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
			}
			s_pressed = null;
		}

		// A tap on a world object: a press held for one frame, then released.
		public static bool Tap(GameObject target)
		{
			if (!Press(target))
			{
				return false;
			}
			Engine.RunFrame();
			Release();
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
