// Rules of the game managers: resources, task buttons, battle targets and health, fog of war, quest routing, jump keys.
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RulesResourceTests
{
	/// <summary>
	/// Each test instance starts a fresh game page.
	/// </summary>
	readonly RulesPage main = RulesPage.Game();

	static ResourceManager Res => Root.I.Game.ResourceManager;

	/// <summary>
	/// Costs come from JSON passed through RulesPage.J and then parsed.
	/// </summary>
	static JSONNode Costs(string json) => JSON.Parse(RulesPage.J(json));

	[Fact]
	public void NothingIsAffordableBeforeTheFirstSnapshot()
	{
		// Before any resources message, even a cost of 0 is neither affordable nor payable.
		Assert.False(Res.Check("metal", 0));
		Assert.False(Res.Pay("metal", 0));
	}

	[Fact]
	public void EachCostIsCheckedAndPaymentsAreAllOrNothing()
	{
		// Traced with metal 100 and oil 5: exactly 100 is affordable, 100.5 is not, and an unknown
		// resource fails even at 0. With factor 2, metal 80 fits but oil 6 does not.
		main.Push("[{'action':'resources','metal':100,'oil':5}]");
		Assert.True(Res.Check("metal", 100));
		Assert.False(Res.Check("metal", 100.5));
		Assert.False(Res.Check("gold", 0));
		Assert.False(Res.Check("gold", 1));
		Assert.False(Res.Check(Costs("{'metal':40,'oil':3}"), 2));
		// Oil 10 exceeds 5, so nothing is paid at all; metal is still 100.
		Assert.False(Res.Pay(Costs("{'metal':50,'oil':10}")));
		Assert.Equal(100, Res.Current["metal"].AsDouble);
		// Paying 50 and 5 leaves 50 and 0. Paying 20 leaves 30, and 31 is then refused.
		Assert.True(Res.Pay(Costs("{'metal':50,'oil':5}")));
		Assert.True(Res.Pay("metal", 20));
		Assert.False(Res.Pay("metal", 31));
		Assert.Equal(30, Res.Current["metal"].AsDouble);
		Assert.Equal(0, Res.Current["oil"].AsDouble);
		// A new snapshot replaces the old one whole. Oil is not in it, so oil is unknown and fails
		// even at 0.
		main.Push("[{'action':'resources','metal':7}]");
		Assert.False(Res.Check("oil", 0));
	}
}

public class RulesTaskButtonTests
{
	readonly RulesPage main = RulesPage.Game();
	readonly Base baseObj = RulesPage.Add<Base>("base");
	readonly Building building;

	public RulesTaskButtonTests()
	{
		// Registers a tag prefab with a TextMesh label and a Countdown for each of the three task
		// types.
		foreach (string type in new[] { "build", "harvest", "transfer" })
		{
			var tag = RulesPage.Add<Tag>("BuildTask_" + type);
			tag.Label = tag.gameObject.AddComponent<TextMesh>();
			tag.gameObject.AddComponent<Countdown>();
			Host.RegisterPrefab("BuildTask_" + type, tag.gameObject);
		}
		building = RulesPage.Add<Building>("mine", baseObj);
		building.Name = "mine";
		baseObj.Buildings = new[] { building };
		// Mine data: increasing costs 50 metal, harvesting takes 600, and a transfer has amount 10
		// of oil and value 30.
		Data("'increaseCosts':{'metal':50},'harvestDuration':600,'transferAmount':10,'transferRes':'oil','transferValue':30");
	}

	/// <summary>
	/// Feeds the mine (id 3, step 0, no tasks) with the given fields through Building.Receive. Each
	/// call replaces the earlier data, which the harvest test relies on.
	/// </summary>
	void Data(string fields) => building.Receive(JSON.Parse(RulesPage.J("{'buildings':[{'name':'mine','id':3,'step':0,'tasks':[]," + fields + "}]}")), baseObj);

	static T Button<T>() where T : TaskBtn
	{
		var button = RulesPage.Add<T>(typeof(T).Name);
		// A Text child serves as the label; the tests read its text and colour.
		button.Label = RulesPage.Add<Text>("label", button);
		return button;
	}

	static IncreaseButton Increase()
	{
		var button = Button<IncreaseButton>();
		// The cost icon goes into the costsIcon field through RulesPage.Set.
		RulesPage.Set(button, "costsIcon", RulesPage.Add<ResourceIcon>("icon", button));
		return button;
	}

