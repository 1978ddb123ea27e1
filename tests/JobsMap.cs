// Job tests: what is on the map and what a player does there.
using System;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>
/// Checks what the map shows for bases, fleets, map objects, the camera and resources, and what
/// taps and menu clicks do there, while admin and api calls change the world underneath. Taps use
/// map coordinates (x, z). Alice's main base is at (100, 100), with the Headquarters at x 94, the
/// Mine at 98 and the Trade post at 102 on row 103, and her fleet 1 is at (130, 100). Before
/// tapping, tests close Home and any alerts, because both block taps on the map. Fleet reads one
/// fleet's server record, and Distance measures how close a path segment comes to a point.
/// </summary>
public class JobsMap : JobTest
{
	public JobsMap(ServerFixture server) : base(server) { }

	/// <summary>
	/// Menu is the open building menu. Production is the first production button, and later buttons
	/// carry suffixes such as "[2]".
	/// </summary>
	const string Menu = "UI/Game/HUD/BuildingMenu(Clone)/", Production = "UI/Production/Buttons/ProductionButton(Clone)";

	/// <summary>Taps a building of Alice's base (at z 103) until its menu shows.</summary>
	static void OpenMenu(PlayerProcess p, int x, string label) => p.Until("tap " + x + " 103", Menu + "Label: " + label);

	/// <summary>
	/// First throws when no fleet has the id.
	/// </summary>
	JsonElement Fleet(int id) => Server.State().RootElement.GetProperty("fleets").EnumerateArray().First(f => f.GetProperty("id").GetInt32() == id);

	[Fact]
	public void BasesOnTheMap()
	{
		var p = Alice();
		var s = p.Show();
		// A base line is followed by its buildings, indented two spaces, and their weapons,
		// indented four.
		Assert.Contains("base 1 (100, 100) user 1 alice fraction 1 main\n  building hq id 1 step 1 level 1\n  building mine id 2 step 1 level 1\n"
			+ "  building trade id 3 step 1\n  building defense id 4 step 1\n    weapon 1 id 1 health 150\n", s);
		var b3 = Block(s, "base 3 ");
		Assert.StartsWith("base 3 (200, 100) user 2 bob fraction 2 resource", b3);
		Assert.Contains("building mine id 9 step 1 level 1", b3);
		Assert.DoesNotContain("hq", b3); // only the buildings the base has are active
		// A neutral base has user 0 and an empty name, which leaves two spaces before "fraction".
		Assert.Contains("base 4 (130, 160) user 0  fraction 0 resource", s);
		// Another player upgrades: the base shows the running task with its countdown, then the new level.
		Server.Api("module=building&action=Increase&userkey=bob-key&buildingid=5");
		// The task line gives the remaining seconds, so anything from 1 to 3 is accepted.
		p.WaitShow(x => Regex.IsMatch(Block(x, "base 2 "), "  task build [1-3]s\n"));
		// Once the upgrade finishes, the step and level are both 2 and the task line is gone.
		p.WaitShow(x => Block(x, "base 2 ").Contains("building hq id 5 step 2 level 2") && !Block(x, "base 2 ").Contains("task"), 10);
	}

	[Fact]
	public void BuildingTasks()
	{
		var p = Alice();
		CloseHome(p);
		OpenMenu(p, 98, "Mine");
		Assert.Contains(Menu + "Increase [button]: Upgrade (80)", p.Show());
		p.Send("click " + Menu + "Increase");
		// 1000 metal minus the upgrade cost of 80 leaves 920.
		p.WaitShow(x => x.Contains("  task build") && x.Contains("Resources/metal: 920"));
		OpenMenu(p, 98, "Mine");
		p.Send("click " + Menu + "Harvest");
		OpenMenu(p, 102, "Trade post");
		p.Send("click " + Menu + "Transfer");
		// The transfer costs another 100, so 920 becomes 820.
		p.WaitShow(x => x.Contains("  task transfer") && x.Contains("Resources/metal: 820"));
		// Allows 15 seconds for every task to end, by which time metal, oil and the mine's step
		// have all changed.
		p.WaitShow(x => x.Contains("metal: 1,020") && x.Contains("oil: 520") && x.Contains("building mine id 2 step 2 level 2") && !x.Contains("  task"), 15);
		// bases[0].buildings[1] is base 1's mine (id 2) in the server record.
		Assert.Equal(2, Server.State().RootElement.GetProperty("bases")[0].GetProperty("buildings")[1].GetProperty("step").GetInt32());

		OpenMenu(p, 98, "Mine");
		p.Send("click " + Menu + "PremiumHarvest");
		// The premium harvest takes diamonds from the seed's 30 down to 25.
		p.WaitShow(x => x.Contains("diamonds: 25") && x.Contains("  task harvest"));

		Server.Admin("{\"op\":\"resources\",\"userid\":1,\"resources\":{\"metal\":0}}");
		p.WaitShow("metal: 0");
		OpenMenu(p, 94, "Headquarters");
		// "(red)" marks a cost the player cannot pay, here 0 metal against 100.
		Assert.Contains(Menu + "Increase [button]: Upgrade (100) (red)", p.Show());
		p.Send("click " + Menu + "Increase");
		p.WaitShow(": Not possible right now. [Ok]");
	}

