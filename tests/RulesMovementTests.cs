// Rules of movement: waypoint timing, the path follower's queue, the movement controller's segments and smoothing, grid ways.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RulesPathTests
{
	public RulesPathTests() { RulesPage.Fresh(); }

	/// <summary>
	/// Arrival is in server time, this many seconds from now.
	/// </summary>
	static Waypoint At(float x, double inSeconds) => new Waypoint { Target = new Vector3(x, 0, 0), ArrivalTime = Root.I.Backend.ServerTime + inSeconds };

	static PathFollower Follower() => RulesPage.Add<PathFollower>("follower");

	[Fact]
	public void AWaypointMovesInAStraightLineAndArrivesOnTime()
	{
		float made = Time.realtimeSinceStartup;
		Waypoint waypoint = At(10, 0.5);
		float begin = Time.realtimeSinceStartup;
		waypoint.Start(new Vector3(0, 0, 99), Vector3.zero, new Vector3(99, 0, 0));
		float started = Time.realtimeSinceStartup;
		Host.Run(0.2f);
		float before = Time.realtimeSinceStartup;
		Vector3 p = waypoint.InterpolatePosition();
		float after = Time.realtimeSinceStartup;
		// 10 units in the 0.5 s left until arrival (less the time spent before the start).
		Assert.InRange(p.x, Math.Min(10, 20 * (before - started)) - 0.01f, 10 * (after - begin) / (0.5f - (started - made)) + 0.01f);
		// The way stays on the x axis although the first argument lies off it.
		Assert.Equal(0, p.z);
		Host.Run(0.4f);
		// Past the arrival time the position is exactly the target.
		Assert.Equal(waypoint.Target, waypoint.InterpolatePosition());
	}

	[Fact]
	public void WaypointsPlayInArrivalOrderSkipPastOnesAndCompleteOnce()
	{
		PathFollower follower = Follower();
		int reached = 0, completed = 0;
		float lowest = 0;
		follower.OnWaypointComplete.AddListener(() => reached++);
		follower.OnComplete.AddListener(() => completed++);
		follower.AddWaypoits(new[] { At(20, 1), At(10, 0.5), At(-5, -1) });
		Assert.True(follower.IsPlaying);
		// LastTarget is the latest arrival, not the last element of the array.
		Assert.Equal(new Vector3(20, 0, 0), follower.LastTarget);
		Assert.True(Host.RunUntil(() => { lowest = Math.Min(lowest, follower.transform.position.x); return completed > 0; }, 5));
		Assert.Equal(new Vector3(20, 0, 0), follower.transform.position);
		// The past waypoint at −5 is skipped, so the object never goes below 0.
		Assert.Equal(0, lowest);
		// Only the two future waypoints count as reached.
		Assert.Equal(2, reached);
		Host.Run(0.1f);
		// Completion fires once, even with more time run.
		Assert.Equal(1, completed);
	}

	[Fact]
	public void AWaypointUnderOneUnitFromTheFinishedOneStillPlays()
	{
		PathFollower follower = Follower();
		int reached = 0;
		follower.OnWaypointComplete.AddListener(() => reached++);
		follower.AddWaypoits(new[] { At(10, 0.3), At(10.5f, 0.6) });
		Assert.True(Host.RunUntil(() => !follower.IsPlaying, 5));
		// 10.5 is under one unit from 10 and is still played.
		Assert.Equal(new Vector3(10.5f, 0, 0), follower.transform.position);
		Assert.Equal(2, reached);
	}

	[Fact]
	public void AnAllPastBatchPlacesTheObjectAtItsLastWaypointUnlessItIsOlder()
	{
		PathFollower follower = Follower();
		follower.AddWaypoits(new[] { At(10, -2), At(30, -1) });
		Assert.False(follower.IsPlaying);
		// All waypoints are past, so the object is placed at the last one, 30.
		Assert.Equal(new Vector3(30, 0, 0), follower.transform.position);
		follower.transform.position = Vector3.zero;
		follower.AddWaypoits(new[] { At(50, -3) });
		// A batch older than the one already placed leaves the position alone.
		Assert.Equal(Vector3.zero, follower.transform.position);
	}

	[Fact]
	public void SetPositionResumesBetweenThePassedAndTheNextWaypointByServerTime()
	{
		PathFollower follower = Follower();
		float begin = Time.realtimeSinceStartup;
		Waypoint[] waypoints = { At(10, -1), At(20, 1) };
		float made = Time.realtimeSinceStartup;
		follower.AddWaypoits(waypoints);
		follower.SetPosition();
		float before = Time.realtimeSinceStartup;
		Host.Frame();
		float after = Time.realtimeSinceStartup;
		// From 10 one second before the waypoints were made to 20 one second after.
		Assert.InRange(follower.transform.position.x, 10 + 10 * (before - made + 1) / (made - begin + 2) - 0.01f, 10 + 5 * (after - begin + 1) + 0.01f);
	}

	[Fact]
	public void TheInterpolatedPathSamplesEachLegOncePerUnit()
	{
		PathFollower follower = Follower();
		follower.AddWaypoits(new[] { At(2.5f, 5), At(4.5f, 10) });
		float[] xs = follower.BuildInterpolaredPath().Select(p => p.x).ToArray();
		// The first leg, 0 to 2.5, is sampled in 3 steps of 2.5/3, and the second leg of 2 units
		// in 2 steps. The last waypoint itself is not in the list.
		Assert.Equal(new[] { 0, 2.5f / 3, 5f / 3, 2.5f, 3.5f }, xs, (a, b) => Math.Abs(a - b) < 1e-4);
	}
}