	static double Metal => Root.I.Game.ResourceManager.Current["metal"].AsDouble;

	[Fact]
	public void IncreasePaysSendsAndBlocksFurtherBuildsWhileLoading()
	{
		// Traced: 120 metal covers the cost of 50, so the label is white. Starting pays at once,
		// leaving 70, and sends Increase with the building id as the string '3'.
		main.Push("[{'action':'resources','metal':120}]");
		var button = Increase();
		button.SetBuilding(building);
		Assert.Equal(Color.white, button.Label.color);
		button.StartTask();
		Assert.Equal(70, Metal);
		Assert.Contains("\"buildingid\":\"3\"", Assert.Single(RulesPage.Sent("Increase")));
		Assert.True(baseObj.TaskRunning("build"));
		// A second start while the build runs only raises the 'invalid' alert. There is no second
		// request and no second payment, though 70 would still cover 50.
		button.StartTask();
		Assert.Equal(new[] { "invalid" }, RulesPage.Alerts());
		Assert.Single(RulesPage.Sent("Increase"));
		Assert.Equal(70, Metal);
	}

	[Fact]
	public void UnaffordableIncreaseIsRedAndNeitherPaysNorSends()
	{
		// 49 is one short of 50: the label is red, and starting only alerts, with nothing sent or
		// paid.
		main.Push("[{'action':'resources','metal':49}]");
		var button = Increase();
		button.SetBuilding(building);
		Assert.Equal(Color.red, button.Label.color);
		button.StartTask();
		Assert.Equal(new[] { "invalid" }, RulesPage.Alerts());
		Assert.Empty(RulesPage.Sent("Increase"));
		Assert.Equal(49, Metal);
	}

	[Fact]
	public void HarvestShowsOnlyWithADurationAndWaitsForTheBasesHarvest()
	{
		var button = Button<HarvestButton>();
		// A duration of 0 hides the button; 600 shows it with '10 min'.
		Data("'harvestDuration':0");
		button.SetBuilding(building);
		Assert.False(button.gameObject.activeSelf);
		Data("'harvestDuration':600");
		button.SetBuilding(building);
		Assert.True(button.gameObject.activeSelf);
		Assert.Equal("10 min", button.Label.text);
		Assert.Equal(Color.white, button.Label.color);
		// A harvest that is still loading turns the label red.
		building.AddLoadingTask("harvest");
		button.SetBuilding(building);
		Assert.Equal(Color.red, button.Label.color);
	}

	[Fact]
	public void TransferNeedsTheAmountOfItsOwnResource()
	{
		// Oil 9 is short of the 10 to transfer, so all three texts turn red despite 1000 metal.
		// Only the transfer's own resource counts.
		main.Push("[{'action':'resources','metal':1000,'oil':9}]");
		var button = Button<TransferButton>();
		Text from = RulesPage.Add<Text>("from", button), to = RulesPage.Add<Text>("to", button);
		RulesPage.Set(button, "FromValue", from);
		RulesPage.Set(button, "ToValue", to);
		button.SetBuilding(building);
		Assert.Equal(new[] { "10", "30" }, new[] { from.text, to.text });
		Assert.Equal(new[] { Color.red, Color.red, Color.red }, new[] { button.Label.color, from.color, to.color });
		// With oil 25 and metal 0 the label turns white. Starting pays the 10, leaving 15, and
		// sends one Transfer.
		main.Push("[{'action':'resources','metal':0,'oil':25}]");
		button.SetBuilding(building);
		Assert.Equal(Color.white, button.Label.color);
		button.StartTask();
		Assert.Equal(15, Root.I.Game.ResourceManager.Current["oil"].AsDouble);
		Assert.Single(RulesPage.Sent("Transfer"));
	}
}

/// <summary>What holds a battle item in the test: owner, fraction, fog of war item; counts deaths.</summary>
class RulesHolder : MonoBehaviour, IBattleItemContainer, IBattleObject
{
	/// <summary>
	/// User and Fraction back UserId and FractionId. Deaths counts Die calls, so tests can see how
	/// often the container was told to die.
	/// </summary>
	public long User, Fraction;
	public int Deaths;
	public long UserId { get { return User; } }
	public long FractionId { get { return Fraction; } }
	/// <summary>
	/// The fog item is looked up on the same object at every call.
	/// </summary>
	public FogOfWarItem FogOfWarItem { get { return GetComponent<FogOfWarItem>(); } }
	/// <summary>
	/// The holder offers no next target of its own.
	/// </summary>
	public BattleItem NextTarget() { return null; }
	public void Die() { Deaths++; }
}