	[Fact]
	public void ProduceUnits()
	{
		var p = Alice();
		CloseHome(p);
		OpenMenu(p, 94, "Headquarters");
		p.Send("click " + Menu + "Production");
		var s = p.WaitShow("view Production");
		// Each cost is shown as a Costs_<resource>/Amount line under the button.
		Assert.Contains(Production + "/Name: Engineer\n" + Production + "/Costs_metal/Amount: 50\n", s);
		Assert.Contains(Production + "[2]/Name: Artillery", s);
		p.Send("click " + Production);
		// The engineer costs 50 (1000 to 950), and the view closes once production starts.
		s = p.WaitShow(x => x.Contains("  task production") && x.Contains("metal: 950"));
		Assert.DoesNotContain("view Production", s);
		// The new unit 6 joins fleet 1 when the task ends.
		p.WaitShow(x => Block(x, "fleet 1 ").Contains("  unit 6 ") && !x.Contains("  task"), 10);

		// The artillery needs a blueprint: without diamonds the shop shows, with them it is bought.
		Server.Admin("{\"op\":\"resources\",\"userid\":1,\"resources\":{\"diamonds\":0}}");
		// Round 0 has no diamonds and gets the shop. Round 1 has 30 and buys the blueprint.
		for (int round = 0; round < 2; round++)
		{
			OpenMenu(p, 94, "Headquarters");
			p.Send("click " + Menu + "Production");
			p.WaitShow(Production + "[2]/Name: Artillery");
			p.Send("click " + Production + "[2]");
			Assert.Contains("UI/UnitPremiumView/Description: You need the blueprint for Artillery.", p.WaitShow("view UnitPremiumView"));
			p.Send("click UI/UnitPremiumView/Buy");
			// The second round skips the shop steps, and the purchase result is checked after the
			// loop.
			if (round == 1) break;
			Assert.Contains("view Shop", p.WaitShow(": Not enough diamonds. [Ok]"));
			CloseAlerts(p);
			p.Send("click UI/Shop/Close");
			Server.Admin("{\"op\":\"resources\",\"userid\":1,\"resources\":{\"diamonds\":30}}");
			p.WaitShow(x => x.Contains("diamonds: 30") && !x.Contains("view Shop"));
		}
		Assert.Contains("view Production", p.WaitShow(": Blueprint bought. [Ok]"));
		// The bought blueprint is the account's first premium entry.
		Assert.Equal(2, Server.Account("alice").GetProperty("premium")[0].GetProperty("premiumfeatureid").GetInt32());

		// A button shown disabled (unaffordable when the view opened) neither pays nor sends.
		CloseAlerts(p);
		p.Send("click UI/Production/Close");
		// 40 metal is below the engineer's 50 when the view opens, so its button is disabled. The
		// later raise to 100 must not enable it.
		Server.Admin("{\"op\":\"resources\",\"userid\":1,\"resources\":{\"metal\":40}}");
		p.WaitShow("metal: 40");
		OpenMenu(p, 94, "Headquarters");
		p.Send("click " + Menu + "Production");
		p.WaitShow(Production + "/Name: Engineer");
		Server.Admin("{\"op\":\"resources\",\"userid\":1,\"resources\":{\"metal\":100}}");
		p.WaitShow("metal: 100");
		p.Send("click " + Production);
		p.Send("click UI/Production/Close");
		OpenMenu(p, 94, "Headquarters");
		s = p.Show();
		// Metal is still 100, so Upgrade shows no "(red)", and no production task was started.
		Assert.Contains(Menu + "Increase [button]: Upgrade (100)\n", s);
		Assert.DoesNotContain("  task production", s);

		// Production data that lacks one of the building's units: the view lists the others.
		Server.Push("{\"action\":\"Production\",\"productions\":[{\"id\":3,\"name\":\"engineer\",\"costs\":{\"metal\":50},\"requiredStep\":1,\"unitdataid\":3,\"premiumfeatureid\":0}]}");
		// Gives the player time to take in the push before Production opens again.
		p.Send("wait 1");
		p.Send("click " + Menu + "Production");
		p.WaitShow(x => x.Contains(Production + "/Name: Engineer") && !x.Contains("Artillery"));
	}