/// <summary>A mover that takes each path handed to it and stands at its end.</summary>
class RulesMover : MonoBehaviour, IMovementReceiver
{
	public List<Vector3[]> Paths = new List<Vector3[]>();
	public PathFollower PathFollower { get { return null; } }
	public Vector3 TargetPosition { get { return Paths.Count > 0 ? Paths.Last().Last() : transform.position; } }
	public int Radius { get { return 1; } }
	public long UserId { get { return 1; } }
	public void ReceivePath(Vector3[] points) { Paths.Add(points); }
}

public class RulesMovementTests
{
	readonly RulesPage main = RulesPage.Game();
	readonly RulesMover mover = RulesPage.Add<RulesMover>("mover");
	readonly MovementController controller;

	public RulesMovementTests()
	{
		controller = mover.gameObject.AddComponent<MovementController>();
		controller.PathTileRadius = 1;
	}

	[Fact]
	public void LongMovesGoInSegmentsOfTheConfiguredSize()
	{
		controller.MoveTo(new Vector3(250, 0, 0));
		controller.PushNode();
		controller.PushNode();
		controller.PushNode();
		// The three paths end at 100, 200 and 250. With no obstacle, each has only its two ends.
		Assert.Equal(new[] { 100f, 200f, 250f }, mover.Paths.Select(p => p.Last().x));
		Assert.All(mover.Paths, p => Assert.Equal(2, p.Length));
	}

	[Fact]
	public void AWayAroundASolidObjectKeepsOnlyItsCornersAndStaysClear()
	{
		main.Push("[{'action':'MapObjects','objects':[{'id':1,'x':50,'y':0,'mapobjectdataid':1,'mapobjectdata':{'name':'rock','radius':10,'solid':true}}]}]");
		controller.MoveTo(new Vector3(100, 0, 0));
		Vector3[] path = Assert.Single(mover.Paths);
		Assert.Equal(Vector3.zero, path[0]);
		Assert.Equal(new Vector3(100, 0, 0), path.Last());
		// The tile way has over 50 tiles; straight runs keep only their ends.
		Assert.InRange(path.Length, 3, 30);
		for (int i = 1; i < path.Length; i++)
			for (float t = 0; t <= 1; t += 0.05f)
				Assert.True(Vector3.Distance(Vector3.Lerp(path[i - 1], path[i], t), new Vector3(50, 0, 0)) >= 10);
	}
}

public class RulesGridTests
{
	readonly RulesPage main = RulesPage.Game();
	static readonly Point from = new Point(0, 0);

	static Vector3[] Way(Point from, Point to, bool changeTarget = false, bool force = false, params object[] exclude)
	{
		var grid = new Grid(from, to, new Grid.GridOptions { TileRadius = 1, ChangeTarget = changeTarget, exclude = exclude });
		Point[] tiles = grid.Path(from, to, 1);
		// A null tile path means there is no way.
		return tiles == null ? null : grid.Translate(tiles, from, to, force);
	}

	[Fact]
	public void TheWayGoesAroundABaseClearOfItsRadius()
	{
		main.Bases((11, 50, 2));
		Vector3[] way = Way(from, new Point(100, 0));
		Assert.Equal(Vector3.zero, way[0]);
		Assert.Equal(new Vector3(100, 0, 0), way.Last());
		// The base at 50 keeps every point at least 11 away, and the way bends off the axis by
		// more than 10.
		Assert.All(way, p => Assert.True(Vector3.Distance(p, new Vector3(50, 0, 0)) >= 11));
		Assert.Contains(way, p => Math.Abs(p.z) > 10);
	}

	[Fact]
	public void NonSolidAndExcludedObjectsAreNoObstacle()
	{
		main.Push("[{'action':'MapObjects','objects':[{'id':1,'x':50,'y':0,'mapobjectdataid':1,'mapobjectdata':{'name':'rock','radius':10,'solid':true}}," +
			"{'id':2,'x':25,'y':0,'mapobjectdataid':2,'mapobjectdata':{'name':'bush','radius':10,'solid':false}}]}]");
		MapObject rock = Root.I.Game.MapObjectManager.MapObejcts.Single(m => m.Solid);
		// With the rock excluded and the bush not solid, the way stays within one unit of the
		// axis.
		Assert.All(Way(from, new Point(100, 0), exclude: rock), p => Assert.True(Math.Abs(p.z) <= 1));
	}

	[Fact]
	public void ABlockedTargetHasNoWayUnlessItMayMoveToTheNearestFreeTile()
	{
		main.Bases((11, 50, 2));
		var target = new Point(52, 0);
		// 52 lies inside the base's clearance, so there is no way without ChangeTarget.
		Assert.Null(Way(from, target));
		Vector3 end = Way(from, target, true).Last();
		// The end moves to the nearest free tile, 11 to 12 from the base's center.
		Assert.InRange(Vector3.Distance(end, new Vector3(50, 0, 0)), 11, 12);
		// With force the translated way ends at the target itself.
		Assert.Equal(new Vector3(52, 0, 0), Way(from, target, true, true).Last());
	}

	[Fact]
	public void AWayMayStartInsideAClearanceToLeaveIt()
	{
		main.Bases((11, 50, 2));
		// 42 is 8 from the base at 50, inside its clearance, yet a way out is found.
		Vector3[] way = Way(new Point(42, 0), from);
		Assert.NotNull(way);
		Assert.Equal(Vector3.zero, way.Last());
	}
}
