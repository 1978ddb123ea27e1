// Rules of the backend: push dispatch and listener removal, the request queue, API replies, time, the request key, config, dictionary, hash login,
// decimals under a comma culture, failures over HTTP.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text;
using Assets.intern.scripts.backend;
using Assets.intern.scripts.security;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test gets a new instance, and with it a fresh RulesPage and a Backend whose /time request
/// is answered in the constructor.
/// </summary>
public class RulesAdapterTests
{
	readonly RulesPage page;
	readonly Backend b;
	readonly List<string> got = new List<string>();

	public RulesAdapterTests()
	{
		RulesPage.Fresh();
		page = new RulesPage(() => new Backend());
		b = page.Backend;
		RulesPage.Answer("/time", "1700000000000");
	}

	[Fact]
	public void PushReachesTheListenersOfItsActionAndIdButNotPullResponses()
	{
		// The throwing listener is registered first; the listeners after it must still run.
		b.On("ev", d => throw new InvalidOperationException("a failing listener"));
		b.On("ev", d => got.Add("ev" + d["id"].Value));
		b.OnId("ev", d => got.Add("id" + d["id"].Value), 7);
		// A listener that adds another for the same event and id neither breaks the dispatch nor runs the new one yet.
		b.OnId("ev", d => b.OnId("ev", x => got.Add("late"), 7), 7);
		b.On("response", d => got.Add("response"));
		// Four entries go in: ev 7, ev 8, a response and one without an action. For id 7 both the
		// plain and the id listener run. For id 8 only the plain one runs, since the OnId
		// listeners are bound to 7. The late listener never runs, and the last two entries reach
		// no listener.
		page.Push("[{'action':'ev','id':7},{'action':'ev','id':8},{'action':'response','id':7},{'id':7}]");
		Assert.Equal(new[] { "ev7", "id7", "ev8" }, got);
	}

	[Fact]
	public void OffRemovesByCallbackByEventAndByType()
	{
		const string all = "[{'action':'a','id':1},{'action':'b','id':1},{'action':'c','id':1}]";
		Action<JSONNode> shared = d => got.Add("shared");
		b.On("a", shared);
		b.OnId("b", shared, 1);
		b.On("a", d => got.Add("a"));
		b.OnId("a", d => got.Add("a-id"), 1);
		b.On("b", d => got.Add("b"), "fixed");
		b.On("c", d => got.Add("c"));
		// Off(callback) removes the callback from every event it was registered for, both a and b.
		b.Off(shared);
		page.Push(all);
		Assert.Equal(new[] { "a", "a-id", "b", "c" }, got);
		got.Clear();
		// Off(event) removes all of a's listeners, with or without an id.
		b.Off("a");
		page.Push(all);
		Assert.Equal(new[] { "b", "c" }, got);
		got.Clear();
		// Only b's listener, registered with type 'fixed', survives OffType("temporary"). So c's
		// listener, registered without a type, counted as temporary.
		b.OffType("temporary");
		page.Push(all);
		Assert.Equal(new[] { "b" }, got);
		got.Clear();
		// Off() with no argument removes even the fixed listener.
		b.Off();
		page.Push(all);
		Assert.Empty(got);
	}

	[Fact]
	public void RequestsWaitForTheFilterConfirmationAndLeaveInOrder()
	{
		// Both requests are held until the filter confirmation that Connect brings. They then
		// leave in the order they were made.
		b.RequestAPI("m", "q1");
		b.Pull("m", "q2");
		Assert.Empty(RulesPage.Evals("\"action\":\"q"));
		page.Connect();
		string[] sent = RulesPage.Evals("\"action\":\"q");
		Assert.Equal(2, sent.Length);
		Assert.Contains("\"action\":\"q1\"", sent[0]);
		// The Pull request is the one marked with pull=userkey.
		Assert.Contains("\"pull\":\"userkey\"", sent[1]);
		// An explicit userkey in the parameters is sent as given.
		b.RequestAPI("m", "q3", new NameValueCollection { { "userkey", "explicit" } });
		Assert.Contains("\"userkey\":\"explicit\"", Assert.Single(RulesPage.Sent("q3")));
	}