	[Fact]
	public void FleetsOnTheMap()
	{
		var p = Alice();
		var s = p.Show();
		// Unit lines give each unit's position and health. Unit 3 starts damaged at 60.
		Assert.Contains("fleet 1 (130, 100) user 1 alice fraction 1\n  unit 1 (125, 100) health 100\n  unit 2 (130, 100) health 100\n  unit 3 (135, 100) health 60\n", s);
		Assert.Contains("fleet 2 (230, 180) user 2 bob fraction 2", s);
		// A new player joins: its fleet is pushed to the map.
		Server.Api("module=user&action=CreateUser&username=zed&userkey=zed-key");
		s = p.WaitShow("fleet 3 (130, 300) user 3 zed");
		Assert.Contains("  unit 6 (125, 300) health 100\n  unit 7 (130, 300) health 100\n  unit 8 (135, 300) health 60\n", Block(s, "fleet 3 "));
	}

	[Fact]
	public void SelectAndMoveFleet()
	{
		var p = Alice();
		CloseHome(p);
		Select(p, 1, 130, 100);
		p.Until("tap 130 100", x => !Selected(x, 1)); // tapping it again deselects
		Select(p, 1, 130, 100);
		p.Send("tap 110 155"); // behind the rock at (130, 130): the straight way passes 10.3 from its centre
		JsonElement path = default;
		// Polls the server up to 100 times, 100 ms apart, until the fleet has a path array. The
		// sleep sits in the for clause.
		for (int i = 0; i < 100 && path.ValueKind != JsonValueKind.Array; i++, Thread.Sleep(100)) path = Fleet(1).GetProperty("path");
		var pts = path.EnumerateArray().Select(q => (x: q.GetProperty("x").GetDouble(), y: q.GetProperty("y").GetDouble())).ToArray();
		// The smallest distance from the rock to any segment between consecutive path points.
		double min = Enumerable.Range(1, pts.Length - 1).Min(i => Distance(pts[i - 1], pts[i], (130, 130)));
		Assert.True(min > 13, "the path passes the rock (radius 8, fleet radius 6) at " + min);
		Assert.Contains("moving", Line(p.WaitShow(x => Line(x, "fleet 1 ").Contains("moving")), "fleet 1 "));
		// The regex needs the line to end after "fraction 1", so the fleet has stopped moving.
		p.WaitShow(x => Regex.IsMatch(x, "fleet 1 \\(110, 155\\) user 1 alice fraction 1\\n"), 20);

		// 10 oil is not enough for a move.
		Server.Admin("{\"op\":\"resources\",\"userid\":1,\"resources\":{\"oil\":10}}");
		Select(p, 1, 110, 155);
		p.Send("tap 150 100");
		p.WaitShow(": Not enough oil to move. [Ok]");
	}

	/// <summary>
	/// Projects c onto segment ab and clamps t to [0, 1]. For a (0, 0), b (10, 0) and c (5, 3): l =
	/// 100, t = 0.5, the nearest point is (5, 0) and the distance is 3. For c (15, 0), t clamps to
	/// 1 and the distance is 5. A zero-length segment gives t 0, the distance to a.
	/// </summary>
	static double Distance((double x, double y) a, (double x, double y) b, (double x, double y) c)
	{
		double dx = b.x - a.x, dy = b.y - a.y, l = dx * dx + dy * dy;
		double t = l == 0 ? 0 : Math.Clamp(((c.x - a.x) * dx + (c.y - a.y) * dy) / l, 0, 1);
		return Math.Sqrt(Math.Pow(a.x + t * dx - c.x, 2) + Math.Pow(a.y + t * dy - c.y, 2));
	}

