// Job tests: sound, texts, the store, the WebGL transport, the project's integration tests and the scene helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Assets.intern.scripts.backend;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The game in the test process on the engine stand-in, for what the player prints nothing of (sound, store,
/// components). Puts back Root and the host settings it changed.
/// </summary>
public sealed class InProcess : IDisposable
{
	/// <summary>
	/// Reflection handle on Root's private static instance. The constructor clears it so the scene
	/// builds a new Root, and Dispose puts the saved one back.
	/// </summary>
	static readonly FieldInfo root = typeof(Root).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
	/// <summary>
	/// Field initializers run before the constructor body, so this captures the Root that was
	/// current before the constructor clears it.
	/// </summary>
	readonly object savedRoot = root.GetValue(null);
	// The config's and dictionary's ready callbacks are static: this game's are dropped again with it.
	static readonly List<Action>[] listeners = new[] { typeof(ServerConfig), typeof(ServerDictionary) }.Select(t => (List<Action>)t.GetField("readyListeners", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).ToArray();
	/// <summary>
	/// ToArray copies each list's contents, because the lists themselves change in place while the
	/// game runs and Dispose refills them from this copy.
	/// </summary>
	readonly Action[][] savedListeners = listeners.Select(l => l.ToArray()).ToArray();
	/// <summary>
	/// Host settings and the server-info variable as they were before this game. The constructor
	/// overwrites each one and Dispose restores them.
	/// </summary>
	readonly string prefs = Host.PlayerPrefsFile, device = Host.DeviceId, platform = Host.Platform, url = Environment.GetEnvironmentVariable("SERVERINFO_URL");
	readonly Action<string> eval = Host.ExternalEval, output = Host.Output;
	/// <summary>
	/// Every line the game writes through Host.Output. Both the writer set in the constructor and
	/// Log lock on this list.
	/// </summary>
	public readonly List<string> Output = new List<string>();

	/// <summary>
	/// Prepares a game without starting it: no Root, a reset host, the fixture's server-info
	/// address, and a prefs file holding Alice's userkey. Callers build the scene themselves.
	/// </summary>
	public InProcess(ServerFixture server)
	{
		root.SetValue(null, null);
		Host.Reset();
		Environment.SetEnvironmentVariable("SERVERINFO_URL", server.Url + "/serverinfo.php");
		// GetTempFileName creates an empty file. It is overwritten with the userkey JSON here and
		// deleted again in Dispose.
		var file = Path.GetTempFileName();
		File.WriteAllText(file, "{\"userkey\":\"alice-key\"}");
		Host.PlayerPrefsFile = file;
		Host.DeviceId = "dev-inprocess";
		Host.Platform = "LinuxPlayer";
		Host.ExternalEval = null;
		Host.Output = s => { lock (Output) Output.Add(s); };
	}

	/// <summary>The player's scene, entered as Alice.</summary>
	public static InProcess Game(ServerFixture server)
	{
		var g = new InProcess(server);
		Scene.Build();
		// Runs the host until the Home view is active and at least one fleet exists, with a limit
		// of 20. On failure the message carries the whole log.
		Assert.True(Host.RunUntil(() => Root.I.View.IsViewActive("Home") && Root.I.Game.FleetManager.Fleets.Length > 0, 20), "no start:\n" + g.Log);
		return g;
	}

	/// <summary>
	/// The lines joined with newlines, read under the same lock the writer takes.
	/// </summary>
	public string Log { get { lock (Output) return string.Join("\n", Output); } }

	public void Dispose()
	{
		var r = root.GetValue(null);
		// The Backend is reached through Root's private backend field and disposed first, while
		// this game's Root is still installed. A null Root or a null field is skipped.
		if (r != null && typeof(Root).GetField("backend", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(r) is Backend b) b.Dispose();
		Host.Run(0.5f); // answers still on their way reach this game, not the next
		Host.Reset();
		root.SetValue(null, savedRoot);
		// The lists are refilled in place rather than replaced, because ServerConfig and
		// ServerDictionary hold these very instances.
		for (int i = 0; i < listeners.Length; i++) { listeners[i].Clear(); listeners[i].AddRange(savedListeners[i]); }
		// Deletes the temporary prefs file from the constructor before the saved path is put back.
		File.Delete(Host.PlayerPrefsFile);
		Host.PlayerPrefsFile = prefs;
		Host.DeviceId = device;
		Host.Platform = platform;
		Host.ExternalEval = eval;
		Host.Output = output;
		Environment.SetEnvironmentVariable("SERVERINFO_URL", url);
	}
}

public class JobsMisc : JobTest
{
	public JobsMisc(ServerFixture server) : base(server) { }

	/// <summary>
	/// Sets an instance field, public or not, looked up on the target's runtime type. An unknown
	/// name makes GetField return null and the call throw.
	/// </summary>
	static void Set(object target, string field, object value) => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

	[Fact]
	public void Sound()
	{
		// The InProcess returned by Game is disposed at the end of the block, which restores Root
		// and the host.
		using (InProcess.Game(Server))
		{
			var source = Camera.main.GetComponent<AudioSource>();
			// The scene's sound object takes its language's clips.
			var sound = GameObject.Find("Sound").GetComponent<PlaySound>();
			// Single also asserts that the sound object holds exactly one clip.
			Assert.Same(Resources.Load<AudioClip>("sound_click"), sound.Clips.Single());
			// A click plays it.
			Commands.Run("click UI/Home/Refresh");
			// lastPlayed on the listener's AudioSource shows which clip the click sent to it.
			Assert.Same(sound.Clips[0], source.lastPlayed);
			// Selecting a fleet plays its clip through the listener's source.
			Root.I.Game.SelelctionManager.Select(Root.I.Game.FleetManager.Fleets[0]);
			Assert.Same(Resources.Load<AudioClip>("sound_select"), source.lastPlayed);
		}
	}

	[Fact]
	public void LocalizedTextsAndNumbers()
	{
		var p = Alice();
		Assert.Contains("UI/Home/LeagueLabel: League\n", p.Show()); // the scene's label is empty until the term arrives
		// The pushed dictionary sets the league term and the number format: '.' as the group
		// separator and 'Mio' as the ext2 suffix.
		Server.Push("{\"action\":\"Dictionary\",\"entries\":{\"HomeScreen.league\":\"Liga\",\"Number.groupSeparator\":\".\",\"Number.ext2\":\"Mio\"}}");
		p.WaitShow("UI/Home/LeagueLabel: Liga\n");
		Server.Admin("{\"op\":\"resources\",\"userid\":1,\"resources\":{\"metal\":1234567890,\"oil\":12345}}");
		// The expected output shows 1234567890 as 1.234 Mio (millions grouped with '.') and 12345
		// as 12.345, so the pushed format applies to both values.
		Assert.Contains("Resources/oil: 12.345\n", p.WaitShow("Resources/metal: 1.234 Mio\n"));
		// A base of user 0 whose mine has two tasks, with left times of 3700 and 90061.
		Server.Push("{\"action\":\"base\",\"id\":4,\"userid\":0,\"fractionid\":0,\"username\":\"\",\"baselocation\":{\"x\":130,\"y\":160,\"appearance\":2,\"type\":\"resource\"},"
			+ "\"buildings\":[{\"id\":11,\"name\":\"mine\",\"step\":1,\"tasks\":[{\"id\":98,\"type\":\"harvest\",\"left\":3700},{\"id\":99,\"type\":\"build\",\"left\":90061}]}]}");
		// Durations show their two largest units and drop the rest. 90061 = 86400 + 3600 + 61 is
		// shown as 1d 01h, and 3700 = 3600 + 60 + 40 as 1h 01m.
		var b = p.WaitShow(s => Regex.IsMatch(s, "  task build 1d 01h\\n"));
		Assert.Contains("  task harvest 1h 01m\n", b);
	}

	[Fact]
	public void InAppPurchase()
	{
		// No scene is built here. The store runs on its own in the test process, and its output is
		// captured in the log.
		using (var g = new InProcess(Server))
		{
			var iap = UnityIAP.Instance;
			bool ready = false, paid = false, failed = false;
			UnityIAP.OnReady(() => ready = true);
			iap.InitializePurchasing(new[] { "diamonds_100" });
			// No host run is needed in between: the ready callback has already run by the time
			// InitializePurchasing returns.
			Assert.True(ready && iap.IsInitialized());
			// For this purchase only the error callback may run; the success callback must not.
			iap.BuyProductID("diamonds_100", receipt => paid = true, () => failed = true);
			Assert.True(failed, "the error callback did not run");
			Assert.False(paid);
			// The failed restore is written to the output and checked through Log.
			iap.RestorePurchases();
			Assert.Contains("RestorePurchases FAIL", g.Log);
		}
	}

	[Fact]
	public void WebGLTransport()
	{
		// Starts the player as on WebGL and allows 30 for its first home screen.
		var p = Start("alice-key", platform: "WebGLPlayer");
		var s = p.WaitShow("UI/Home/Nick: alice", 30);
		Assert.Contains("UI/Home/League: League 2", s);
		Assert.Contains("base 1 (100, 100) user 1 alice", s);
		// Alice's user id 1 must be among those in Online().
		Assert.Contains(1, Online());
		Server.Admin("{\"op\":\"resources\",\"userid\":1,\"resources\":{\"metal\":4321}}");
		// No dictionary was pushed, so the group separator is ',', unlike the '.' in
		// LocalizedTextsAndNumbers.
		p.WaitShow("Resources/metal: 4,321");
		p.Send("type UI/Game/HUD/Chat/Input via the page");
		p.Send("click UI/Game/HUD/Chat/Send");
		// The chat message makes the round trip through the page transport and comes back as an
		// entry.
		p.WaitShow("chatentry(Clone)/Message: via the page");
	}

	[Fact]
	public void ProjectIntegrationTests()
	{
		using (var g = new InProcess(Server))
		{
			// The scene is built but not waited for. IntegrationTests.Run drives it and returns
			// its result lines.
			Scene.Build();
			// SequenceEqual demands exactly these three results in this order, so an extra,
			// missing or failed test fails the assertion. The log serves as the message.
			Assert.True(new[] { "PASS ApiControllerRequestTest", "PASS PullTest", "PASS PushbackTest" }.SequenceEqual(IntegrationTests.Run()), g.Log);
		}
	}

	[Fact]
	public void SceneHelpers()
	{
		using (var g = InProcess.Game(Server))
		{
			var cam = Camera.main;
			var minimap = GameObject.Find("MinimapCamera").GetComponent<Camera>();
			var fleet = Root.I.Game.FleetManager.Fleets[0];
			// The helpers copy these camera settings. After 0.3 of host run their updates have
			// taken place.
			cam.fieldOfView = 35;
			cam.transform.position = new Vector3(10, 200, 20);
			Host.Run(0.3f);
			// Billboard, Overlay, CustomFps, ScreenRenderTarget, TakeFieldOfView, PositionText, MoveWithInput (pans with the Horizontal axis)
			var label = Root.I.Game.FleetManager.Fleets.First(f => f.UserId == 2).transform.Find("Label"); // own labels are hidden
			// Billboard: the enemy label's forward must match the camera's forward within 0.01.
			Assert.True(Vector3.Distance(label.forward, cam.transform.forward) < 0.01f, "label faces " + label.forward + ", the camera " + cam.transform.forward);
			var fog = GameObject.Find("FogOverlay");
			// The fog overlay follows the camera's x and z from (10, 200, 20) but stays at height
			// 0.
			Assert.Equal((10f, 0f, 20f), (fog.transform.position.x, fog.transform.position.y, fog.transform.position.z));
			Assert.False(fog.transform.Find("FogCamera").GetComponent<Camera>().enabled);
			// Both extra cameras are disabled. The minimap has a 256 x 144 target and takes the
			// main camera's field of view of 35.
			Assert.False(minimap.enabled);
			Assert.Equal((256, 144), (minimap.targetTexture.width, minimap.targetTexture.height));
			Assert.Equal(35f, minimap.fieldOfView);
			// PositionText shows the camera's x and z, here 10 and 20.
			Assert.Equal("10 : 20", Commands.Find("UI/Game/HUD/Position").GetComponent<Text>().text);
			// Nothing so far has moved the camera itself.
			Assert.Equal(new Vector3(10, 200, 20), cam.transform.position);
			// The axis is held for exactly one frame and released before the check, so the pan
			// from 10 to 12 is that single frame's movement.
			Commands.Run("axis Horizontal 1");
			Host.Frame();
			Commands.Run("axis Horizontal 0");
			Assert.Equal(12f, cam.transform.position.x);
			// ScaleToScreen: the target covers its parent, keeping its proportions.
			var parent = new GameObject("Screen").AddComponent<RectTransform>();
			parent.sizeDelta = new Vector2(1280, 720);
			var image = new GameObject("Image").AddComponent<RectTransform>();
			image.sizeDelta = new Vector2(100, 50);
			parent.gameObject.AddComponent<ScaleToScreen>().Target = image;
			Host.Frame();
			// The proportions are kept: 1440.5 / 720.25 = 2, as for 100 x 50. Both sides reach the
			// parent's 1280 x 720, and the height sets the scale. Precision 1 compares to one
			// decimal place.
			Assert.Equal(1440.5f, image.sizeDelta.x, 1);
			Assert.Equal(720.25f, image.sizeDelta.y, 1);
			// ButtonSizeChanger
			var home = Commands.Find("UI/Game/HUD/HomeButton").GetComponent<ButtonSizeChanger>();
			// reducer and enlarger are called directly: first a scale of 0.85, then back to 1.
			home.reducer();
			Assert.Equal(0.85f, home.transform.localScale.x, 3);
			home.enlarger();
			Assert.Equal(1f, home.transform.localScale.x, 3);
			// ObjGridArray: 3 x 3 water tiles around the ground, the template hidden.
			var ground = GameObject.Find("Ground").transform;
			// Only Ground's direct children are counted. The template Water stays among them but
			// inactive.
			Assert.Equal(9, ground.Cast<Transform>().Count(t => t.name == "Water(Clone)"));
			Assert.False(ground.Find("Water").gameObject.activeSelf);
			// RandomPosition
			var decorations = Root.I.Game.BaseManager.Bases.Select(b => b.transform.Find("Decoration").localPosition).ToArray();
			Assert.All(decorations, d => Assert.True(Math.Abs(d.x) <= 3 && Math.Abs(d.z) <= 3 && d.y == 0));
			Assert.Contains(decorations, d => d.x != 0 || d.z != 0);
			// MaterialChanger
			var weapon = Root.I.Game.BaseManager.GetBase(1).transform.Find("Buildings/defense/Weapon1").GetComponent<BuildingWeapon>();
			// Dead materials come first, then live ones. Each is checked right after its own
			// Apply, so every changer must put its own material on the weapon's renderer.
			foreach (var changer in weapon.DeadMaterial.Concat(weapon.LiveMaterial))
			{
				changer.Apply();
				Assert.Same(changer.Material, weapon.GetComponent<MeshRenderer>().material);
			}
			// PlayAnimation: the attack-alert sign's clip.
			var play = Commands.Find("UI/Game/HUD/AttackAlert/Sign").GetComponent<PlayAnimation>();
			// PlayReverse runs the state of the animation's clip backwards, at speed -1.
			play.Play();
			Assert.True(play.Animation.isPlaying);
			play.PlayReverse();
			Assert.Equal(-1f, play.Animation[play.Animation.clip.name].speed);
			// DestroyAnimation: an explosion is gone when its animation ends, before its 2 s timeout.
			var explosion = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Explosion"));
			float shown = Time.realtimeSinceStartup;
			Assert.True(Host.RunUntil(() => explosion == null, 3));
			Assert.True(Time.realtimeSinceStartup - shown < 1.9f);
			// InstantiatePrefab places the move marker; DestroyTimeout removes it after 3 s.
			fleet.transform.Find("MoveMarker").GetComponent<InstantiatePrefab>().InstantiateAtPosition(new Vector3(5, 0, 7));
			var marker = GameObject.Find("TargetMarker(Clone)");
			Assert.Equal((5f, 7f), (marker.transform.position.x, marker.transform.position.z));
			float start = Time.realtimeSinceStartup;
			Assert.True(Host.RunUntil(() => marker == null, 5));
			Assert.True(Time.realtimeSinceStartup - start > 2.5f);
			// HealthBar: shown below full health, with the value.
			var bar = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("HealthBar")).GetComponent<HealthBar>();
			// One frame runs before the values are set.
			Host.Frame();
			bar.MaxValue = 100;
			bar.Value = 40;
			// At 40 of 100 the bar shows, with the value as text. A full 100 hides it.
			Assert.True(bar.gameObject.activeSelf);
			Assert.Equal("40", bar.transform.Find("Value").GetComponent<TextMesh>().text);
			bar.Value = 100;
			Assert.False(bar.gameObject.activeSelf);
			// PushListener: takes its event without error.
			Server.Push("{\"action\":\"MapScore\",\"fractions\":[]}");
			Host.Run(0.3f);
			// DisableSelection
			Root.I.Game.SelelctionManager.Select(fleet);
			Assert.Contains(fleet.transform.Cast<Transform>(), t => t.name.StartsWith("selection"));
			Commands.Find("UI/Game/HUD/Deselect").GetComponent<Button>().onClick.Invoke();
			Host.Frame();
			Assert.DoesNotContain(fleet.transform.Cast<Transform>(), t => t.name.StartsWith("selection"));
			// RequirePlatform: the quit button is for Android (which the code always reports); a WebGL-only object hides.
			Assert.True(Commands.Find("UI/Settings/QuitButton").activeSelf);
			// The object is created inactive so the platform field can be set through Set before
			// RequirePlatform acts. Activating it then hides it again, since the reported platform
			// is not WebGL.
			var webOnly = new GameObject("WebOnly");
			webOnly.SetActive(false);
			Set(webOnly.AddComponent<RequirePlatform>(), "platform", RequirePlatform.Platform.WebGL);
			webOnly.SetActive(true);
			Assert.False(webOnly.activeSelf);
			// The whole log of this game must contain no exception, including any from the pushes
			// above.
			Assert.False(g.Log.Contains("Exception"), g.Log);
		}
	}
}