	[Fact]
	public void RepliesSplitIntoSuccessAndErrorCodes()
	{
		page.Connect();
		// The global handler runs after each request's own error callback, and never on success.
		b.GlobalErrorHandler = code => got.Add("global " + code);
		void Reply(string action, string text)
		{
			b.RequestAPI("m", action, null, r => got.Add("ok " + r["v"].Value), code => got.Add("error " + code));
			RulesPage.Answer("\"action\":\"" + action + "\"", text);
		}
		// Traced: 'not json' gives ERROR_INVALID_JSON. success false without a code gives
		// 'unknown'. An errorcode gives that code. A reply without a success field counts as
		// success, and its parsed object goes to the callback.
		Reply("r1", "not json");
		Reply("r2", "{'success':false}");
		Reply("r3", "{'success':false,'errorcode':'E7'}");
		Reply("r4", "{'v':'1'}");
		// Without a callback the reply is not read at all.
		b.RequestAPI("m", "r5");
		// This failure reaches neither an error callback nor the global handler.
		RulesPage.Answer("\"action\":\"r5\"", "{'success':false}");
		Assert.Equal(new[] { "error ERROR_INVALID_JSON", "global ERROR_INVALID_JSON", "error unknown", "global unknown", "error E7", "global E7", "ok 1" }, got);
	}

	[Fact]
	public void PullGivesResponseEntriesToItsCallbackAndTheRestToListeners()
	{
		page.Connect();
		b.On("news", d => got.Add("push " + d["v"].Value));
		b.Pull("m", "p1", null, r => got.Add("callback " + r["v"].Value));
		// Entries with action 'response' go to the pull's callback, and the rest go to the action
		// listeners. The callback runs first here.
		RulesPage.Answer("\"action\":\"p1\"", "[{'action':'response','v':'1'},{'action':'news','v':'2'}]");
		Assert.Equal(new[] { "callback 1", "push 2" }, got);
	}
}

public class RulesBackendTimeTests
{
	public RulesBackendTimeTests() { RulesPage.Fresh(); }

	[Fact]
	public void ReadyCallbacksWaitForTheFirstTimeSync()
	{
		var page = new RulesPage(() => new Backend());
		int calls = 0;
		page.Backend.Ready(() => calls++);
		// Reading ServerTime before the sync must not start a second /time request.
		double unused = page.Backend.ServerTime;
		Assert.Single(RulesPage.Evals("/time\""));
		Assert.Equal(0, calls);
		RulesPage.Answer("/time", "5000000");
		// Ready callbacks run once the first answer arrives. One added afterwards runs at once, so
		// 1 + 10 = 11.
		Assert.Equal(1, calls);
		page.Backend.Ready(() => calls += 10);
		Assert.Equal(11, calls);
	}

	[Fact]
	public void ServerTimeRunsOnFromTheSyncAndMapsBackToClientTime()
	{
		float asked = Time.realtimeSinceStartup;
		var page = new RulesPage(() => new Backend());
		float created = Time.realtimeSinceStartup;
		Host.Run(0.1f);
		float answering = Time.realtimeSinceStartup;
		// The answer 5000000 becomes a server time of 5000, as the bounds below show.
		RulesPage.Answer("/time", "5000000");
		float answered = Time.realtimeSinceStartup;
		Host.Run(0.2f);
		float before = Time.realtimeSinceStartup;
		double server = page.Backend.ServerTime;
		float after = Time.realtimeSinceStartup;
		// The server read its clock in the middle of the round trip.
		float early = (asked + answering) / 2, late = (created + answered) / 2;
		// The request left between asked and created, and the answer came between answering and
		// answered. So the midpoint lies between early and late, and server time is 5000 plus the
		// client time passed since that midpoint.
		Assert.InRange(server, 5000 + before - late - 0.001, 5000 + after - early + 0.001);
		// ToClientTime inverts this mapping: 5010 lands 10 after the midpoint, and a server time
		// read just now maps back to now.
		Assert.InRange(page.Backend.ToClientTime(5010), early + 10 - 0.001, late + 10 + 0.001);
		Assert.InRange(page.Backend.ToClientTime(server), before - 0.01, after + 0.01);
	}