	[Fact]
	public void Fight()
	{
		var p = Alice();
		CloseHome(p);
		Select(p, 1, 130, 100);
		p.Send("tap 200 100"); // Bob's resource base: its weapon 5
		Server.Api("module=battle&action=FleetAttackFleet&userkey=bob-key&id=2&opponent=1"); // Bob's fleet attacks Alice's unit 1
		// Weapon 5 starts at 150 health, and the regex accepts 1 to 99, a hit that has not yet
		// destroyed it.
		p.WaitShow(x => Regex.IsMatch(Block(x, "base 3 "), "weapon 1 id 5 health [1-9][0-9]?\\n"));
		p.WaitShow(x => !x.Contains("  unit 1 ") && x.Contains("  unit 2 "), 15); // the dead unit leaves its fleet
		Assert.DoesNotContain(Fleet(1).GetProperty("units").EnumerateArray(), u => u.GetProperty("id").GetInt32() == 1);
		// The weapon falls to 0 and later returns to its full 150.
		p.WaitShow("weapon 1 id 5 health 0\n", 15);
		p.WaitShow("weapon 1 id 5 health 150\n", 15); // respawn
	}

	[Fact]
	public void TakeOverBase()
	{
		var p = Alice();
		CloseHome(p);
		// maxbases 1 allows no extra base, since the main base counts.
		Server.Admin("{\"op\":\"user\",\"userid\":1,\"set\":{\"maxbases\":1}}");
		Select(p, 1, 130, 100);
		p.Send("tap 130 160");
		p.WaitShow(": You can hold at most 0 extra bases. [Ok]");
		CloseAlerts(p);
		Server.Admin("{\"op\":\"user\",\"userid\":1,\"set\":{\"maxbases\":3}}");
		// A neutral main base and a neutral base far away.
		Server.Push("{\"action\":\"base\",\"id\":8,\"userid\":0,\"fractionid\":0,\"username\":\"\",\"baselocation\":{\"x\":60,\"y\":40,\"appearance\":1,\"type\":\"main\"},\"buildings\":[]},"
			+ "{\"action\":\"base\",\"id\":9,\"userid\":0,\"fractionid\":0,\"username\":\"\",\"baselocation\":{\"x\":60,\"y\":260,\"appearance\":2,\"type\":\"resource\"},\"buildings\":[]}");
		// Waits until the pushed bases are on the map before tapping them.
		p.WaitShow("base 9 ");
		// Each tap is a base the fleet may not take, paired with its refusal.
		foreach (var (tap, hint) in new[] { ("60 40", "A main base cannot be taken over."), ("60 260", "Your fleet is too far from the base.") })
		{
			Select(p, 1, 130, 100);
			p.Send("tap " + tap);
			p.WaitShow(": " + hint + " [Ok]");
			CloseAlerts(p);
		}
		Select(p, 1, 130, 100);
		p.Send("tap 130 160");
		// The neutral base 4 becomes alice's, and bases[3] is its server record.
		p.WaitShow("base 4 (130, 160) user 1 alice fraction 1", 20);
		Assert.Equal(1, Server.State().RootElement.GetProperty("bases")[3].GetProperty("userid").GetInt32());
	}

	[Fact]
	public void FogOfWar()
	{
		var p = Alice();
		CloseHome(p);
		var s = p.Show();
		// Objects out of view end with " hidden". Bob's base 3 and fleet 2 are hidden, while the
		// neutral base 4 and alice's own objects are not.
		Assert.EndsWith(" hidden", Line(s, "base 3 "));
		Assert.EndsWith(" hidden", Line(s, "fleet 2 "));
		Assert.DoesNotContain("hidden", Line(s, "base 4 ") + Line(s, "base 1 ") + Line(s, "fleet 1 "));
		Select(p, 1, 130, 100);
		p.Send("tap 160 100"); // within the fleet's view range (50) of Bob's base at (200, 100)
		s = p.WaitShow(x => !Line(x, "base 3 ").Contains("hidden"), 15);
		// Bob's other base, base 2, stays hidden.
		Assert.EndsWith(" hidden", Line(s, "base 2 "));
	}

	[Fact]
	public void Resources()
	{
		var p = Alice();
		Assert.Contains("Resources/metal: 1,000\nUI/Game/HUD/Resources/oil: 500\nUI/Game/HUD/Resources/diamonds: 30\n", p.Show());
		Server.Admin("{\"op\":\"resources\",\"userid\":1,\"resources\":{\"metal\":12345,\"oil\":1234567890}}");
		// 1234567890 oil is shortened to "1,234 M".
		Assert.Contains("Resources/oil: 1,234 M", p.WaitShow("Resources/metal: 12,345"));
		CloseHome(p);
		OpenMenu(p, 98, "Mine");
		Assert.Contains(Menu + "Increase [button]: Upgrade (80)", p.Show());
		p.Send("click " + Menu + "Increase");
		// 12,345 minus the upgrade cost of 80 leaves 12,265.
		p.WaitShow("Resources/metal: 12,265");
	}

