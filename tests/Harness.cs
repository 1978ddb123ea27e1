// Shared helpers of the job tests: the game server stand-in (one per run) and the player program driven by typed commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The game server stand-in on a free port, shared by every job class.</summary>
public sealed class ServerFixture : IDisposable
{
	public static readonly string Repo = typeof(ServerFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "RepoDir").Value;
	static readonly HttpClient http = new HttpClient();
	readonly Process node;
	public readonly int Port;

	public ServerFixture()
	{
		Port = FreePort();
		var dir = Path.Combine(Repo, "stubs", "GameServer");
		if (!Directory.Exists(Path.Combine(dir, "node_modules")))
			Process.Start(new ProcessStartInfo("npm", "install --no-package-lock --no-audit --no-fund") { WorkingDirectory = dir }).WaitForExit();
		node = Process.Start(new ProcessStartInfo("node", "server.js " + Port) { WorkingDirectory = dir, RedirectStandardOutput = true });
		node.BeginOutputReadLine();
		for (int i = 0; i < 100; i++)
		{
			try { State().Dispose(); return; } catch (AggregateException) { Thread.Sleep(100); }
		}
		Dispose();
		throw new InvalidOperationException("game server stand-in did not start");
	}

	public string Url => "http://127.0.0.1:" + Port;

