// Job tests: other players, the map's course and what the operator decides.
using System;
using System.Linq;
using Xunit;

public class JobsSocial : JobTest
{
	public JobsSocial(ServerFixture server) : base(server) { }

	const string Chat = "UI/Game/HUD/Chat/";

	[Fact]
	public void ChatMessage()
	{
		var a = Alice();
		var b = Start("bob-key");
		b.WaitShow("UI/Home/Nick: bob");
		a.Send("type " + Chat + "Input x"); // one character is not sent
		a.Send("click " + Chat + "Send");
		a.Send("type " + Chat + "Input hello bob");
		a.Send("click " + Chat + "Send");
		foreach (var p in new[] { a, b })
			Assert.Contains(Chat + "Messages/chatentry(Clone)/Username: alice\n", p.WaitShow("chatentry(Clone)/Message: hello bob"));
		Assert.Equal("hello bob", Server.State().RootElement.GetProperty("chat").EnumerateArray().Single().GetProperty("message").GetString());
	}

	[Fact]
	public void Quests()
	{
		var p = Alice();
		// The quest ids arrive with the map, the quest is fetched and its behaviour connects and starts.
		p.WaitShow("UI/Home/Quests/QuestBehavior/State: started");
		// The scene's behaviour sends no messages of its own, so the server's answer to one is pushed.
		Server.Admin("{\"op\":\"push\",\"filter\":{\"userid\":1},\"packages\":[{\"action\":\"QuestMessage\",\"id\":1,\"module\":\"QuestBehavior\",\"data\":{\"goal\":\"move\"}},{\"action\":\"CompleteQuest\",\"id\":1}]}");
		// On completion the behaviour ends and disconnects: its object goes inactive.
		p.WaitShow(s => s.Contains("view Home") && !s.Contains("QuestBehavior"));
		// The next map's quests drive the same behaviour.
		Server.Admin("{\"op\":\"mapend\"}");
		p.WaitShow("view MapEnd");
		p.Send("click UI/MapEnd/JoinMap");
		p.WaitShow("UI/Home/Quests/QuestBehavior/State: started");
	}

	[Fact]
	public void Highscore()
	{
		var p = Alice();
		p.Send("click UI/Game/HUD/HighscoreButton");
		var s = p.WaitShow("HighscoreRow(Clone)[1]/nick: bob");
		const string row = "UI/Highscore/Content/HighscoreRow(Clone)/";
		foreach (var t in new[] { "nick: alice", "map: Frontier", "mapscore: 350", "wonMaps: 3", "looseMaps: 1", "totalScore: 5,750", "online: online" })
			Assert.Contains(row + t + "\n", s);
		Assert.Contains("HighscoreRow(Clone)[1]/online: offline\n", s);
		Assert.Contains("UI/Highscore/League: 2\n", s);
		Assert.DoesNotContain("HighscoreRow(Clone)[2]", s);
	}

	[Fact]
	public void MapScore()
	{
		var p = Alice();
		Assert.Contains("MapScore/f1: 1,200\nUI/Game/HUD/MapScore/f2: 900\n", p.Show());
		Server.Push("{\"action\":\"MapScore\",\"fractions\":[{\"fractionid\":1,\"battlescore\":1500},{\"fractionid\":2,\"battlescore\":2500}]}");
		p.WaitShow("MapScore/f1: 1,500\nUI/Game/HUD/MapScore/f2: 2,500\n");
	}

	[Fact]
	public void MapEndAndNextMap()
	{
		var p = Alice();
		Server.Admin("{\"op\":\"mapend\",\"winnerFraction\":1}");
		var s = p.WaitShow("view MapEnd");
		foreach (var t in new[] { "Headline/MapEndWinHeadline(Clone): You won the map!", "UserScore/MapEndUserScore(Clone)/value: 350",
			"FractionScore/MapEndFractionScore_f1(Clone)/value: 1,200", "FractionScore/MapEndFractionScore_f2(Clone)/value: 900", "BottomLabel/MapEndIncreaseLeagueLabel(Clone): You reached league 3!" })
			Assert.Contains("UI/MapEnd/" + t, s);
		p.Send("click UI/MapEnd/JoinMap");
		s = p.WaitShow("UI/Home/League: League 3");
		Assert.Contains("UI/Home/MapScore: 0", s);
		Assert.Equal(2, Server.Account("alice").GetProperty("mapid").GetInt32());
		Assert.Contains(1, Online());
	}