	[Fact]
	public void TheRequestKeyIsMadeWhenValuesAreEmpty()
	{
		// An empty value has an empty digest; the server time picks which digests give the key's characters.
		Assert.Matches("^[0-9a-f]{32}$", Encryption.GetKey(new[] { "", "", "", "", "", "", "", "" }));
	}

	[Fact]
	public void UnderACommaCultureTheServersDecimalsAndTheKeyStayTheSame()
	{
		// The key is taken under the current culture first, to compare against later.
		string key = Encryption.GetKey(new[] { "a", "b" });
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			Assert.Equal(key, Encryption.GetKey(new[] { "a", "b" }));
			var page = new RulesPage(() => new Backend());
			// The points in '5000000.5' and in the config's '1.5' must be read as decimal points,
			// although de-DE uses a comma.
			RulesPage.Answer("/time", "5000000.5");
			Assert.InRange(page.Backend.ServerTime, 5000, 5001);
			RulesPage.Main.Push("[{'action':'Config','entries':{'RULES_DECIMAL':'1.5'}}]");
			Assert.Equal(1.5f, ServerConfig.I["RULES_DECIMAL"].AsFloat);
			Assert.Equal(1.5, ServerConfig.I["RULES_DECIMAL"].AsDouble);
		}
		finally { CultureInfo.CurrentCulture = culture; }
	}

	[Fact]
	public void OverHttpAFailedTimeSyncIsAskedAgainAndAFailedRequestReachesItsErrorCallback()
	{
		// Two free ports: url gets the listener and dead gets none, so the API and socket
		// addresses on it can't be reached.
		string url = "http://127.0.0.1:" + ServerFixture.FreePort(), dead = "http://127.0.0.1:" + ServerFixture.FreePort();
		var http = new HttpListener();
		http.Prefixes.Add(url + "/");
		http.Start();
		int times = 0;
		System.Threading.Tasks.Task.Run(() =>
		{
			while (http.IsListening)
			{
				HttpListenerContext c;
				// Stopping the listener in finally makes GetContext throw HttpListenerException,
				// which ends the loop.
				try { c = http.GetContext(); } catch (HttpListenerException) { return; }
				// serverinfo.php answers with three comma-separated addresses: API and socket on
				// the dead port, time on the live one. times counts /time requests. The first is
				// answered with 'soon', which is not a number, and later ones with 5000000.
				string body = c.Request.Url.AbsolutePath == "/serverinfo.php" ? dead + "/api," + url + "/time," + dead + "/socket.io/" : times++ == 0 ? "soon" : "5000000";
				c.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
				c.Response.Close();
			}
		});
		Environment.SetEnvironmentVariable("SERVERINFO_URL", url + "/serverinfo.php");
		try
		{
			var b = new Backend();
			int ready = 0;
			b.Ready(() => ready++);
			// Ready comes only after the second /time request, because the unparseable first
			// answer was retried.
			Assert.True(Host.RunUntil(() => ready > 0, 10));
			Assert.Equal(2, times);
			Assert.InRange(b.ServerTime, 5000, 5010);
			// The socket has no server here: the adapter is told the filters were confirmed, as its socket would.
			object adapter = typeof(Backend).GetField("adapter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(b);
			adapter.GetType().BaseType.GetMethod("NotifyConnect", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(adapter, null);
			string answer = null;
			// The API request to the dead port ends in the error callback with ERROR_INVALID_JSON.
			b.RequestAPI("m", "a", null, r => answer = "ok", code => answer = code);
			Assert.True(Host.RunUntil(() => answer != null, 10));
			Assert.Equal("ERROR_INVALID_JSON", answer);
		}
		finally
		{
			// Always cleared and stopped, so later tests neither read this address nor find the
			// port still held.
			Environment.SetEnvironmentVariable("SERVERINFO_URL", null);
			http.Stop();
		}
	}
}

public class RulesServerConfigTests
{
	/// <summary>
	/// Each test instance gets a fresh page.
	/// </summary>
	readonly RulesPage main = RulesPage.Fresh();

	[Fact]
	public void ConfigMessagesMergeAndRerunTheReadyCallbacks()
	{
		int runs = 0;
		// OnReady runs the callback at once, before any Config message here.
		ServerConfig.OnReady(() => runs++);
		Assert.Equal(1, runs);
		main.Push("[{'action':'Config','entries':{'RULES_A':'1','RULES_B':'x'}}]");
		main.Push("[{'action':'Config','entries':{'RULES_A':'2'}}]");
		// A Config whose entries value is not an object and one without entries leave the count at
		// 3, so only the two real merges reran the callbacks.
		main.Push("[{'action':'Config','entries':'none'},{'action':'Config'}]");
		Assert.Equal(3, runs);
		// Merging: RULES_A is overwritten with 2, RULES_B is kept from the first message, and an
		// unknown key reads as an empty string.
		Assert.Equal(2, ServerConfig.I["RULES_A"].AsInt);
		Assert.Equal("x", ServerConfig.I["RULES_B"].AsString);
		Assert.Equal("", ServerConfig.I["RULES_MISSING"].AsString);
	}

	[Fact]
	public void DictionaryIgnoresCaseMergesAndFallsBackToTheTerm()
	{
		int loads = 0;
		// OnLoad also runs at once, then once per Dictionary entry in the same push: 1 + 2 = 3.
		ServerDictionary.OnLoad(() => loads++);
		main.Push("[{'action':'Dictionary','entries':{'Rules.Hello':'Hallo'}},{'action':'Dictionary','entries':{'Rules.Bye':'Tschau'}}]");
		Assert.Equal(3, loads);
		ServerDictionary d = Root.I.Dictionary;
		// Lookups ignore case. An unknown term comes back as the term itself, lower-cased.
		Assert.Equal("Hallo", d["RULES.HELLO"]);
		Assert.Equal("Tschau", d["rules.bye"]);
		Assert.True(d.ContainsKey("Rules.Bye"));
		Assert.Equal("rules.unknown", d["Rules.Unknown"]);
	}
}

public class RulesHashLoaderTests
{
	public RulesHashLoaderTests() { RulesPage.Fresh(); }

	/// <summary>
	/// Each call adds a new object with its own HashLoader.
	/// </summary>
	static HashLoader Loader() => new GameObject("HashLoader").AddComponent<HashLoader>();

	[Fact]
	public void TheLastHashOfTheQueryLogsInAndItsUserkeyIsKept()
	{
		// With two hash parameters, the last one (h2) is used. Startup waits until HashLogin is
		// answered and then carries the userkey that answer returned.
		Loader().LoadHashFromQuerystring("?lang=de&hash=h1&hash=h2");
		Assert.Contains("\"hash\":\"h2\"", Assert.Single(RulesPage.Sent("HashLogin")));
		Assert.Empty(RulesPage.Sent("Startup"));
		RulesPage.Answer("\"action\":\"HashLogin\"", "{'userkey':'key-h2'}");
		Assert.Equal("key-h2", Root.I.Backend.Userkey);
		Assert.Contains("\"userkey\":\"key-h2\"", Assert.Single(RulesPage.Sent("Startup")));
	}

	[Fact]
	public void WithoutAHashOrAfterAFailedLoginTheGameStillStarts()
	{
		// The two queries without a hash start at once. The failed login of the third still leads
		// to Startup, so 3 in all with one HashLogin. The error code shows as an alert,
		// lower-cased after 'errorcode.'.
		Loader().LoadHashFromQuerystring("?lang=de");
		Loader().LoadHashFromQuerystring("?x");
		Loader().LoadHashFromQuerystring("?hash=bad");
		RulesPage.Answer("\"action\":\"HashLogin\"", "{'success':false,'errorcode':'BAD_HASH'}");
		Assert.Equal(3, RulesPage.Sent("Startup").Length);
		Assert.Single(RulesPage.Sent("HashLogin"));
		Assert.Equal(new[] { "errorcode.bad_hash" }, RulesPage.Alerts());
	}
}