public class RulesBattleTests
{
	readonly RulesPage main = RulesPage.Game();

	public RulesBattleTests()
	{
		// HealthBar prefab with its countdown label and progress container set through
		// RulesPage.Set.
		var bar = RulesPage.Add<HealthBar>("HealthBar");
		RulesPage.Set(bar, "countdownLabel", RulesPage.Add<TextMesh>("countdown", bar));
		RulesPage.Set(bar, "progressCountainer", RulesPage.Add<TextMesh>("progress", bar).transform);
		Host.RegisterPrefab("HealthBar", bar.gameObject);
	}

	/// <summary>A battle item of the fraction (owned by the user of the same number) at (x, 0, 0): power 10 every 5 s, range 50.</summary>
	static BattleItem Item(long id, float x, long fraction, float health = 100, BattleItem.ItemType type = BattleItem.ItemType.Unit)
	{
		// Owner and fraction share one number. The holder carries the fog item and serves the item
		// as both container and battle object.
		var holder = RulesPage.Add<RulesHolder>("item" + id);
		holder.User = holder.Fraction = fraction;
		holder.transform.position = new Vector3(x, 0, 0);
		holder.gameObject.AddComponent<FogOfWarItem>();
		var item = holder.gameObject.AddComponent<BattleItem>();
		item.Type = type;
		item.myTurret = holder.transform;
		item.dieExplosionP = new GameObject("explosion").transform;
		// myTurret and dieExplosionP are set before SetData, which receives the holder twice.
		item.SetData(JSON.Parse(RulesPage.J("{'id':" + id + ",'health':" + health + ",'maxhealth':100,'attackPower':10,'hitFrequency':5000,'attackRange':50,'viewRange':50}")), holder, holder);
		return item;
	}

	[Fact]
	public void TargetIsTheWeakestLivingEnemyInRangeNotCoveredYet()
	{
		BattleManager battle = Root.I.Game.BattleManager;
		// Own item 1 is at 0. The enemies are strong (at 10, health 100), weak (at 20, health 50),
		// item 5 (weaker but at 200, beyond range 50) and item 6 (health 0). Item 4 at 5 is own.
		// So the weakest living enemy in range is weak, and with weak excluded it is strong.
		Item(1, 0, 1);
		BattleItem strong = Item(2, 10, 2), weak = Item(3, 20, 2, 50);
		Item(4, 5, 1, 10);
		Item(5, 200, 2, 5);
		Item(6, 15, 2, 0);
		Assert.Same(weak, battle.FindTarget(Vector3.zero, 50, 1, null));
		Assert.Same(strong, battle.FindTarget(Vector3.zero, 50, 1, weak));
		// Two own items already fire 4 per second at weak, more than its own 2.
		Item(7, 0, 1).CurrentTarget = weak;
		Item(8, 0, 1).CurrentTarget = weak;
		Assert.Same(strong, battle.FindTarget(Vector3.zero, 50, 1, null));
	}

	[Fact]
	public void AttackRequestsLeaveTogetherOncePerInterval()
	{
		BattleManager battle = Root.I.Game.BattleManager;
		BattleItem unit = Item(1, 0, 1), tower = Item(9, 0, 1, type: BattleItem.ItemType.Building);
		BattleItem enemy = Item(2, 10, 2), enemyTower = Item(3, 10, 2, type: BattleItem.ItemType.Building);
		// Unit 1 asks for enemy, then enemyTower, then own item 4. Tower 9 asks for enemy, then
		// dead item 5. The result is ub 1,3 and bu 9,2 with no uu: unit 1's later valid request
		// replaced its first, and the requests at an own item and a dead one were dropped.
		battle.RequestAttack(unit, enemy);
		battle.RequestAttack(unit, enemyTower);
		battle.RequestAttack(tower, enemy);
		battle.RequestAttack(unit, Item(4, 5, 1));
		battle.RequestAttack(tower, Item(5, 10, 2, 0));
		battle.Update();
		string sent = Assert.Single(RulesPage.Sent("Attack"));
		Assert.Contains("\"ub\":\"1,3\"", sent);
		Assert.Contains("\"bu\":\"9,2\"", sent);
		Assert.DoesNotContain("\"uu\"", sent);
		// A new request right after the send waits for the next interval, so there is still only
		// one Attack.
		battle.RequestAttack(unit, enemy);
		battle.Update();
		Assert.Single(RulesPage.Sent("Attack"));
	}

