// Stand-in for Unity 4's input part (Input, Touch, TouchPhase, KeyCode). There is no device: the host
// (player or tests) sets buttons, axes, keys, mouse and touches; nothing is pressed by default.
// "Down"/"Up" hold in the frames in which the state differs from the previous frame's.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { None = 0, Home = 278 }

	public struct Touch
	{
		public Touch(int fingerId, TouchPhase phase, Vector2 position) : this() { this.fingerId = fingerId; this.phase = phase; this.position = position; }
		public int fingerId { get; set; }
		public TouchPhase phase { get; set; }
		public Vector2 position { get; set; }
	}

	public static class Input
	{
		// A set of held names, with what was held during the previous frame.
		class Held<T>
		{
			HashSet<T> now = new HashSet<T>(), at_frame = new HashSet<T>(), prev = new HashSet<T>();
			public void Set(T k, bool on) { if (on) now.Add(k); else now.Remove(k); }
			public bool Get(T k) { return now.Contains(k); }
			public bool Down(T k) { return now.Contains(k) && !prev.Contains(k); }
			public bool Up(T k) { return !now.Contains(k) && prev.Contains(k); }
			public void Roll() { prev = at_frame; at_frame = new HashSet<T>(now); }
			public void Clear() { now.Clear(); at_frame.Clear(); prev.Clear(); }
		}

		static readonly Held<string> buttons = new Held<string>(), keys = new Held<string>();
		static readonly Held<int> mouse = new Held<int>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Touch[] touch_list = new Touch[0];

		public static bool simulateMouseWithTouches = true;
		public static Vector3 mousePosition { get; private set; }
		public static Touch[] touches { get { return (Touch[])touch_list.Clone(); } }
		public static int touchCount { get { return touch_list.Length; } }

		public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
		public static bool GetButton(string buttonName) { return buttons.Get(buttonName); }
		public static bool GetButtonDown(string buttonName) { return buttons.Down(buttonName); }
		public static bool GetButtonUp(string buttonName) { return buttons.Up(buttonName); }
		public static bool GetKey(string name) { return keys.Get(name.ToLowerInvariant()); }
		public static bool GetKeyDown(KeyCode key) { return keys.Down(KeyName(key)); }
		public static bool GetMouseButton(int button) { return mouse.Get(button); }
		public static bool GetMouseButtonDown(int button) { return mouse.Down(button); }
		public static bool GetMouseButtonUp(int button) { return mouse.Up(button); }

		// Host API.
		public static void SetButton(string name, bool pressed) { buttons.Set(name, pressed); }
		public static void SetAxis(string name, float value) { axes[name] = value; }
		public static void SetKeyCode(KeyCode key, bool pressed) { keys.Set(KeyName(key), pressed); }
		public static void SetMouseButton(int button, bool pressed) { mouse.Set(button, pressed); }
		public static void SetMousePosition(Vector3 position) { mousePosition = position; }
		public static void SetTouches(params Touch[] list) { touch_list = list ?? new Touch[0]; }

		static string KeyName(KeyCode key) { return key.ToString().ToLowerInvariant(); }

		// Called by the frame loop at the start of each frame.
		internal static void BeginFrame() { buttons.Roll(); keys.Roll(); mouse.Roll(); }

		internal static void Reset()
		{
			buttons.Clear(); keys.Clear(); mouse.Clear(); axes.Clear();
			touch_list = new Touch[0];
			mousePosition = Vector3.zero;
			simulateMouseWithTouches = true;
		}
	}
}