	[Fact]
	public void JumpKeys()
	{
		var p = Alice();
		CloseHome(p);
		// Gives alice base 4 at (130, 160), a second base to jump to.
		Server.Push("{\"action\":\"base\",\"id\":4,\"userid\":1,\"fractionid\":1,\"username\":\"alice\",\"baselocation\":{\"x\":130,\"y\":160,\"appearance\":2,\"type\":\"resource\"},\"buildings\":[{\"id\":11,\"name\":\"mine\",\"step\":1,\"tasks\":[]}]}");
		p.WaitShow("base 4 (130, 160) user 1 alice");
		// Reads the camera line from a fresh show.
		string Camera() => Line(p.Show(), "camera ");
		Key(p, "JumpToFleetBattle"); // no fleet in battle
		// The camera sits 25 below its target's z: the main base at (100, 100) gives (100, 75),
		// base 4 at (130, 160) gives (130, 135), and fleet 1 at (130, 100) gives (130, 75).
		Assert.Equal("camera (100, 75)", Camera());
		Key(p, "JumpToBase"); // nearest first: the main base, where the camera already is
		Key(p, "JumpToBase");
		Assert.Equal("camera (130, 135)", Camera());
		Key(p, "JumpToMainBase");
		Assert.Equal("camera (100, 75)", Camera());
		Key(p, "JumpToMainBase");
		Assert.Equal("camera (100, 75)", Camera());
		Key(p, "JumpToBase");
		Key(p, "JumpToBase");
		Assert.Equal("camera (130, 135)", Camera());
		Key(p, "JumpToFleet");
		var s = p.Show();
		// Jumping to the fleet also selects it.
		Assert.Equal("camera (130, 75)", Line(s, "camera "));
		Assert.True(Selected(s, 1));
		p.Send("tap 200 100");
		// Tapping Bob's base at (200, 100) puts fleet 1 into battle.
		p.WaitShow(x => Line(x, "fleet 1 ").Contains("battle"));
		Key(p, "JumpToMainBase");
		Key(p, "JumpToFleetBattle");
		// With a fleet in battle, the key moves the camera from the main base back to (130, 75).
		Assert.Equal("camera (130, 75)", Camera());
	}

	[Fact]
	public void MapObjects()
	{
		// On a device whose culture writes decimals with a comma, the upload still sends valid JSON.
		var p = Start("alice-key", locale: "de_DE.UTF-8");
		// The three seed map objects.
		Assert.Contains("mapobject 1 rock (130, 130)\nmapobject 2 rock (250, 230)\nmapobject 3 tree (70, 140)\n", p.WaitShow("UI/Home/Nick: alice"));
		Server.Push("{\"action\":\"MapObjects\",\"objects\":[{\"id\":1,\"mapobjectdataid\":1,\"x\":50,\"y\":60,\"rotation\":90.5,\"mapobjectdata\":{\"name\":\"rock\",\"radius\":8,\"solid\":true}},"
			+ "{\"id\":2,\"mapobjectdataid\":2,\"x\":70,\"y\":140,\"rotation\":0,\"mapobjectdata\":{\"name\":\"tree\",\"radius\":3,\"solid\":false}}]}");
		// The pushed list replaces all objects, so the rock at (250, 230) is gone.
		Assert.DoesNotContain("(250, 230)", p.WaitShow("mapobject 1 rock (50, 60)"));
		p.Send("click UI/Game/HUD/UploadMapData");
		p.WaitShow(": done [Ok]");
		var objects = Server.State().RootElement.GetProperty("objects").EnumerateArray().ToArray();
		// Each object is reduced to "dataid@x,y" and sorted, so the order of the server record
		// does not matter.
		Assert.Equal(new[] { "1@50,60", "2@70,140" }, objects.Select(o => o.GetProperty("mapobjectdataid") + "@" + o.GetProperty("x") + "," + o.GetProperty("y")).OrderBy(x => x));
		// Rotation 90.5 arrives as a number, where German decimal formatting would have written
		// 90,5.
		Assert.InRange(objects.Single(o => o.GetProperty("x").GetInt32() == 50).GetProperty("rotation").GetDouble(), 90.4, 90.6);
	}
}