	[Fact]
	public void HealthCountsHitsInFlightUntilTheyLand()
	{
		BattleItem shooter = Item(1, 0, 1), target = Item(2, 10, 2);
		// A slow bullet keeps the first shot in the air across frames.
		var bullet = RulesPage.Add<Bullet>("bullet");
		bullet.linearspeed = 0.1f;
		RulesPage.Set(shooter, "bullet", new[] { bullet });
		Root.I.Game.FogOfWarManager.Reveal(shooter.Container.FogOfWarItem);
		// Server health 80 is 20 below 100, which is two hits of power 10. Health stays at 100
		// until hits land, while ServerHealth already shows 80.
		main.Push("[{'action':'Battle','damages':[{'i':2,'t':'u','h':80,'au':[1,2]}]}]");
		Assert.Equal(80, target.ServerHealth);
		Assert.Equal(100, target.Health);
		Assert.True(target.Defending);
		Host.Frame();
		Assert.Equal(100, target.Health);
		// The shooter dies with its second shot still queued: only the bullet under way is left to land.
		main.Push("[{'action':'KillUnits','ids':[1]}]");
		Host.Frame();
		Assert.Equal(1, ((RulesHolder)shooter.Container).Deaths);
		// After the kill one hit is already counted, giving 90. The bullet still in flight then
		// brings health to 80.
		Assert.Equal(90, target.Health);
		Assert.True(Host.RunUntil(() => target.Health == 80, 5));
		// A further frame must not call Die again, so there is still one death.
		Host.Frame();
		Assert.Equal(1, ((RulesHolder)shooter.Container).Deaths);
	}
}

public class RulesFogTests
{
	readonly RulesPage main = RulesPage.Game();

	/// <summary>
	/// A fog item at (x, 0, 0) with the given fraction, range and radius.
	/// </summary>
	static FogOfWarItem Fog(float x, long fraction, float range, float radius)
	{
		var fog = RulesPage.Add<FogOfWarItem>("fog");
		fog.transform.position = new Vector3(x, 0, 0);
		fog.Receive(fraction, range, radius);
		return fog;
	}

	[Fact]
	public void OnlyItemsWithinAnOwnItemsRangeAreVisible()
	{
		FogOfWarManager fog = Root.I.Game.FogOfWarManager;
		// own is at 0 with range 10. touching at 12 has radius 2 and just reaches 10 + 2 = 12, so
		// it is visible. beyond, at 12.5, is past that.
		FogOfWarItem own = Fog(0, 1, 10, 1), touching = Fog(12, 2, 5, 2), beyond = Fog(12.5f, 2, 5, 2);
		Assert.True(fog.Check(own));
		Assert.True(fog.Check(touching));
		Assert.False(fog.Check(beyond));
		// A null item is never visible.
		Assert.False(fog.Check(null));
		// Moving own to fraction 2 leaves fraction 1 without items. Then neither touching nor own
		// itself is visible, so visibility follows fraction 1's items.
		own.Receive(2, 10, 1);
		Assert.False(fog.Check(touching));
		Assert.False(fog.Check(own));
	}
}

/// <summary>A quest behaviour (named after its class) that logs what the quest does with it.</summary>
class RulesQuest : QuestBehavior
{
	public readonly List<string> Log = new List<string>();

	/// <summary>
	/// Records each message's v field, in arrival order.
	/// </summary>
	public override void Receive(JSONNode data) { Log.Add("receive " + data["v"].Value); }
}

public class RulesQuestTests
{
	readonly RulesPage main = RulesPage.Game();
	readonly RulesQuest behavior = RulesPage.Add<RulesQuest>("quest");

