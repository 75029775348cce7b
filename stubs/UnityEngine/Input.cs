// Stand-in for Unity's UnityEngine.Input (engine not rebuilt): touches, mouse, keys, buttons, axes and sensors set by the host; Down/Up compare frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public partial struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public partial class Gyroscope
	{
		public bool enabled { get; set; }
		public Quaternion attitude { get; set; } = Quaternion.identity;
	}

	public static partial class Input
	{
		// live state written by the host; "cur"/"prev" are the snapshots of this frame and the previous one
		static readonly HashSet<string> liveKeys = new HashSet<string>(), curKeys = new HashSet<string>(), prevKeys = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Touch[] liveTouches = new Touch[0];
		static int lastFrame = -1;

		public static Vector3 mousePosition { get; private set; }
		/// <summary>
		/// A fixed default the host can overwrite; Unity's acceleration is read-only and comes from
		/// the sensor.
		/// </summary>
		public static Vector3 acceleration { get; set; } = new Vector3(0f, -1f, 0f);
		public static Gyroscope gyro { get; } = new Gyroscope();

		// host API
		public static void SetTouches(params Touch[] touches) { liveTouches = touches ?? new Touch[0]; }
		public static void SetButton(string name, bool down) { Set("b:" + name, down); }
		public static void SetAxis(string name, float value) { axes[name] = value; }
		public static void SetKey(KeyCode key, bool down) { Set("k:" + key, down); }
		public static void SetMouseButton(int button, bool down) { Set("m:" + button, down); }
		public static void SetMouse(Vector3 position, bool down) { mousePosition = position; SetMouseButton(0, down); }

		static void Set(string id, bool down) { if (down) liveKeys.Add(id); else liveKeys.Remove(id); }

		static void Advance()
		{
			prevKeys.Clear();
			prevKeys.UnionWith(curKeys);
			curKeys.Clear();
			curKeys.UnionWith(liveKeys);
		}

		static void Sync()
		{
			int f = EngineHost.frameCount;
			if (f != lastFrame) { lastFrame = f; Advance(); }
		}

		static bool Held(string id) { Sync(); return curKeys.Contains(id); }
		static bool Down(string id) { Sync(); return curKeys.Contains(id) && !prevKeys.Contains(id); }
		static bool Up(string id) { Sync(); return !curKeys.Contains(id) && prevKeys.Contains(id); }

		/// <summary>
		/// Touches are the host's live list, not a per-frame snapshot like keys, and their phases
		/// never advance by themselves, unlike Unity, which moves each touch on to Ended.
		/// </summary>
		public static int touchCount => liveTouches.Length;
		public static Touch[] touches => (Touch[])liveTouches.Clone();
		public static Touch GetTouch(int index) => liveTouches[index];

		public static bool GetMouseButton(int button) => Held("m:" + button);
		public static bool GetMouseButtonUp(int button) => Up("m:" + button);

		/// <summary>
		/// An unknown axis reads 0 and values get no smoothing; Unity throws for an axis missing
		/// from its input settings and smooths keyboard axes.
		/// </summary>
		public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
		public static bool GetButton(string buttonName) => Held("b:" + buttonName);
		public static bool GetButtonDown(string buttonName) => Down("b:" + buttonName);
		public static bool GetButtonUp(string buttonName) => Up("b:" + buttonName);

		public static bool GetKeyDown(KeyCode key) => Down(KeyId(key));

		// the gamepads connected to the phone: none unless env UNITY_GAMEPAD names them (comma list)
		public static string[] GetJoystickNames() => (Environment.GetEnvironmentVariable("UNITY_GAMEPAD") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);

		// mouse keycodes share the mouse button state, as in Unity
		static string KeyId(KeyCode key) => key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6 ? "m:" + (key - KeyCode.Mouse0) : "k:" + key;
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Menu = 319,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
		JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11,
		JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17,
		JoystickButton18, JoystickButton19
	}
}
