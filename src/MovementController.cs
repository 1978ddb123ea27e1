/*
 * Turns move orders into paths for the receiver on this object. MoveTo splits the trip into queued
 * points at most pathSegmentSize apart. PushNode takes the next point, and pushPath plans a grid
 * path to it, simplifies it and hands it to the receiver. A point with no path becomes
 * currentTarget and is retried every few seconds. Each new path schedules the next PushNode
 * shortly before the last arrival.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Assets.lib.ConcurrentQueue;
using UnityEngine;
using UnityEngine.Events;

public class MovementController : MonoBehaviour {
	
	#region Fields
	
	/// <summary>
	/// These defaults hold until ServerConfig is ready, when the callback in Awake replaces them
	/// with server values.
	/// </summary>
	private int pathSegmentSize = 100;
	private int currentTargetUpdateInterval = 6;

	public bool EnableChangeTarget = true;

	public int PathTileRadius = 4;
	public bool UserPreload = true;
	public bool ForcePath;

	private IMovementReceiver receiver;
	private ConcurrentQueue<Point> targets = new ConcurrentQueue<Point>();
	private List<WaypointInfo> targetWaypoints = new List<WaypointInfo> (); 
	private Point currentTarget;
	private float currentTargetUpdate;
	/// <summary>
	/// Both lists feed the grid options of every planned path and are locked wherever they are read
	/// or written.
	/// </summary>
	private List<object> exclude = new List<object>();
	private List<Fleet> includeFleetUnit = new List<Fleet>();
	
	#endregion
	
	#region Unity Callbacks
	
	private void Awake() {
		ServerConfig.OnReady (delegate {
			// The callback may run after this component is destroyed, so it checks itself first.
			if (this != null) {
				pathSegmentSize = ServerConfig.PATH_SEGMENT_SIZE;
				currentTargetUpdateInterval = ServerConfig.PATH_CURRENT_TARGET_UPDATE_INTERVAL;
			}
		});

		receiver = GetComponent<IMovementReceiver>();
		if (receiver != null && receiver.PathFollower != null){
			receiver.PathFollower.OnWaypointComplete.AddListener(waypointComplete);
			receiver.PathFollower.OnAddPath.AddListener(onAddPath);
		}
	}
	
	#endregion
	
	#region Methods

	public void IncludeFleetUnit(Fleet fleet) {
		lock (includeFleetUnit) {
			if (!includeFleetUnit.Contains(fleet)) {
				includeFleetUnit.Add (fleet);		
			}
		}
	}

	public void RemoveIncludeFleetUnit(Fleet fleet) {
		lock (includeFleetUnit) {
			if (includeFleetUnit.Contains(fleet)) {
				includeFleetUnit.Remove (fleet);		
			}	
		}
	}

	public void Exclude(object obj) {
		lock (exclude) {
			if(!exclude.Contains(obj)){
				exclude.Add(obj);
			}
		}
	}
	
	public void RemoveExclude(object obj) {
		lock (exclude) {
			if(exclude.Contains(obj)){
				exclude.Remove(obj);
			}
		}
	}
	
	public void MoveTo(Vector3 position){
		currentTarget = null;
		Point target = new Point(position);

		Point lastTarget = null;

		// A new order chains from the last queued point, or from the receiver's target position
		// when the queue is empty.
		if (targets.Count > 0) {
			lastTarget = targets.Last ();			
		} else {
			lastTarget = new Point(receiver.TargetPosition);
		}

		while(true){
			float dist = Point.Distance(lastTarget, target);
			if (dist <= pathSegmentSize) {
				targets.Enqueue(target);
				break;
			}
				
			// Long trips are cut into steps. From 250 units away with a segment size of 100, if
			// Lerp moves that fraction of the way, points at 100 and 200 are queued, then the
			// target itself once 50 remain.
			Point newPoint = Point.Lerp(lastTarget, target, pathSegmentSize / dist);
			targets.Enqueue(newPoint);
			lastTarget = newPoint;
		}
		
		// Only an idle follower is started here; a playing one fetches the next point through
		// onAddPath.
		if (receiver.PathFollower == null || !receiver.PathFollower.IsPlaying) {
			PushNode();
		}
	}
	
	public void MoveTo(WaypointInfo info){
		currentTarget = null;
		
		MoveTo(info.transform.position);

		lock(targetWaypoints){
			targetWaypoints.Add(info);	
		}
	}
	
	public void PushNode(){
		if (currentTarget != null) {
			// Moving the retry time into the past makes UpdateCurrentTarget try the stuck target
			// now.
			currentTargetUpdate = Time.realtimeSinceStartup - 10;
			UpdateCurrentTarget();
			return;
		}
	
		Point nextTarget = null;

		lock (targets) {
			if (targets.Count > 0) {
				nextTarget = targets.Dequeue();
			}
		}
		
		if (nextTarget == null) {
			return;
		}
			
		lock (exclude) {
			lock (includeFleetUnit) {
				if (pushPath (nextTarget)) {
					currentTarget = null;
				}	
			}
		}
	}
	
	private void waypointComplete(){
		if (receiver.PathFollower == null) {
			return;
		}

		lock (targetWaypoints) {
			foreach(WaypointInfo info in targetWaypoints){
				info.Check(receiver.PathFollower);
			}
		}
	}
	
	public void UpdateCurrentTarget(){
		// Retries at most once per currentTargetUpdateInterval seconds, which is 6 by default.
		if (currentTarget == null || currentTargetUpdate > Time.realtimeSinceStartup) {
			return;
		}
		currentTargetUpdate = Time.realtimeSinceStartup + currentTargetUpdateInterval;

		if (pushPath (currentTarget)) {
			currentTarget = null;
		}
	}
	
	private bool pushPath(Point target){
		Point currentpos = new Point (receiver.TargetPosition);
		
		Grid grid = null;
		lock (exclude) {
			lock (includeFleetUnit) {
				grid = new Grid (currentpos, target, new Grid.GridOptions () {
					includeUnits = includeFleetUnit.ToArray (),
					exclude = exclude.ToArray (),
					ChangeTarget = EnableChangeTarget,
					TileRadius = PathTileRadius
				});
			}
		}
		
		if (grid == null) {
			return false;		
		}
		
		Point[] path = grid.Path (currentpos, target, receiver.Radius);
		
		if (path == null) {
			// With ForcePath set, a failed search clears the grid and tries once more.
			if (ForcePath) {
				grid.Clear();
				path = grid.Path (currentpos, target, receiver.Radius);
			}
			
			if (path == null) {
				// With no path, the target is kept and retried after the interval.
				currentTarget = target;
				currentTargetUpdate = Time.realtimeSinceStartup + currentTargetUpdateInterval;
				return false;
			}
		}
		
		path = optimizePath (path);
		
		receiver.ReceivePath (grid.Translate (path, currentpos, target, ForcePath));
		return true;
	}
	
	private void onAddPath(){
		// With UserPreload set, only paths of this player's own units trigger preloading.
		if(!UserPreload || receiver.UserId == Root.I.UserId){
			StartCoroutine(preload());
		}
	}
	
	private IEnumerator preload(){
		// Waits until 3 seconds before the last arrival, but at least 1 second. An arrival at
		// server time 110 with now at 100 waits 7 seconds.
		float timeout = Mathf.Max((float)(receiver.PathFollower.LastTargetArrivalTime - 3 - Root.I.Backend.ServerTime), 1f);
		yield return new WaitForSeconds(timeout);
		PushNode();
	}
	
	/// <summary>
	/// Keeps the first and last points and the points around each change of step direction, so
	/// (0,0),(1,0),(2,0),(2,1),(2,2) becomes (0,0),(2,0),(2,1),(2,2). Paths of two points or fewer
	/// come back unchanged.
	/// </summary>
	private Point[] optimizePath(Point[] path){
		List<Point> newpath = new List<Point> ();		
		int size = path.Length;
		
		if (size <= 2) {
			return path;
		}

		Point lastPoint = path[0];
		Point dir = (path[1] - path [0]);

		for(int i=0; i<size; i++){
			if(i > 0 && i < size - 1) {
				Point ndir = path[i] - path[i-1];
				if (ndir != dir) {
					if (!newpath.Contains(path[i-1])) {
						newpath.Add(path[i-1]);
					}
					
					if (!newpath.Contains(path[i])) {
						newpath.Add(path[i]);
					}
					
					if (!newpath.Contains(path[i+1])) {
						newpath.Add(path[i+1]);
					}
					
					dir = ndir;
				}
			} else if (i > 0) {
				Point ndir = path[i] - path[i-1];
				if (ndir != dir && !newpath.Contains(path[i-1])) {
					newpath.Add(path[i-1]);
				}

				if (!newpath.Contains(path[i])) {
					newpath.Add(path[i]);
				}
			} else {
				newpath.Add(path[i]);
			}
		}
		
		return newpath.ToArray();
	}

	/// <summary>
	/// Drops the queued points and any stuck target; a path already handed to the receiver is not
	/// touched here.
	/// </summary>
	public void Stop(){
		lock (targets) {
			targets.Clear ();		
		}
		
		currentTarget = null;
	}
	
	/// <summary>
	/// Writes the rounded x and z of each point as a nested array, such as [[1,2],[3,4]].
	/// </summary>
	public string PathToString(Vector3[] points){
		StringBuilder sb = new StringBuilder ();
		sb.Append ("[");
		int l = points.Length;
		for (int i=0; i<l; i++) {
			if (i != 0) {
				sb.Append(",");
			}
			sb.Append("[" + Mathf.Round(points[i].x) + "," + Mathf.Round(points[i].z) + "]");
		}
		sb.Append("]");
		return sb.ToString ();
	}
	
	#endregion
}
