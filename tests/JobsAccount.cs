// Job tests: start, the ways in, the account settings, entering the map and switching views.
using System.Linq;
using Xunit;

public class JobsAccount : JobTest
{
	public JobsAccount(ServerFixture server) : base(server) { }

	/// <summary>
	/// Form prefixes for typed commands: "type UI/Welcome/Login/Email x" fills the Email field of
	/// the Login form.
	/// </summary>
	const string Register = "UI/Welcome/Register/", Signin = "UI/Welcome/Signin/", Login = "UI/Welcome/Login/";

	[Fact]
	public void StartAndConnect()
	{
		// With no userkey the prefs file holds "{}", so the player stays on Welcome instead of
		// logging in.
		var p = Start();
		Assert.Contains("view Welcome", p.Show());
		// A player logs in at once: the request waits for the connection and is sent after it.
		p.Send("type " + Login + "Email alice@example.com");
		p.Send("type " + Login + "Password secret");
		p.Send("click " + Login + "LoginButton");
		// A 30-second limit instead of the default 20, because start-up and the queued login both
		// have to finish first.
		var s = p.WaitShow("UI/Home/Nick: alice", 30);
		Assert.Contains("view Game", s);
		Assert.Contains("UI/Home/League: League 2", s); // dictionary term
		// Seed metal is 1000, and "1,000" shows that the dictionary supplied a grouping separator.
		Assert.Contains("Resources/metal: 1,000", s); // dictionary group separator
		Assert.Contains("base 1 (100, 100) user 1 alice", s); // base prefabs load once the config is there
		// Online returns account ids, and alice is id 1 ("base 1 ... user 1 alice").
		Assert.Contains(1, Online());

		// Where no page can send a hash, the game starts at once: a check soon after the first frame gets its term.
		var q = Start();
		// "wait 2" lets the player run for two seconds before any input arrives.
		q.Send("wait 2");
		q.Send("type " + Register + "Username a!");
		q.Send("click " + Register + "RegisterButton");
		q.WaitShow(": Invalid username. [Ok]");
	}

	[Fact]
	public void HashLogin()
	{
		// Only the WebGL build has the page that sends the query string.
		var p = Start(platform: "WebGLPlayer");
		// Passes the query string to LoadHashFromQuerystring on HashLoader, as the page would.
		p.Send("send HashLoader LoadHashFromQuerystring ?lang=en&hash=alicehash");
		p.WaitShow("UI/Home/Nick: alice");
		// The hash login stores alice's key, the same key Alice() seeds into the prefs to skip the
		// login.
		Assert.Contains("\"userkey\":\"alice-key\"", p.Prefs);

		var bad = Start(platform: "WebGLPlayer");
		bad.Send("send HashLoader LoadHashFromQuerystring ?hash=nosuchhash");
		// The game still starts: the dictionary arrives, so a register check shows its translated hint.
		bad.Send("type " + Register + "Username a!");
		bad.Send("type " + Register + "Email x@example.com");
		// Until repeats the click, because an early click may come before the form can take it.
		var s = bad.Until("click " + Register + "RegisterButton", ": Invalid username. [Ok]");
		Assert.Contains("view Welcome", s);
		Assert.DoesNotContain("alice", bad.Prefs);
	}

	[Fact]
	public void RegisterWithUsernameAndEmail()
	{
		// Waits until the player has connected, so that no register request is sent too early.
		var p = Start().WaitConnected();
		// Each tuple is one rejected input and its expected hint: a bad name, a bad mail, a taken
		// name, a taken mail, then each field left empty.
		foreach (var (name, mail, hint) in new[] { ("a!", "carol@example.com", "Invalid username."), ("carol", "nomail", "Invalid e-mail."),
			("alice", "carol@example.com", "This username is taken."), ("carol", "alice@example.com", "This e-mail is already registered."),
			("", "carol@example.com", "Invalid username."), ("carol", "", "Invalid e-mail.") })
		{
			p.Send("type " + Register + "Username " + name);
			p.Send("type " + Register + "Email " + mail);
			p.Until("click " + Register + "RegisterButton", ": " + hint + " [Ok]");
		}
		// Only the two seed accounts exist, so none of the rejected attempts created one.
		Assert.Equal(2, Server.State().RootElement.GetProperty("accounts").GetArrayLength());
		p.Send("type " + Register + "Username carol");
		p.Send("type " + Register + "Email carol@example.com");
		p.Send("click " + Register + "RegisterButton");
		p.WaitShow("UI/Home/Nick: carol");
		var carol = Server.Account("carol");
		Assert.Equal("carol@example.com", carol.GetProperty("email").GetString());
		// A registered account is keyed by the DEVICE_ID the harness passed in.
		Assert.Equal(p.DeviceId, carol.GetProperty("userkey").GetString());
	}