	[Fact]
	public void Ban()
	{
		Server.Admin("{\"op\":\"ban\",\"userid\":1}");
		Start("alice-key").WaitShow("view Ban");
	}

	[Fact]
	public void Maintenance()
	{
		var end = DateTimeOffset.Now.AddSeconds(8);
		Server.Admin("{\"op\":\"config\",\"key\":\"MAINTENANCE_DATE_END\",\"value\":\"" + end.ToUnixTimeSeconds() + "\"}");
		var p = Start("alice-key");
		var s = p.WaitShow("view Maintenance");
		Assert.Contains("UI/Maintenance/Description: Maintenance until today " + end.ToString("HH:mm"), s);
		Assert.DoesNotContain("view Game", s);
		// The end is moved while the view shows: it shows the end in force.
		end = end.AddMinutes(3);
		Server.Admin("{\"op\":\"config\",\"key\":\"MAINTENANCE_DATE_END\",\"value\":\"" + end.ToUnixTimeSeconds() + "\"}");
		p.WaitShow("UI/Maintenance/Description: Maintenance until today " + end.ToString("HH:mm"));
		Server.Admin("{\"op\":\"config\",\"key\":\"MAINTENANCE_DATE_END\",\"value\":\"0\"}");
		p.WaitShow("UI/Home/Nick: alice", 20); // reloaded once it is over
	}

	[Fact]
	public void ClientUpdate()
	{
		Server.Admin("{\"op\":\"config\",\"key\":\"LAST_CLIENT_VERSION\",\"value\":\"2\"}");
		var p = Start("alice-key");
		Assert.DoesNotContain("view Game", p.WaitShow("view Update"));
		p.Send("click UI/Update/UpdateButton");
		p.ReadUntil("OpenURL https://update.example/");
	}

	[Fact]
	public void OfflineAndRemovedPlayers()
	{
		var p = Alice();
		Server.Admin("{\"op\":\"offline\",\"userid\":2}");
		p.WaitShow(s => !s.Contains("fleet 2 "));
		Server.Api("module=game&action=Enter&userkey=bob-key&pull=userkey"); // Bob is back
		p.WaitShow("fleet 2 (230, 180) user 2 bob");
		Server.Admin("{\"op\":\"remove\",\"userid\":2}");
		var s = p.WaitShow(x => !x.Contains("fleet 2 ") && !x.Contains("base 2 "));
		Assert.Contains("base 3 (200, 100) user 0 ", s);

		Server.Admin("{\"op\":\"offline\",\"userid\":1}");
		p.WaitShow("view Offline");
		// Reload while the server no longer knows the key: Loading never ends and gives way to Offline after 60 s.
		Server.Admin("{\"op\":\"user\",\"userid\":1,\"set\":{\"userkey\":\"alice-elsewhere\"}}");
		p.Send("click UI/Offline/Reload");
		p.WaitShow("view Loading");
		p.WaitShow(x => x.Contains("view Offline") && !x.Contains("view Loading"), 75);
	}

	[Fact]
	public void AttackAlert()
	{
		var p = Alice();
		const string sign = "UI/Game/HUD/AttackAlert/Sign: Under attack!";
		Assert.DoesNotContain(sign, p.Show());
		Server.Api("module=battle&action=FleetAttackFleet&userkey=bob-key&id=2&opponent=1");
		p.WaitShow(sign);
		// Alice's unit 1 falls, the attack is over.
		p.WaitShow(s => !s.Contains("  unit 1 ") && !s.Contains(sign), 20);
	}
}