	public RulesQuestTests()
	{
		// Each lifecycle event appends its name, so the tests can read the order from Log.
		behavior.OnConnect.AddListener(() => behavior.Log.Add("connect"));
		behavior.OnStart.AddListener(() => behavior.Log.Add("start"));
		behavior.OnEnd.AddListener(() => behavior.Log.Add("end"));
		behavior.OnDisconnect.AddListener(() => behavior.Log.Add("disconnect"));
	}

	[Fact]
	public void AQuestDrivesTheBehaviourOfItsModulesName()
	{
		// The module list names RulesQuest (the behaviour's class name) and Missing, which no
		// behaviour has.
		main.Push("[{'action':'quest','id':5,'name':'q','startup':true,'modules':[{'name':'RulesQuest','key':'k'},{'name':'Missing'}]}]");
		Assert.Equal(5, behavior.Quest.Id);
		// Only the message for quest 5 and module RulesQuest reaches the behaviour; quest 6's
		// message and Missing's are dropped. Completion then ends and disconnects it.
		main.Push("[{'action':'QuestMessage','id':6,'module':'RulesQuest','data':{'v':'other'}},{'action':'QuestMessage','id':5,'module':'Missing','data':{'v':'lost'}}," +
			"{'action':'QuestMessage','id':5,'module':'RulesQuest','data':{'v':'mine'}},{'action':'CompleteQuest','id':5}]");
		// Take(5) checks only the first five entries.
		Assert.Equal(new[] { "connect", "start", "receive mine", "end", "disconnect" }, behavior.Log.Take(5));
		Assert.False(behavior.Connected);
		// The completed quest deactivates the behaviour's object and is removed from the manager.
		Assert.False(behavior.gameObject.activeSelf);
		Assert.False(Root.I.Game.QuestManager.QuestExists(5));
	}

	[Fact]
	public void TheQuestListFetchesUnknownQuestsAndDropsVanishedOnes()
	{
		// Without startup, the behaviour connects but does not start.
		main.Push("[{'action':'quest','id':5,'modules':[{'name':'RulesQuest'}]}]");
		Assert.True(behavior.Connected);
		Assert.DoesNotContain("start", behavior.Log);
		// The id list names only 7. The unknown quest 7 is requested with PushQuest, and quest 5,
		// missing from the list, is dropped, which disconnects its behaviour.
		main.Push("[{'action':'UserQuestsIds','0':7}]");
		Assert.Contains(RulesPage.Sent("PushQuest"), s => s.Contains("\"id\":\"7\""));
		Assert.False(Root.I.Game.QuestManager.QuestExists(5));
		Assert.False(behavior.Connected);
		Assert.Equal("disconnect", behavior.Log.Last());
	}
}

public class RulesJumpTests
{
	readonly RulesPage main = RulesPage.Game();

	[Fact]
	public void JumpsCycleOwnBasesStartingAwayFromTheCamera()
	{
		// In these tuples the middle number is the base's x, as the jumps show. Base 14, the only
		// one of fraction 2, is never jumped to.
		main.Bases((11, 100, 1), (12, 200, 1), (13, 300, 1), (14, 150, 2));
		var cam = RulesPage.Add<Camera>("camera");
		// The camera starts at base 11's x of 100, so the first jump goes to the next base, at
		// 200.
		cam.transform.position = new Vector3(100, 50, -25);
		var jump = RulesPage.Add<JumpToBase>("jump");
		RulesPage.Set(jump, "camera", cam);
		var seen = new List<float>();
		jump.OnJump.AddListener(target => seen.Add(target.transform.position.x));
		void Press()
		{
			Host.PressButton("JumpToBase");
			Host.Frame();
		}
		Press();
		Press();
		Press();
		// Base 15 at 400, added after three jumps, joins the cycle: after 100 comes 400, then back
		// to 200.
		main.Bases((15, 400, 1));
		Press();
		Press();
		Assert.Equal(new float[] { 200, 300, 100, 400, 200 }, seen);
		// The camera takes the base's x; here y 50 and z -25 stay as they were.
		Assert.Equal(new Vector3(200, 50, -25), cam.transform.position);
		// A base lost in one jump and one gained before the next: the new one still comes in the cycle.
		main.Bases((13, 300, 2));
		Press();
		main.Bases((16, 500, 1));
		Press();
		Press();
		Assert.Equal(new float[] { 100, 400, 500 }, seen.Skip(5));
	}
}