	/// <summary>A loopback port that nothing listens on.</summary>
	public static int FreePort()
	{
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	public JsonElement Admin(string json)
	{
		var r = http.PostAsync(Url + "/admin", new StringContent(json)).Result;
		return JsonDocument.Parse(r.Content.ReadAsStringAsync().Result).RootElement;
	}

	/// <summary>What the server recorded: GET /admin/state.</summary>
	public JsonDocument State() => JsonDocument.Parse(http.GetStringAsync(Url + "/admin/state").Result);

	/// <summary>An API call as another client makes it (form fields, e.g. "module=user&action=CreateUser&...").</summary>
	public string Api(string form) => http.PostAsync(Url + "/api", new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;

	/// <summary>Pushes packages (JSON objects, comma separated) to every player.</summary>
	public void Push(string packages) => Admin("{\"op\":\"push\",\"filter\":{\"all\":true},\"packages\":[" + packages + "]}");

	public JsonElement Account(string name) => State().RootElement.GetProperty("accounts").EnumerateArray().FirstOrDefault(a => a.GetProperty("username").GetString() == name);

	public void Dispose()
	{
		try { node.Kill(true); } catch (InvalidOperationException) { }
	}
}

[CollectionDefinition("Jobs")]
public class JobsCollection : ICollectionFixture<ServerFixture> { }

/// <summary>Base of the job test classes: a reset world per test and the players it started.</summary>
[Collection("Jobs")]
public abstract class JobTest : IDisposable
{
	protected readonly ServerFixture Server;
	readonly List<PlayerProcess> players = new List<PlayerProcess>();

	protected JobTest(ServerFixture server)
	{
		Server = server;
		server.Admin("{\"op\":\"reset\"}");
	}

	/// <summary>Starts a player; userkey pre-seeds PlayerPrefs; locale (e.g. de_DE.UTF-8) sets the device's culture.</summary>
	protected PlayerProcess Start(string userkey = null, string platform = null, string deviceId = null, string locale = null)
	{
		var p = new PlayerProcess(Server, userkey, platform, deviceId, locale);
		players.Add(p);
		return p;
	}

	/// <summary>Alice's player with Home shown.</summary>
	protected PlayerProcess Alice()
	{
		var p = Start("alice-key");
		p.WaitShow("UI/Home/Nick: alice");
		return p;
	}

	/// <summary>Closes Home, so that taps reach the map.</summary>
	protected static void CloseHome(PlayerProcess p)
	{
		p.Send("click UI/Home/Close");
		p.WaitShow(s => !s.Contains("view Home"));
	}

	protected static bool Selected(string show, int fleet) => Regex.IsMatch(show, "fleet " + fleet + " [^\n]* selected");

	/// <summary>Taps the player's fleet at (x, z) until it is selected.</summary>
	protected static void Select(PlayerProcess p, int fleet, int x, int z)
	{
		if (!Selected(p.Show(), fleet)) p.Until("tap " + x + " " + z, s => Selected(s, fleet));
	}

	/// <summary>Presses the button of every open alert (an open alert blocks taps on the map).</summary>
	protected static void CloseAlerts(PlayerProcess p)
	{
		p.Until("click UI/GlobalGUI/Alert(Clone)/Button", s => !s.Contains("\nalert "));
	}

	/// <summary>The first line of show starting with head, with the indented lines below it.</summary>
	protected static string Block(string show, string head) => Regex.Match(show, "(?m)^" + Regex.Escape(head) + "[^\n]*\n(  [^\n]*\n)*").Value;

	protected static string Line(string show, string head) => Regex.Match(show, "(?m)^" + Regex.Escape(head) + "[^\n]*").Value;

	/// <summary>Presses a virtual button and lets a frame run.</summary>
	protected static void Key(PlayerProcess p, string name)
	{
		p.Send("key " + name);
		p.Send("wait 0.1");
	}

	/// <summary>The ids of the accounts online on the server.</summary>
	protected int[] Online() => Server.State().RootElement.GetProperty("online").EnumerateArray().Select(e => e.GetInt32()).ToArray();

	public void Dispose()
	{
		foreach (var p in players) p.Dispose();
	}
}

/// <summary>The built player program: typed commands in, what a screen shows out.</summary>
public sealed class PlayerProcess : IDisposable
{
	static readonly string dll = Path.Combine(AppContext.BaseDirectory, "Player.dll");
	readonly Process p;
	readonly StringBuilder output = new StringBuilder();
	int read, marks;
	public readonly string PrefsFile = Path.GetTempFileName();
	public readonly string DeviceId = "dev-" + Guid.NewGuid().ToString("N").Substring(0, 12);

	public PlayerProcess(ServerFixture server, string userkey = null, string platform = null, string deviceId = null, string locale = null)
	{
		DeviceId = deviceId ?? DeviceId;
		File.WriteAllText(PrefsFile, userkey == null ? "{}" : "{\"userkey\":\"" + userkey + "\"}");
		var psi = new ProcessStartInfo("dotnet", "\"" + dll + "\"") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
		psi.Environment["SERVERINFO_URL"] = server.Url + "/serverinfo.php";
		psi.Environment["PLAYERPREFS_FILE"] = PrefsFile;
		psi.Environment["DEVICE_ID"] = DeviceId;
		if (platform != null) psi.Environment["PLATFORM"] = platform;
		if (locale != null) psi.Environment["LC_ALL"] = locale;
		p = Process.Start(psi);
		DataReceivedEventHandler add = (s, e) => { if (e.Data != null) lock (output) output.Append(e.Data).Append('\n'); };
		p.OutputDataReceived += add;
		p.ErrorDataReceived += add;
		p.BeginOutputReadLine();
		p.BeginErrorReadLine();
		p.StandardInput.AutoFlush = true;
	}

	public void Send(string command) => p.StandardInput.WriteLine(command);

	/// <summary>Everything printed so far.</summary>
	public string Output { get { lock (output) return output.ToString(); } }

	/// <summary>The output after the last read once it satisfies done.</summary>
	public string ReadUntil(Func<string, bool> done, double seconds = 20)
	{
		var end = DateTime.UtcNow.AddSeconds(seconds);
		while (true)
		{
			string s;
			lock (output) s = output.ToString(read, output.Length - read);
			if (done(s))
			{
				read += s.Length;
				return s;
			}
			if (DateTime.UtcNow > end || p.HasExited) throw new XunitException("player output ended without the expected text:\n" + s);
			Thread.Sleep(30);
		}
	}

	public string ReadUntil(string text, double seconds = 20) => ReadUntil(s => s.Contains(text), seconds);

	/// <summary>The show command's output.</summary>
	public string Show()
	{
		var mark = "unknown command: mark" + ++marks;
		Send("show");
		Send("mark" + marks);
		var s = ReadUntil(mark);
		return s.Substring(0, s.IndexOf(mark));
	}

	/// <summary>Shows until done holds (polling, as the player has no wait-for-text command).</summary>
	public string WaitShow(Func<string, bool> done, double seconds = 20)
	{
		var end = DateTime.UtcNow.AddSeconds(seconds);
		while (true)
		{
			var s = Show();
			if (done(s)) return s;
			if (DateTime.UtcNow > end) throw new XunitException("the screen never showed what was expected:\n" + s);
			Thread.Sleep(150);
		}
	}

	public string WaitShow(string text, double seconds = 20) => WaitShow(s => s.Contains(text), seconds);

	/// <summary>Repeats command (with a show after each) until done holds, for input that may come before the game can take it.</summary>
	public string Until(string command, Func<string, bool> done, double seconds = 20)
	{
		var end = DateTime.UtcNow.AddSeconds(seconds);
		while (true)
		{
			Send(command);
			Thread.Sleep(200);
			var s = Show();
			if (done(s)) return s;
			if (DateTime.UtcNow > end) throw new XunitException("'" + command + "' never led to what was expected:\n" + s);
		}
	}

	public string Until(string command, string text, double seconds = 20) => Until(command, s => s.Contains(text), seconds);

	/// <summary>
	/// Waits until the game has had time to reach the server (nothing on screen tells it): input that makes a
	/// request before then stops the start (fault recorded by StartAndConnect). A fresh player stores its device key then.
	/// </summary>
	public PlayerProcess WaitConnected()
	{
		var end = DateTime.UtcNow.AddSeconds(10);
		bool fresh = !Prefs.Contains("userkey");
		while (!Prefs.Contains("userkey") && DateTime.UtcNow < end) Thread.Sleep(50);
		Thread.Sleep(fresh ? 1000 : 3000);
		return this;
	}

	/// <summary>The stored PlayerPrefs.</summary>
	public string Prefs => File.ReadAllText(PrefsFile);

	public void Dispose()
	{
		try
		{
			if (!p.HasExited)
			{
				Send("quit");
				if (!p.WaitForExit(3000)) p.Kill(true);
			}
		}
		catch (Exception) { }
		File.Delete(PrefsFile);
	}
}