	[Fact]
	public void SigninWithUsername()
	{
		var p = Start().WaitConnected();
		p.Send("type " + Signin + "Username alice");
		p.Until("click " + Signin + "SigninButton", ": This username is taken. [Ok]");
		p.Send("type " + Signin + "Username dave");
		p.Send("click " + Signin + "SigninButton");
		p.WaitShow("UI/Home/Nick: dave");
		Assert.Equal(p.DeviceId, Server.Account("dave").GetProperty("userkey").GetString());
		// A name-only account is unsigned, which the Logout test relies on.
		Assert.False(Server.Account("dave").GetProperty("signed").GetBoolean());

		// The same device, logged out: it already has an account.
		var q = Start("-", deviceId: p.DeviceId).WaitConnected();
		q.Send("type " + Signin + "Username erin");
		q.Until("click " + Signin + "SigninButton", ": This device already has an account. [Ok]");
		// Account returns default(JsonElement), whose ValueKind is Undefined, when no name
		// matches, so erin was never created.
		Assert.Equal(default, Server.Account("erin").ValueKind);
	}

	[Fact]
	public void LoginWithPassword()
	{
		var p = Start().WaitConnected();
		p.Send("type " + Login + "Email alice@example.com");
		p.Send("type " + Login + "Password wrong");
		p.Send("click " + Login + "LoginButton");
		// Waits for any alert, then checks that the player never left Welcome for Loading.
		var s = p.WaitShow(x => x.Contains("\nalert "));
		Assert.Contains("view Welcome", s);
		Assert.DoesNotContain("view Loading", s);
		CloseAlerts(p);
		// An empty form gets the same answer.
		p.Send("type " + Login + "Email");
		p.Send("type " + Login + "Password");
		p.Send("click " + Login + "LoginButton");
		Assert.Contains("view Welcome", p.WaitShow(": Wrong e-mail or password. [Ok]"));
		p.Send("type " + Login + "Email alice@example.com");
		p.Send("type " + Login + "Password secret");
		p.Send("click " + Login + "LoginButton");
		p.WaitShow("UI/Home/Nick: alice");
		// A password login stores the account's key just as the hash login does.
		Assert.Contains("\"userkey\":\"alice-key\"", p.Prefs);
	}

	[Fact]
	public void ChangeLoginAndConnectAccount()
	{
		var p = Alice();
		p.Send("click UI/Game/HUD/SettingsButton");
		p.WaitShow("view Settings");
		// Prefixes of the two Settings forms.
		const string cl = "UI/Settings/ChangeLogin/", ca = "UI/Settings/ConnectAccount/";
		p.Send("type " + cl + "Email alice2@example.com");
		p.Send("type " + cl + "OldPassword secret");
		p.Send("type " + cl + "NewPassword x");
		p.Send("click " + cl + "ChangeLoginButton");
		// The new password "x" is refused. With the same mail and old password, "newpw" is then
		// accepted.
		p.WaitShow(": Wrong input. [Ok]");
		p.Send("type " + cl + "NewPassword newpw");
		p.Send("click " + cl + "ChangeLoginButton");
		p.WaitShow(": Login changed. [Ok]");
		var alice = Server.Account("alice");
		Assert.Equal("alice2@example.com", alice.GetProperty("email").GetString());
		// The server record holds both new values.
		Assert.Equal("newpw", alice.GetProperty("password").GetString());

		p.Send("type " + ca + "Email alice3@example.com");
		p.Send("type " + ca + "Password pw3");
		p.Send("click " + ca + "ConnectAccountBtn");
		p.WaitShow(": Account connected. [Ok]");
		// Connecting an account replaces the mail once more.
		Assert.Equal("alice3@example.com", Server.Account("alice").GetProperty("email").GetString());
	}

