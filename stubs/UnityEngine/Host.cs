// Part of the Unity engine stand-in: the host's side, which runs frames and feeds input (used by the start program and the tests).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
	public static class Host
	{
		static readonly List<KeyValuePair<Collider, string>> mouseEvents = new List<KeyValuePair<Collider, string>>();
		static string prefsFile, deviceId, platform;

		public static Action<string> ExternalEval;
		public static Action<string> Output = Console.WriteLine;
		public static readonly List<string> OpenedUrls = new List<string>();

		public static string PlayerPrefsFile
		{
			get { return prefsFile ?? (prefsFile = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-client-playerprefs.json")); }
			set { prefsFile = value; PlayerPrefs.Forget(); }
		}

		public static string DeviceId
		{
			get { return deviceId ?? (deviceId = Environment.GetEnvironmentVariable("DEVICE_ID") ?? Hash(Environment.MachineName + "/" + Environment.UserName)); }
			set { deviceId = value; }
		}

		public static string Platform
		{
			get { return platform ?? (platform = Environment.GetEnvironmentVariable("PLATFORM") ?? "LinuxPlayer"); }
			set { platform = value; }
		}

		static string Hash(string s)
		{
			using (var sha = System.Security.Cryptography.SHA1.Create())
				return string.Concat(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));
		}

		public static void Frame()
		{
			Time.NextFrame();
			Input.NextFrame();
			List<KeyValuePair<Collider, string>> events = mouseEvents.ToList();
			mouseEvents.Clear();
			Engine.RunFrame(events);
		}

		public static void Run(float seconds)
		{
			RunUntil(() => false, seconds);
		}

		public static bool RunUntil(Func<bool> cond, float timeoutSeconds)
		{
			float end = Time.realtimeSinceStartup + timeoutSeconds;
			while (!cond())
			{
				if (Time.realtimeSinceStartup >= end) return false;
				float next = Time.realtimeSinceStartup + 1f / 60f;
				Frame();
				int wait = (int)((next - Time.realtimeSinceStartup) * 1000);
				if (wait > 0) Thread.Sleep(wait);
			}
			return true;
		}

		// The prefab root counts as active for its instances, but the prefab itself never runs.
		public static void RegisterPrefab(string name, GameObject prefab)
		{
			prefab.isPrefab = true;
			prefab.activeFlag = true;
			Resources.prefabs[name] = prefab;
		}

		public static void Tap(Vector3 screenPoint, int button = 0)
		{
			Input.mousePosition = screenPoint;
			Input.next.Add("mouse" + button);
			UI.InputField.focused = null;
			Camera cam = Camera.main;
			RaycastHit hit;
			if (cam != null && Physics.Raycast(cam.ScreenPointToRay(screenPoint), out hit))
			{
				mouseEvents.Add(new KeyValuePair<Collider, string>(hit.collider, "OnMouseOver"));
				// A tap sends only OnMouseOver and, for the left button, OnMouseUp, both in one
				// frame, whereas Unity also sends OnMouseEnter, OnMouseDown and OnMouseUpAsButton
				// for a click.
				if (button == 0) mouseEvents.Add(new KeyValuePair<Collider, string>(hit.collider, "OnMouseUp"));
			}
			Frame();
		}

		public static Vector3 WorldToScreen(Vector3 world)
		{
			return Camera.main.WorldToScreenPoint(world);
		}

		public static void PressButton(string name) { Input.next.Add("button" + name); }
		public static void PressKey(KeyCode key) { Input.next.Add("key" + key); }
		/// <summary>Holds an axis (Input.GetAxis) at value until it is set again.</summary>
		public static void SetAxis(string name, float value) { Input.axes[name] = value; }

		public static void Quit()
		{
			Engine.Quit();
			PlayerPrefs.Save();
		}

		public static void Reset()
		{
			Engine.DestroyAll();
			Resources.prefabs.Clear();
			Resources.placeholders.Clear();
			Input.Reset();
			mouseEvents.Clear();
			UI.InputField.focused = null;
			OpenedUrls.Clear();
			PlayerPrefs.Forget();
		}
	}
}
