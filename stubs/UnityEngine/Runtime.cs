// Part of the Unity engine stand-in: Time, Input, Debug, Resources, PlayerPrefs, Application, Screen, SystemInfo.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
	public enum SystemLanguage { Czech, Dutch, English, French, German, Polish, Portuguese, Russian, Spanish, Unknown }
	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276 }

	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

		internal static void NextFrame()
		{
			float now = realtimeSinceStartup;
			deltaTime = now - time;
			time = now;
			frameCount++;
		}
	}

	// Events the host queues count during the next frame only.
	public static class Input
	{
		internal static readonly HashSet<string> next = new HashSet<string>();
		static readonly HashSet<string> now = new HashSet<string>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; internal set; }
		/// <summary>
		/// Always false in this stub. Unity reports true for as long as the button is held.
		/// </summary>
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return now.Contains("mouse" + button); }
		public static bool GetButtonUp(string name) { return now.Contains("button" + name); }
		public static float GetAxis(string name) { return axes.TryGetValue(name, out float v) ? v : 0f; }
		/// <summary>
		/// GetKey reads the same one-frame events as GetKeyUp, so it is true only in the frame a
		/// queued key event counts. In Unity it stays true while the key is held.
		/// </summary>
		public static bool GetKey(KeyCode key) { return now.Contains("key" + key); }
		public static bool GetKeyUp(KeyCode key) { return now.Contains("key" + key); }

		internal static void NextFrame()
		{
			now.Clear();
			now.UnionWith(next);
			next.Clear();
		}

		internal static void Reset()
		{
			now.Clear();
			next.Clear();
			axes.Clear();
			mousePosition = Vector3.zero;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Host.Output(Convert.ToString(message)); }
		public static void LogWarning(object message) { Host.Output("Warning: " + message); }
		public static void LogError(object message) { Host.Output("Error: " + message); }
		public static void LogException(Exception exception) { Host.Output("Exception: " + exception); }
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		internal static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		// A registered prefab, else a blank stand-in for missing art (an empty prefab, sprite, clip, material, ...).
		public static Object Load(string path, Type type)
		{
			if (prefabs.TryGetValue(path, out GameObject prefab))
			{
				if (type.IsInstanceOfType(prefab)) return prefab;
				Component c = typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : null;
				if (c != null) return c;
			}
			string key = type.FullName + ":" + path;
			if (placeholders.TryGetValue(key, out Object o) && o) return o;
			if (type == typeof(Object) || typeof(GameObject) == type || typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = new GameObject(path) { isPrefab = true };
				o = typeof(Component).IsAssignableFrom(type) ? (Object)go.AddComponent(type) : go;
			}
			else
			{
				o = (Object)Activator.CreateInstance(type, true);
				o.name = path;
			}
			return placeholders[key] = o;
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> data;

		static Dictionary<string, string> Data
		{
			get
			{
				if (data == null)
				{
					data = new Dictionary<string, string>();
					if (File.Exists(Host.PlayerPrefsFile))
						data = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Host.PlayerPrefsFile)) ?? data;
				}
				return data;
			}
		}

		internal static void Forget() { data = null; }
		public static bool HasKey(string key) { return Data.ContainsKey(key); }
		public static string GetString(string key) { return Data.TryGetValue(key, out string v) ? v : ""; }
		public static void SetString(string key, string value) { Data[key] = value; }

		public static void Save()
		{
			string dir = Path.GetDirectoryName(Path.GetFullPath(Host.PlayerPrefsFile));
			Directory.CreateDirectory(dir);
			File.WriteAllText(Host.PlayerPrefsFile, JsonSerializer.Serialize(Data));
		}
	}

	public static class Application
	{
		public static int targetFrameRate { get; set; } = -1;
		public static RuntimePlatform platform { get { return Enum.Parse<RuntimePlatform>(Host.Platform); } }
		/// <summary>
		/// Fixed to English here. Unity reports the device's language.
		/// </summary>
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

		public static void ExternalEval(string script)
		{
			if (Host.ExternalEval != null) Host.ExternalEval(script);
		}

		public static void OpenURL(string url)
		{
			Host.OpenedUrls.Add(url);
			Host.Output("OpenURL " + url);
		}

		/// <summary>
		/// Only prints a line here. Unity's Quit closes a running player.
		/// </summary>
		public static void Quit() { Host.Output("Quit"); }
	}

	public static class Screen
	{
		/// <summary>
		/// Screen size is fixed at 1280 by 720 here. Unity reports the actual window or display
		/// size.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return Host.DeviceId; } }
	}
}