	[Fact]
	public void Logout()
	{
		var p = Alice();
		p.Send("click UI/Game/HUD/SettingsButton");
		p.Send("click UI/Settings/LogoutBtn");
		p.WaitShow("view Welcome");
		// Logout writes "-" as the stored key.
		Assert.Contains("\"userkey\":\"-\"", p.Prefs);

		// An unsigned account (signed in with a name only) is not logged out.
		var q = Start().WaitConnected();
		q.Send("type " + Signin + "Username dave");
		q.Until("click " + Signin + "SigninButton", "UI/Home/Nick: dave");
		q.Send("click UI/Game/HUD/SettingsButton");
		q.Send("click UI/Settings/LogoutBtn");
		var s = q.WaitShow(x => x.Contains("\nalert "));
		Assert.DoesNotContain("view Welcome", s);
		// The device id stays the stored key, so the next start logs dave in again.
		Assert.Contains("\"userkey\":\"" + q.DeviceId + "\"", q.Prefs);
	}

	[Fact]
	public void EnterMap()
	{
		var p = Alice();
		var s = p.Show();
		// Seed values that Home shows for alice.
		foreach (var t in new[] { "view Game", "view Home", "Nick: alice", "League: League 2", "Map: Frontier", "Start: 01.01.2025", "MapScore: 350", "TotalScore: 5,400", "WonMaps: 3", "LooseMaps: 1" })
			Assert.Contains(t, s);
		// The league change reaches the screen without any input from the player.
		Server.Admin("{\"op\":\"user\",\"userid\":1,\"set\":{\"league\":7}}");
		p.WaitShow("League: League 7");
		// The world goes back to its seed without telling anyone; Refresh fetches it.
		Server.Admin("{\"op\":\"reset\"}");
		p.Send("click UI/Home/Refresh");
		p.WaitShow("League: League 2");
	}

	[Fact]
	public void SwitchViews()
	{
		var p = Alice();
		p.Send("click UI/Game/HUD/HighscoreButton");
		p.WaitShow("view Highscore");
		p.Send("click UI/Highscore/Close");
		// Closing Highscore removes its view from show.
		p.WaitShow(s => !s.Contains("view Highscore"));

		p.Send("click UI/Game/HUD/ManualButton");
		Assert.Contains("UI/Manual/Page1:", p.WaitShow("view Manual"));
		// Next moves to page 2, and a second Next goes back to page 1, so only those two pages
		// take part.
		p.Send("click UI/Manual/Next");
		var m = p.WaitShow("UI/Manual/Page2:");
		Assert.DoesNotContain("UI/Manual/Page1:", m);
		p.Send("click UI/Manual/Next");
		p.WaitShow(x => x.Contains("UI/Manual/Page1:") && !x.Contains("UI/Manual/Page2:"));

		p.Send("type UI/Game/HUD/Chat/Input hello all");
		p.Send("click UI/Game/HUD/Chat/Send");
		// The sent message appears as a chat entry.
		p.WaitShow("Messages/chatentry(Clone)/Message: hello all");
		p.Send("click UI/Game/HUD/Chat/Toggle");
		// The first Toggle hides the entries. The second brings back the same message.
		p.WaitShow(x => !x.Contains("chatentry"));
		p.Send("click UI/Game/HUD/Chat/Toggle");
		p.WaitShow("chatentry(Clone)/Message: hello all");

		p.Send("click UI/Game/HUD/SettingsButton");
		p.WaitShow("UI/Settings/QuitButton");
		p.Send("click UI/Settings/QuitButton");
		// Quit is checked on the raw output with ReadUntil instead of a show.
		p.ReadUntil("Quit\n");
	}
}
