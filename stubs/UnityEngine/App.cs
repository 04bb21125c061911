// Stand-in for the Unity engine (not Unity itself): application, time, screen, input, prefs, resources and logging.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, WindowsWebPlayer = 5, LinuxPlayer = 13 }
	public enum SystemLanguage { English = 10 }
	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public static class Application
	{
		public static string absoluteURL = "";
		public static string dataPath = ".";
		public static bool isEditor = false, isWebPlayer = false, genuine = true, genuineCheckAvailable = false, webSecurityEnabled = false, runInBackground;
		public static int loadedLevel = 0;
		public static string loadedLevelName = "";
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static string unityVersion = "4.6.0f3";
		/// <summary>What the hosting page would receive, one line a call.</summary>
		public static void ExternalCall(string fn, params object[] args)
		{
			// Unity calls the named JavaScript function in the hosting web page; this stub only
			// prints the call to the console.
			Console.WriteLine("[page] ExternalCall " + fn + "(" + string.Join(", ", Array.ConvertAll(args, a => "\"" + a + "\"")) + ")");
		}
		public static void ExternalEval(string script) { Console.WriteLine("[page] ExternalEval " + script); }
		public static void OpenURL(string url) { Console.WriteLine("[page] OpenURL " + url); }
		/// <summary>
		/// Unity loads the named scene on top of the current one; this stub loads nothing and only
		/// logs.
		/// </summary>
		public static void LoadLevelAdditive(string name) { Debug.Log("LoadLevelAdditive " + name + ": no scenes in the stand-in"); }
	}

	public static class Debug
	{
		public static void Log(object o) { Console.WriteLine(o); }
		public static void LogWarning(object o) { Console.WriteLine("Warning: " + o); }
		public static void LogError(object o) { Console.WriteLine("Error: " + o); }
		public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
	}

	public static class Time
	{
		/// <summary>Every frame lasts the same, so runs repeat exactly.</summary>
		public const float STEP = 1f / 30f;
		public static float time, deltaTime, realtimeSinceStartup, timeSinceLevelLoad;
		public static int frameCount;
		internal static void reset() { time = deltaTime = realtimeSinceStartup = timeSinceLevelLoad = 0; frameCount = 0; }
		internal static void advance()
		{
			frameCount++;
			deltaTime = STEP;
			// Unity's realtimeSinceStartup follows the wall clock, but here every time value is
			// frameCount times STEP, so after frame 3 each one is 0.1 seconds.
			time = realtimeSinceStartup = timeSinceLevelLoad = frameCount * STEP;
		}
	}

	public struct Resolution
	{
		public int width, height, refreshRate;
	}

	public static class Screen
	{
		public static int width = 1024, height = 768;
		public static bool fullScreen, showCursor = true;
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
		/// <summary>
		/// Unity changes the display mode; this stub only records the numbers that Screen then
		/// reports.
		/// </summary>
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, BackQuote = 96,
		A = 97, D = 100, F = 102, H = 104, L = 108, M = 109, O = 111, P = 112, R = 114, S = 115, U = 117, X = 120,
		UpArrow = 273, DownArrow = 274, PageUp = 280, PageDown = 281,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		LeftCommand = 310, RightCommand = 309,
	}

	public static class Input
	{
		/// <summary>Mouse position in screen pixels, y up, as Unity gives it.</summary>
		public static Vector3 mousePosition;
		static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static bool[] mouse = new bool[3], mouse_down = new bool[3], mouse_up = new bool[3];
		internal static Vector2 gui_mouse { get { return new Vector2(mousePosition.x, Screen.height - mousePosition.y); } }

		internal static void reset()
		{
			held.Clear(); down.Clear(); up.Clear(); mousePosition = Vector3.zero;
			mouse = new bool[3]; mouse_down = new bool[3]; mouse_up = new bool[3];
		}
		/// <summary>The player presses or releases a key; Down/Up hold for the next frame.</summary>
		public static void set_key(KeyCode k, bool pressed)
		{
			if (pressed) { held.Add(k); down.Add(k); } else { held.Remove(k); up.Add(k); }
		}
		public static void set_mouse_button(int b, bool pressed)
		{
			mouse[b] = pressed;
			if (pressed) mouse_down[b] = true; else mouse_up[b] = true;
		}
		internal static void end_frame()
		{
			down.Clear(); up.Clear();
			mouse_down = new bool[3]; mouse_up = new bool[3];
		}

		public static bool GetKey(KeyCode k) { return held.Contains(k); }
		public static bool GetKeyDown(KeyCode k) { return down.Contains(k); }
		public static bool GetKeyUp(KeyCode k) { return up.Contains(k); }
		public static bool GetMouseButton(int b) { return mouse[b]; }
		public static bool GetMouseButtonDown(int b) { return mouse_down[b]; }
		public static bool GetMouseButtonUp(int b) { return mouse_up[b]; }
		/// <summary>The player has no wheel or mouse-move axes: always 0.</summary>
		public static float GetAxis(string name) { return 0f; }
	}

	/// <summary>Prefs kept in a plain key=value file that the player names.</summary>
	public static class PlayerPrefs
	{
		static string file;
		static Dictionary<string, string> values = new Dictionary<string, string>();

		public static void use_file(string path)
		{
			file = path;
			values.Clear();
			if (path == null || !File.Exists(path)) return;
			foreach (string line in File.ReadAllLines(path))
			{
				int i = line.IndexOf('=');
				if (i > 0) values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
			}
		}
		public static void Save()
		{
			if (file == null) return;
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in values) lines.Add(Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value));
			File.WriteAllLines(file, lines.ToArray());
		}
		/// <summary>
		/// Each change rewrites the whole file at once, whereas Unity keeps changes in memory until
		/// PlayerPrefs.Save or quit and stores them in the platform's own place rather than in a
		/// named file.
		/// </summary>
		static void set(string k, string v) { values[k] = v; Save(); }
		public static void DeleteKey(string k) { values.Remove(k); Save(); }
		public static void DeleteAll() { values.Clear(); Save(); }
		public static void SetString(string k, string v) { set(k, v ?? ""); }
		public static void SetInt(string k, int v) { set(k, v.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string k, float v) { set(k, v.ToString("R", CultureInfo.InvariantCulture)); }
		public static string GetString(string k) { return GetString(k, ""); }
		public static string GetString(string k, string def) { string v; return values.TryGetValue(k, out v) ? v : def; }
		public static int GetInt(string k) { return GetInt(k, 0); }
		public static int GetInt(string k, int def) { string v; int r; return values.TryGetValue(k, out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out r) ? r : def; }
		public static float GetFloat(string k) { return GetFloat(k, 0f); }
		public static float GetFloat(string k, float def) { string v; float r; return values.TryGetValue(k, out v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out r) ? r : def; }
	}

	/// <summary>Loads from the folder src/Resources (or the one the player names): text as .txt, pictures as .png, fonts and sounds as placeholder files.</summary>
	public static class Resources
	{
		public static string folder = "Resources";

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type type)
		{
			string dir = Path.GetDirectoryName(Path.Combine(folder, path)), stem = Path.GetFileName(path);
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir, stem + ".*"))
			{
				Object o = from_file(f, stem, type);
				if (o != null) return o;
			}
			return null;
		}

		internal static Object from_file(string f, string name, Type type)
		{
			string ext = Path.GetExtension(f).ToLowerInvariant();
			byte[] data = File.ReadAllBytes(f);
			Object o = null;
			if (ext == ".png") { Texture2D t = new Texture2D(1, 1); t.LoadImage(data); o = t; }
			else if (ext == ".ttf" || ext == ".otf" || ext == ".fontsettings") o = new Font();
			else if (ext == ".wav" || ext == ".ogg" || ext == ".mp3") o = new AudioClip();
			else if (ext == ".txt" || ext == ".bytes" || ext == ".xml" || ext == ".json") o = new TextAsset(name, data);
			if (o == null || !type.IsInstanceOfType(o)) return null;
			o.name = name;
			return o;
		}
	}

	public static class SystemInfo
	{
		public static string deviceModel = "stand-in", deviceName = "stand-in", deviceUniqueIdentifier = "0000000000000000";
		public static DeviceType deviceType = DeviceType.Desktop;
		public static string graphicsDeviceName = "none", graphicsDeviceVendor = "none", graphicsDeviceVersion = "none";
		public static int graphicsDeviceID, graphicsDeviceVendorID, graphicsMemorySize, graphicsShaderLevel = 30, maxTextureSize = 4096;
		public static string operatingSystem = Environment.OSVersion.ToString(), processorType = "stand-in";
		public static int processorCount = Environment.ProcessorCount, supportedRenderTargetCount = 1, systemMemorySize = 1024;
		public static bool supportsAccelerometer, supportsComputeShaders, supportsGyroscope, supportsImageEffects, supportsLocationService,
			supportsRenderTextures, supportsShadows, supportsVibration;
	}
}
