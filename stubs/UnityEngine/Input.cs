// Stand-in for the Unity engine: input state set from outside (keys, mouse buttons and position, axes, a pad's buttons and axes), the cursor, layers and the pointed collider of Physics.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Clear = 12,
		Return = 13,
		Pause = 19,
		Escape = 27,
		Space = 32,
		Exclaim = 33,
		DoubleQuote = 34,
		Hash = 35,
		Dollar = 36,
		Ampersand = 38,
		Quote = 39,
		LeftParen = 40,
		RightParen = 41,
		Asterisk = 42,
		Plus = 43,
		Comma = 44,
		Minus = 45,
		Period = 46,
		Slash = 47,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		Colon = 58,
		Semicolon = 59,
		Less = 60,
		Equals = 61,
		Greater = 62,
		Question = 63,
		At = 64,
		LeftBracket = 91,
		Backslash = 92,
		RightBracket = 93,
		Caret = 94,
		Underscore = 95,
		BackQuote = 96,
		A = 97,
		B = 98,
		C = 99,
		D = 100,
		E = 101,
		F = 102,
		G = 103,
		H = 104,
		I = 105,
		J = 106,
		K = 107,
		L = 108,
		M = 109,
		N = 110,
		O = 111,
		P = 112,
		Q = 113,
		R = 114,
		S = 115,
		T = 116,
		U = 117,
		V = 118,
		W = 119,
		X = 120,
		Y = 121,
		Z = 122,
		Delete = 127,
		Keypad0 = 256,
		Keypad1 = 257,
		Keypad2 = 258,
		Keypad3 = 259,
		Keypad4 = 260,
		Keypad5 = 261,
		Keypad6 = 262,
		Keypad7 = 263,
		Keypad8 = 264,
		Keypad9 = 265,
		KeypadPeriod = 266,
		KeypadDivide = 267,
		KeypadMultiply = 268,
		KeypadMinus = 269,
		KeypadPlus = 270,
		KeypadEnter = 271,
		KeypadEquals = 272,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Insert = 277,
		Home = 278,
		End = 279,
		PageUp = 280,
		PageDown = 281,
		F1 = 282,
		F2 = 283,
		F3 = 284,
		F4 = 285,
		F5 = 286,
		F6 = 287,
		F7 = 288,
		F8 = 289,
		F9 = 290,
		F10 = 291,
		F11 = 292,
		F12 = 293,
		F13 = 294,
		F14 = 295,
		F15 = 296,
		Numlock = 300,
		CapsLock = 301,
		ScrollLock = 302,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		RightCommand = 309,
		LeftCommand = 310,
		LeftWindows = 311,
		RightWindows = 312,
		AltGr = 313,
		Help = 315,
		Print = 316,
		SysReq = 317,
		Break = 318,
		Menu = 319,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325,
		Mouse3 = 326,
		Mouse4 = 327,
		Mouse5 = 328,
		Mouse6 = 329,
		JoystickButton0 = 330,
		JoystickButton1 = 331,
		JoystickButton2 = 332,
		JoystickButton3 = 333,
		JoystickButton4 = 334,
		JoystickButton5 = 335,
		JoystickButton6 = 336,
		JoystickButton7 = 337,
		JoystickButton8 = 338,
		JoystickButton9 = 339,
		JoystickButton10 = 340,
		JoystickButton11 = 341,
		JoystickButton12 = 342,
		JoystickButton13 = 343,
		JoystickButton14 = 344,
		JoystickButton15 = 345,
		JoystickButton16 = 346,
		JoystickButton17 = 347,
		JoystickButton18 = 348,
		JoystickButton19 = 349,
		Joystick1Button0 = 350,
		Joystick1Button1 = 351,
		Joystick1Button2 = 352,
		Joystick1Button3 = 353,
		Joystick1Button4 = 354,
		Joystick1Button5 = 355,
		Joystick1Button6 = 356,
		Joystick1Button7 = 357,
		Joystick1Button8 = 358,
		Joystick1Button9 = 359,
		Joystick1Button10 = 360,
		Joystick1Button11 = 361,
		Joystick1Button12 = 362,
		Joystick1Button13 = 363,
		Joystick1Button14 = 364,
		Joystick1Button15 = 365,
		Joystick1Button16 = 366,
		Joystick1Button17 = 367,
		Joystick1Button18 = 368,
		Joystick1Button19 = 369
	}

	public class Input
	{
		internal static readonly Dictionary<string, float> wantedAxes = new Dictionary<string, float>();
		private static readonly HashSet<KeyCode> wanted = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();
		private static Dictionary<string, float> axes = new Dictionary<string, float>();
		private static Dictionary<string, float> lastAxes = new Dictionary<string, float>();
		private static Vector3 mouse = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
		// The project's input settings: virtual buttons read from a key (a pad's button), virtual axes read from a pad's axis (-1: inverted).
		internal static readonly Dictionary<string, KeyCode> buttons = new Dictionary<string, KeyCode>();
		internal static readonly Dictionary<string, KeyValuePair<string, float>> padAxes = new Dictionary<string, KeyValuePair<string, float>>();
		// The name the plugged pad reports, null while none is.
		internal static string pad;

		public static bool anyKeyDown { get { return Input.pressed.Count > 0; } }
		public static Vector3 mousePosition { get { return Input.mouse; } }

		public static float GetAxis(string axisName)
		{
			float value;
			KeyValuePair<string, float> padAxis;
			if (Input.padAxes.TryGetValue(axisName, out padAxis))
			{
				return Input.axes.TryGetValue(padAxis.Key, out value) ? value * padAxis.Value : 0f;
			}
			return Input.axes.TryGetValue(axisName, out value) ? value : 0f;
		}

		public static bool GetButton(string buttonName)
		{
			KeyCode key;
			return Input.buttons.TryGetValue(buttonName, out key) ? Input.GetKey(key) : Input.GetAxis(buttonName) != 0f;
		}

		public static bool GetButtonDown(string buttonName)
		{
			KeyCode key;
			float last;
			if (Input.buttons.TryGetValue(buttonName, out key))
			{
				return Input.GetKeyDown(key);
			}
			return Input.GetButton(buttonName) && (!Input.lastAxes.TryGetValue(buttonName, out last) || last == 0f);
		}

		public static bool GetButtonUp(string buttonName)
		{
			KeyCode key;
			float last;
			if (Input.buttons.TryGetValue(buttonName, out key))
			{
				return Input.GetKeyUp(key);
			}
			return !Input.GetButton(buttonName) && Input.lastAxes.TryGetValue(buttonName, out last) && last != 0f;
		}

		public static string[] GetJoystickNames()
		{
			return Input.pad == null ? new string[0] : new string[] { Input.pad };
		}

		public static bool GetKey(KeyCode key)
		{
			return Input.held.Contains(Input.PadButton(key));
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return Input.pressed.Contains(Input.PadButton(key));
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return Input.released.Contains(Input.PadButton(key));
		}

		// The one pad is joystick 1: its button N is JoystickButtonN (any joystick's) as well as Joystick1ButtonN.
		internal static KeyCode PadButton(KeyCode key)
		{
			return key >= KeyCode.Joystick1Button0 && key <= KeyCode.Joystick1Button19 ? key - KeyCode.Joystick1Button0 + KeyCode.JoystickButton0 : key;
		}

		// A pad plugged in under its name, or unplugged (null): its buttons and axes let go.
		internal static void Plug(string name)
		{
			Input.pad = name;
			if (name == null)
			{
				Input.wanted.RemoveWhere(key => key >= KeyCode.JoystickButton0 && key <= KeyCode.Joystick1Button19);
				foreach (KeyValuePair<string, float> axis in Input.padAxes.Values)
				{
					Input.wantedAxes.Remove(axis.Key);
				}
			}
		}

		public static bool GetMouseButton(int button)
		{
			return Input.held.Contains(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return Input.pressed.Contains(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return Input.released.Contains(KeyCode.Mouse0 + button);
		}

		internal static void Set(KeyCode key, bool down)
		{
			key = Input.PadButton(key);
			if (down)
			{
				Input.wanted.Add(key);
			}
			else
			{
				Input.wanted.Remove(key);
			}
		}

		// The mouse moves by (dx, dy) pixels, kept on the screen.
		internal static void MoveMouse(float dx, float dy)
		{
			Input.mouse = new Vector3(Mathf.Clamp(Input.mouse.x + dx, 0f, Screen.width), Mathf.Clamp(Input.mouse.y + dy, 0f, Screen.height), 0f);
		}

		internal static void NextFrame()
		{
			Input.pressed.Clear();
			Input.released.Clear();
			foreach (KeyCode key in Input.wanted)
			{
				if (Input.held.Add(key))
				{
					Input.pressed.Add(key);
				}
			}
			foreach (KeyCode key in new List<KeyCode>(Input.held))
			{
				if (!Input.wanted.Contains(key))
				{
					Input.held.Remove(key);
					Input.released.Add(key);
				}
			}
			Input.lastAxes = Input.axes;
			Input.axes = new Dictionary<string, float>(Input.wantedAxes);
		}
	}

	public enum CursorLockMode
	{
		Locked = 1,
		Confined = 2
	}

	public enum CursorMode
	{
		Auto = 0
	}

	public class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
	}

#pragma warning disable 649
	public struct LayerMask
	{
		private static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", string.Empty, "Water", "UI", string.Empty, string.Empty };
		private int mask;

		public static int NameToLayer(string layerName)
		{
			if (!LayerMask.layers.Contains(layerName))
			{
				LayerMask.layers.Add(layerName);
			}
			return LayerMask.layers.IndexOf(layerName);
		}

		public static implicit operator LayerMask(int value)
		{
			return new LayerMask { mask = value };
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask.mask;
		}
	}
#pragma warning restore 649

	public class Physics
	{
		internal static Collider pointed;

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
		{
			Collider target = Physics.pointed;
			if (target == null || !target.enabled || !PlayerLoop.Running(target.gameObject))
			{
				return new RaycastHit[0];
			}
			RaycastHit hit = new RaycastHit(target);
			hit.point = target.bounds.center;
			hit.distance = Vector3.Distance(ray.origin, hit.point);
			return new RaycastHit[] { hit };
		}
	}

	public struct RaycastHit
	{
		private Collider hitCollider;

		internal RaycastHit(Collider collider)
		{
			this.hitCollider = collider;
			this.point = Vector3.zero;
			this.distance = 0f;
		}

		public Collider collider { get { return this.hitCollider; } }
		public Vector3 point { get; set; }
		public float distance { get; set; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		public virtual Bounds bounds
		{
			get { return new Bounds(this.transform.position, Vector3.zero); }
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds
		{
			get { return new Bounds(this.transform.TransformPoint(this.center), Vector3.Scale(this.size, this.transform.lossyScale)); }
		}
	}

	public class Rigidbody : Component
	{
	}

	public class Collision
	{
		public Rigidbody rigidbody { get; }
	}
}
