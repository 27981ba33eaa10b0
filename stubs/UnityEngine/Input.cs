// Stand-in for the Unity engine (UnityEngine), not the engine itself: Input (set by the host frame by frame), KeyCode, Touch.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Input the host sets frame by frame; this stub has only these key codes, never reports a
	/// touch (touchCount stays 0), and knows only the button "Fire1", the left mouse button, where
	/// Unity throws for a button name that is not set up.
	/// </summary>
	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Menu = 319, Mouse0 = 323 }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position { get; }
		public TouchPhase phase { get; }
	}

	/// <summary>
	/// The host sets the state for the coming frame (Engine.SetMouse, Engine.SetKey); Down and Up
	/// are true in the frame the state changed. "Fire1" is the left mouse button.
	/// </summary>
	public static class Input
	{
		private static readonly bool[] s_mouse = new bool[3], s_mousePrev = new bool[3], s_mouseNext = new bool[3];
		private static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_keysPrev = new HashSet<KeyCode>(), s_keysNext = new HashSet<KeyCode>();
		private static readonly Touch[] s_touches = new Touch[0];
		internal static Vector3 s_mousePositionNext;

		public static Vector3 mousePosition { get; private set; }
		public static bool simulateMouseWithTouches { get; set; }

		public static bool GetMouseButton(int button) { return s_mouse[button]; }
		public static bool GetMouseButtonDown(int button) { return s_mouse[button] && !s_mousePrev[button]; }
		public static bool GetMouseButtonUp(int button) { return !s_mouse[button] && s_mousePrev[button]; }

		public static bool GetKeyUp(KeyCode key) { return !s_keys.Contains(key) && s_keysPrev.Contains(key); }

		public static bool GetButton(string buttonName) { return buttonName == "Fire1" && GetMouseButton(0); }
		public static bool GetButtonDown(string buttonName) { return buttonName == "Fire1" && GetMouseButtonDown(0); }

		public static int touchCount { get { return s_touches.Length; } }
		public static Touch GetTouch(int index) { return s_touches[index]; }

		internal static void SetMouseButton(int button, bool down) { s_mouseNext[button] = down; }
		internal static void SetKey(KeyCode key, bool down)
		{
			if (down) s_keysNext.Add(key);
			else s_keysNext.Remove(key);
		}

		internal static void BeginFrame()
		{
			mousePosition = s_mousePositionNext;
			for (int i = 0; i < 3; i++) s_mouse[i] = s_mouseNext[i];
			s_keys.Clear();
			s_keys.UnionWith(s_keysNext);
		}

		internal static void EndFrame()
		{
			for (int i = 0; i < 3; i++) s_mousePrev[i] = s_mouse[i];
			s_keysPrev.Clear();
			s_keysPrev.UnionWith(s_keys);
		}

		internal static void Reset()
		{
			for (int i = 0; i < 3; i++) s_mouse[i] = s_mousePrev[i] = s_mouseNext[i] = false;
			s_keys.Clear();
			s_keysPrev.Clear();
			s_keysNext.Clear();
			s_mousePositionNext = Vector3.zero;
			mousePosition = Vector3.zero;
		}
	}
}
