// Stand-in for the Unity engine: Time, Input, Screen, Application, Debug, PlayerPrefs, SceneManager and the attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static partial class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }

		internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0f; timeScale = 1f; frameCount = 0; }
		/// <summary>
		/// Here realtimeSinceStartup advances by the given step like the other clocks, where Unity
		/// reads it from the real clock whatever the frame rate.
		/// </summary>
		internal static void Advance(float dt)
		{
			unscaledDeltaTime = dt;
			deltaTime = dt * timeScale;
			unscaledTime += dt;
			realtimeSinceStartup += dt;
			time += deltaTime;
			frameCount++;
		}
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static partial class Input
	{
		internal static Vector3 s_mouse;
		internal static float s_wheelNext;
		static float s_wheel;
		static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
		static readonly List<(KeyCode key, bool down)> s_pending = new List<(KeyCode, bool)>();

		static readonly List<(Vector2 pos, bool down)> s_touchPending = new List<(Vector2, bool)>();
		static Touch s_touch;
		static bool s_touching;

		internal static void Reset() { s_mouse = Vector3.zero; s_wheel = s_wheelNext = 0f; s_held.Clear(); s_down.Clear(); s_up.Clear(); s_pending.Clear(); s_touchPending.Clear(); s_touching = false; }
		internal static void SetButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
		internal static void SetKey(KeyCode key, bool down) => s_pending.Add((key, down));
		/// <summary>One finger; as in Unity, the mouse follows it (position and left button).</summary>
		internal static void SetTouch(Vector2 pos, bool down) { s_touchPending.Add((pos, down)); SetButton(0, down); }
		internal static void BeginFrame()
		{
			s_down.Clear(); s_up.Clear();
			s_wheel = s_wheelNext; s_wheelNext = 0f;
			// one change of each key a frame, so a press and a release given together span two frames
			var done = new HashSet<KeyCode>();
			foreach (var p in s_pending.ToList())
			{
				if (!done.Add(p.key)) continue;
				s_pending.Remove(p);
				if (p.down) { if (s_held.Add(p.key)) s_down.Add(p.key); }
				else if (s_held.Remove(p.key)) s_up.Add(p.key);
			}
			// the finger, one change a frame too: Began, Stationary (Moved when set down again elsewhere), Ended
			if (s_touching && s_touch.phase == TouchPhase.Ended) s_touching = false;
			else if (s_touching) s_touch.phase = TouchPhase.Stationary;
			if (s_touchPending.Count > 0)
			{
				var (pos, down) = s_touchPending[0];
				s_touchPending.RemoveAt(0);
				if (down) { s_touch = new Touch { position = pos, phase = s_touching ? TouchPhase.Moved : TouchPhase.Began }; s_touching = true; s_mouse = pos; }
				else if (s_touching) s_touch.phase = TouchPhase.Ended;
			}
		}

		public static Vector3 mousePosition => s_mouse;
		public static bool GetMouseButtonDown(int button) => s_down.Contains(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => s_up.Contains(KeyCode.Mouse0 + button);
		public static bool GetKey(KeyCode key) => s_held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);
		public static bool GetKey(string name) => GetKey(Parse(name));
		public static bool GetKeyDown(string name) => GetKeyDown(Parse(name));
		public static bool GetKeyUp(string name) => GetKeyUp(Parse(name));
		/// <summary>
		/// A name that matches no KeyCode member once spaces are removed, ignoring case, gives None
		/// and so false here, where Unity throws an ArgumentException; Unity names such as "up" or
		/// "[1]" therefore also read as None.
		/// </summary>
		static KeyCode Parse(string name) => Enum.TryParse(name.Replace(" ", ""), true, out KeyCode k) ? k : KeyCode.None;
		public static bool anyKeyDown => s_down.Count > 0;
		/// <summary>
		/// Only the scroll wheel axis has a value here and any other name gives 0, where Unity
		/// reads configured axes such as "Horizontal" and throws an ArgumentException for a name
		/// that is not set up.
		/// </summary>
		public static float GetAxis(string name) => name == "Mouse ScrollWheel" ? s_wheel : 0f;
		public static int touchCount => s_touching ? 1 : 0;
		public static Touch GetTouch(int index) => index < touchCount ? s_touch : throw new ArgumentException("Index out of bounds.");
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadEnter = 271,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
	}
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5 }
	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static partial class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen { get; set; }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		/// <summary>
		/// Unity reports the monitor's mode here; this stub gives the window size at a fixed 60 Hz.
		/// </summary>
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
		/// <summary>A desktop screen has no cut-outs: the whole screen.</summary>
		public static Rect safeArea => new Rect(0, 0, width, height);
		internal static void SetSize(int w, int h) { width = w; height = h; }
		/// <summary>
		/// The new size applies at once here, where Unity applies it when the current frame ends.
		/// </summary>
		public static void SetResolution(int w, int h, bool fullscreen) { SetSize(w, h); fullScreen = fullscreen; }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static partial class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		public static bool isPlaying => true;
		/// <summary>
		/// Platform, version and identifier are fixed values in this stub, where Unity reports the
		/// running platform and the project's player settings.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static string version => "1.0";
		public static string identifier => "quavoto.player";
		public static string persistentDataPath => Path.Combine(EngineHost.DataRoot, "persistent");
		public static string temporaryCachePath => Path.Combine(EngineHost.DataRoot, "cache");
		/// <summary>The stand-in has no browser: it prints the address.</summary>
		public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
		public static void Quit() => EngineHost.QuitRequested = true;
		internal static void Log(string message, string stack, LogType type)
		{
			logMessageReceived?.Invoke(message, stack, type);
			logMessageReceivedThreaded?.Invoke(message, stack, type);
		}
	}

	public static partial class Debug
	{
		public static bool isDebugBuild => EngineHost.DebugBuild;
		/// <summary>Log output goes to standard error, so the player's replies stay alone on standard output.</summary>
		public static bool Quiet { get; set; }
		static void Write(LogType type, object message)
		{
			var text = message?.ToString() ?? "Null";
			if (!Quiet)
				Console.Error.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
			// The stack trace is passed empty here, where Unity passes the stack of the logging
			// call.
			Application.Log(text, "", type);
		}
		public static void Log(object message) => Write(LogType.Log, message);
		public static void Log(object message, Object context) => Write(LogType.Log, message);
		public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
		public static void LogWarning(object message) => Write(LogType.Warning, message);
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
		public static void LogError(object message) => Write(LogType.Error, message);
		public static void LogError(object message, Object context) => Write(LogType.Error, message);
		public static void LogException(Exception e) => Write(LogType.Exception, e);
		public static void LogException(Exception e, Object context) => Write(LogType.Exception, e);
		public static void Assert(bool condition, object message = null) { if (!condition) Write(LogType.Assert, message ?? "Assertion failed"); }
	}

	/// <summary>Key-value settings kept in memory and written to persistentDataPath by Save().</summary>
	public static partial class PlayerPrefs
	{
		static Dictionary<string, object> s_values;
		/// <summary>
		/// Unity keeps these values in a platform store such as the registry, not in a JSON file
		/// under persistentDataPath.
		/// </summary>
		static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");
		static Dictionary<string, object> Values
		{
			get
			{
				if (s_values != null)
					return s_values;
				s_values = new Dictionary<string, object>();
				if (File.Exists(FilePath))
				{
					var data = LitJson.JsonMapper.ToObject(File.ReadAllText(FilePath));
					foreach (var k in data.Keys)
					{
						var v = data[k];
						s_values[k] = v.IsInt ? (object)(int)v : v.IsDouble ? (object)(float)(double)v : (string)v;
					}
				}
				return s_values;
			}
		}
		internal static void Reset() { s_values = null; }
		public static bool HasKey(string key) => Values.ContainsKey(key);
		public static int GetInt(string key, int def = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : def;
		public static float GetFloat(string key, float def = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : def;
		public static string GetString(string key, string def = "") => Values.TryGetValue(key, out var v) && v is string s ? s : def;
		public static void SetInt(string key, int value) => Values[key] = value;
		public static void SetFloat(string key, float value) => Values[key] = value;
		public static void SetString(string key, string value) => Values[key] = value;
		public static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			var w = new LitJson.JsonData();
			w.SetJsonType(LitJson.JsonType.Object);
			foreach (var p in Values)
				w[p.Key] = p.Value is int i ? new LitJson.JsonData(i) : p.Value is float f ? new LitJson.JsonData((double)f) : new LitJson.JsonData((string)p.Value);
			File.WriteAllText(FilePath, w.ToJson());
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class HideInInspector : Attribute { }
	/// <summary>
	/// Header, Tooltip, Space, Range, TextArea and Multiline drop their arguments here, where Unity
	/// keeps them in public fields such as header, or min and max.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
	[AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int min, int max) { } }
	[AttributeUsage(AttributeTargets.Field)] public class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } public RequireComponent(Type a, Type b) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } public string fileName { get; set; } public int order { get; set; } }
	[AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
	[AttributeUsage(AttributeTargets.Method)] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }
	public struct Scene
	{
		public string name { get; internal set; }
	}
	public static partial class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		/// <summary>
		/// The mode reported is always Single here, where Unity reports the mode the scene was
		/// loaded with.
		/// </summary>
		internal static void RaiseLoaded(string name) => sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single);
		/// <summary>Runs the builder the host registered for that name, after destroying what was not kept.</summary>
		public static void LoadScene(string name) => EngineHost.LoadScene(name);
		/// <summary>
		/// The mode is ignored: an additive load replaces the scene like a single one, where Unity
		/// keeps the scenes already loaded.
		/// </summary>
		public static void LoadScene(string name, LoadSceneMode mode) => EngineHost.LoadScene(name);
		/// <summary>
		/// The scene is loaded before this returns, where Unity loads it over later frames.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string name) { EngineHost.LoadScene(name); return new AsyncOperation(); }
		public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode) => LoadSceneAsync(name);
		public static Scene GetActiveScene() => new Scene { name = EngineHost.CurrentScene };
	}
}
