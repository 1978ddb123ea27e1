/*
 * Keeps one fleet on the map in sync with the server. Receive loads its state from JSON, builds
 * its units and subscribes per-id backend events. A move runs as a chain: MoveTo stores the target
 * and sends SetMoveTarget, then asks movementController for a path. ReceivePath posts that path,
 * runs the pending callback and may request StartMove. The pushed PrepareMove and StartMove events
 * then load the timed waypoints into PathFollower. Update turns PathFollower state changes into
 * move start and end events, and every 10 to 90 seconds retries a move toward the stored target.
 * Units is shared and most writers lock it.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using SimpleJSON;
using System;
using System.Linq;

public class Fleet : MonoBehaviour, IBattleItemContainer, IMovementReceiver {

	private long id;
	private long homebaseid;
	private long userid;
	private long fractionid;
	private float targetX;
	private float targetY;
	private float radius;
	/// <summary>
	/// Passed with movecosts to ResourceManager.Check; replaced by the ServerConfig value once that
	/// is ready.
	/// </summary>
	private float moveCostsCheckFactor = 15f;
	/// <summary>
	/// Seconds that RequestMove ignores repeat calls.
	/// </summary>
	private float moveRequestTimeout = 6f;
	/// <summary>
	/// Realtime after which Update may retry a move toward the stored target.
	/// </summary>
	private float moveResumeCheck;
	private float viewRange;
	private SpriteRenderer minimapIcon;
	/// <summary>
	/// Waypoints from PrepareMove, held until StartMove supplies the start date; cleared on stop.
	/// </summary>
	private Waypoint[] preparedPath;
	private JSONNode movecosts;
	/// <summary>
	/// PathFollower playing state from the previous frame, used to detect start and end edges.
	/// </summary>
	private bool lastMove = false;
	private string username;
	/// <summary>
	/// Realtime until which RequestMove is blocked; reset to 0 when a prepared move starts.
	/// </summary>
	private float moveActionBlock = 0;
	/// <summary>
	/// Time MoveTo was called; ReceivePath only runs moveActionCallback within 30 seconds of it.
	/// </summary>
	private float moveActionStarted;
	private Action moveActionCallback;

	[Serializable]
	public class MoveEvent : UnityEvent<Vector3> {}

	[SerializeField]
	private UnityEvent onMoveStart;
	public UnityEvent OnMoveStart { get { return onMoveStart; } }

	[SerializeField]
	private UnityEvent onMoveEnd;
	public UnityEvent OnMoveEnd { get { return onMoveEnd; } }

	[SerializeField]
	private UnityEvent onAttackBaseAction;
	public UnityEvent OnAttackBaseAction { get { return onAttackBaseAction; } }

	[SerializeField]
	private UnityEvent onAttackFleetAction;
	public UnityEvent OnAttackFleetAction { get { return onAttackFleetAction; } }

	[SerializeField]
	private MoveEvent onMoveAction;
	public MoveEvent OnMoveAction { get { return onMoveAction; } }

	[SerializeField]
	private UnityEvent onSelect;
	public UnityEvent OnSelect { get { return onSelect; } }

	[SerializeField]
	private UnityEvent onDeselect;
	public UnityEvent OnDeselect { get { return onDeselect; } }

	[SerializeField]
	private UnityEvent onInit;
	public UnityEvent OnInit { get { return onInit; } }

	public List<Unit> Units = new List<Unit> ();

	[SerializeField]
	private Transform unitContainer;

	[SerializeField]
	private UserLabel userLabel;

	[SerializeField]
	private PathFollower pathFollower;

	[SerializeField]
	private MovementController movementController;

	[SerializeField]
	private SphereCollider clickCollider;

	[SerializeField]
	private FogOfWarItem fogOfWarItem;

	[SerializeField]
	private Transform MinimapContainer;

	public long UserId { get { return userid; } }
	public string Username { get { return username; } }
	public long Id { get { return id; } }
	public long FractionId { get { return fractionid; } }
	public FogOfWarItem FogOfWarItem { get { return fogOfWarItem; } }

	/// <summary>
	/// The setter also resizes the click collider. The getter rounds the stored radius up, though
	/// Receive and unitSpawn only set it through this int setter.
	/// </summary>
	public int Radius {
		get { return Mathf.CeilToInt (radius); }
		private set { 
			radius = value; 
			if (clickCollider != null) {
				clickCollider.radius = radius;
			}
		}
	}
	public bool UnitInMove {
		get {
			lock (Units) {
				foreach (Unit unit in Units) {
					if (unit.IsMoving)
						return true;
				}
			}
			return false;
		}
	}

	public bool InBattle {
		get {
			return Units.Any (a => a.InBattle);
		}
	}

	public bool Defending {
		get {
			return Units.Any (a => a.Defending);
		}
	}

	public BattleItem.ItemType ContainsType { get { return BattleItem.ItemType.Unit; } }

	public PathFollower PathFollower {
		get { return pathFollower; }
	}

	/// <summary>
	/// A zero LastTarget means there is no target, so the current position is returned.
	/// </summary>
	public Vector3 TargetPosition {
		get {
			Vector3 tpos = PathFollower.LastTarget;
			if (PathFollower.LastTarget == Vector3.zero) {
				return transform.position;
			}
			return tpos;
		}
	}

	/// <summary>
	/// The stored x/y target mapped onto the XZ plane; zero means no target, as set by Stop.
	/// </summary>
	public Vector3 UserTarget {
		get{ return new Vector3 (targetX, 0, targetY); }
	}

	void Awake () {
		// The defaults of 15 and 6 apply until the server config is ready.
		ServerConfig.OnReady (delegate {
			moveCostsCheckFactor = ServerConfig.MOVE_COSTS_CHECK_FACTOR;
			moveRequestTimeout = ServerConfig.MOVE_REQUEST_TIMEOUT;
		});
		if (movementController != null) {
			movementController.Exclude (this);
		}
	}

	void Start () {
		// Fires OnMoveEnd once at startup, so listeners begin in the stopped state before the
		// first movement edge.
		if (OnMoveEnd != null) {
			OnMoveEnd.Invoke ();
		}
		if (OnInit != null) {
			OnInit.Invoke ();
		}
	}

	void Update () {
		bool move = PathFollower.IsPlaying;
		// OnMoveStart and OnMoveEnd fire only on the frame when PathFollower's playing state
		// flips.
		if (move && !lastMove && OnMoveStart != null) {
			OnMoveStart.Invoke ();
		}
		if (!move && lastMove && OnMoveEnd != null) {
			OnMoveEnd.Invoke ();
		}
		lastMove = move;

		// Retries only while idle and once the timer has passed; the timer is rescheduled 10 to 90
		// seconds ahead whether or not a move is issued.
		if (!move && moveResumeCheck < Time.realtimeSinceStartup) {
			Vector3 target = new Vector3 (targetX, 0, targetY);
			// The int casts treat targets within one unit of the origin as none: targetX 0.5 and
			// targetY 0.7 are skipped.
			if (target != Vector3.zero && ((int)targetX != 0 || (int)targetY != 0)) {
				// Only the local user's own fleet retries, only when it is more than 3 units from
				// the target and the move costs pass the check.
				if (UserId == Root.I.UserId && Vector3.Distance (target, transform.position) > 3f && Root.I.Game.ResourceManager.Check (movecosts, moveCostsCheckFactor) && movementController != null) {
					movementController.MoveTo (target);
				}
			}
			moveResumeCheck = Time.realtimeSinceStartup + UnityEngine.Random.Range (10, 90);
		}

		if (movementController != null) {
			movementController.UpdateCurrentTarget ();
		}
	}

	/// <summary>
	/// Waypoint delays arrive in milliseconds and are stored in seconds (1500 becomes 1.5). The
	/// path is held until StartMove.
	/// </summary>
	void prepareMove(JSONNode data){
		List<Waypoint> points = new List<Waypoint> ();
		foreach (JSONNode pointData in data ["waypoints"].Childs) {
			Waypoint insert = new Waypoint ();
			insert.Delay = pointData ["delay"].AsDouble / 1000;
			insert.Target = new Vector3 (pointData ["x"].AsFloat, 0, pointData ["y"].AsFloat);
			points.Add (insert);
		}

		preparedPath = points.ToArray ();
	}

	public void ReceivePath(Vector3[] points){
		Root.I.Backend.RequestAPI ("fleet", "Path", new System.Collections.Specialized.NameValueCollection {
				{"id",id.ToString()},
				{"path",movementController.PathToString(points)}
			}, delegate(JSONNode response) {
				// The callback is cleared before it is invoked, so one MoveTo triggers it at most
				// once.
				if(moveActionCallback != null &&  moveActionStarted > (Time.realtimeSinceStartup-30)){
					Action cb = moveActionCallback;
					moveActionCallback = null;
					cb();
				}
				// StartMove is requested only when the server says so and the fleet belongs to the
				// local user.
				if(!response["RequireStart"].AsBool ||UserId != Root.I.UserId){
					return;
				}
				// The start date is 0.1 seconds past server time, in milliseconds rounded up.
				double t = Root.I.Backend.ServerTime+0.1;
				Root.I.Backend.RequestAPI ("fleet", "StartMove", new System.Collections.Specialized.NameValueCollection {
						{"id",id.ToString()},
						{"date",Math.Ceiling(t*1000).ToString()}
					},null, null);
			}, null);
	}

	/// <summary>
	/// Turns the held path into a live one: each waypoint is anchored to the server start date in
	/// seconds. PathFollower is flushed before the new path is added, and RequestMove is unblocked.
	/// </summary>
	private void startPreparedMove(JSONNode data){
		if (preparedPath == null) {
			return;
		}
		double atime = data ["date"].AsDouble / 1000;
		foreach (Waypoint wp in preparedPath) {
			wp.StartMove (atime);
		}
		PathFollower.Flush ();
		PathFollower.AddWaypoits (preparedPath);
		preparedPath = null;
		moveActionBlock = 0;
	}

	public void Stop(Action callback = null){
		// Clearing the target stops Update from resuming the move.
		targetX = 0;
		targetY = 0;
		Root.I.Backend.RequestAPI ("fleet", "StopMove", new System.Collections.Specialized.NameValueCollection {
				{ "id", Id.ToString () }
			}, delegate(JSONNode response) {
				if (callback != null) {
					callback ();
				}
			}, null);
	}

	/// <summary>
	/// Server push for a stop: drops any held path and halts both the follower and the controller.
	/// </summary>
	private void receiveStopMove(JSONNode data){
		preparedPath = null;
		if (PathFollower != null) {
			PathFollower.Stop ();
		}
		if (movementController != null) {
			movementController.Stop ();
		}
	}

	/// <summary>
	/// Arrival times come in milliseconds and are stored in seconds. These waypoints are appended
	/// without flushing the current path.
	/// </summary>
	private void AddPath(JSONNode data){
		List<Waypoint> points = new List<Waypoint> ();
		foreach (JSONNode pointData in data ["waypoints"].Childs) {
			Waypoint insert = new Waypoint ();
			insert.ArrivalTime = pointData ["date"].AsDouble / 1000;
			insert.Target = new Vector3 (pointData ["x"].AsFloat, 0, pointData ["y"].AsFloat);
			points.Add (insert);
		}

		if (PathFollower != null) {
			PathFollower.AddWaypoits (points.ToArray ());
		}
	}

	private void unitSpawn(JSONNode data){
		// Unity's overloaded equality makes a destroyed component compare equal to null, so an
		// event arriving after destruction is ignored.
		if (this == null) {
			return;
		}

		Base spawnerBase = Root.I.Game.BaseManager.GetBase (data ["baseid"].AsLong);
		if (spawnerBase == null || spawnerBase.UnitEmitter == null) {
			return;
		}

		Unit unit = createUnit (data ["unit"]);
		// The unit's x/y in the data is an offset from the fleet's position.
		Vector3 finalPosition = new Vector3(data ["unit"] ["x"].AsFloat,0,data ["unit"] ["y"].AsFloat) + this.transform.position;
		// The unit starts at the base emitter facing the gate and is routed through the gate to
		// its final spot. It stays excluded from the base's move grid until it stops within 2
		// units of that spot.
		unit.AddMoveGridExclude (spawnerBase);
		unit.transform.position = spawnerBase.UnitEmitter.transform.position;
		unit.transform.rotation = Quaternion.LookRotation (spawnerBase.BaseGate.transform.position-unit.transform.position);
		unit.MoveTo (spawnerBase.BaseGate);
		unit.MoveTo (finalPosition);

		unit.OnMoveEnd.AddListener (delegate {
			if(unit != null && Vector3.Distance(unit.transform.position,finalPosition) <= 2){
				unit.RemoveMoveGridExclude(spawnerBase);
			}
		});

		// Set before fogOfWarItem.Receive, so the fog gets the new radius.
		Radius = data ["radius"].AsInt;

		if (fogOfWarItem != null) {
			fogOfWarItem.Receive (fractionid, viewRange, radius);
		}
	}

	public void Receive(JSONNode data) {
		id = data ["id"].AsLong;
		homebaseid = data ["homebaseid"].AsLong;
		userid = data ["userid"].AsLong;
		fractionid = data ["fractionid"].AsLong;
		targetX = data ["targetX"].AsFloat;
		targetY = data ["targetY"].AsFloat;
		// The fog item receives radius, so Radius must be set before the fog Receive call at the
		// end.
		movecosts = data ["movecosts"].AsObject;
		Radius = data ["radius"].AsInt;
		viewRange = data ["viewRange"].AsFloat;
		username = data["username"].Value;
		transform.position = new Vector3 (data ["x"].AsFloat, 0, data ["y"].AsFloat);
		moveResumeCheck = Time.realtimeSinceStartup + UnityEngine.Random.Range(10, 90);
		// With waypoints present, PathFollower is placed along the received path instead of
		// staying at x/y.
		if (data ["waypoints"] != null && data ["waypoints"].Count > 0) {
			AddPath (data);
			if (pathFollower != null) {
				pathFollower.SetPosition ();
			}
		}

		foreach (JSONNode unitdata in data["units"].Childs) {
			createUnit (unitdata);
		}

		if (fogOfWarItem != null) {
			fogOfWarItem.Receive (fractionid, viewRange, radius);
		}
			
		// Each handler is removed before it is registered again for this fleet id.
		Root.I.Backend.Off (prepareMove);
		Root.I.Backend.OnId ("PrepareMove", prepareMove, id, "temporary");
		Root.I.Backend.Off (startPreparedMove);
		Root.I.Backend.OnId ("StartMove", startPreparedMove, id, "temporary");
		Root.I.Backend.Off (AddPath);
		Root.I.Backend.OnId ("AddPath", AddPath, id, "temporary");
		Root.I.Backend.Off (unitSpawn);
		Root.I.Backend.OnId ("UnitSpawn", unitSpawn, id, "temporary");
		Root.I.Backend.Off (receiveStopMove);
		Root.I.Backend.OnId ("StopMove", receiveStopMove, id, "temporary");

		if (userLabel != null) {
			if (data ["username"] != null) {
				userLabel.UpdateLabel (FractionId, UserId, username);
			} else {
				userLabel.gameObject.SetActive (false);
			}
		}

		// The previous minimap icon is destroyed, so repeated Receive calls leave one icon.
		if (minimapIcon != null) {
			GameObject.Destroy (minimapIcon.gameObject);
		}

		minimapIcon = Helper.InitSprite ("minimap_fleet_f" + fractionid, MinimapContainer, Vector3.zero, new Vector3 (90, 0, 0), new Vector3 (280, 280, 0), 10);
	}

	private Unit createUnit(JSONNode data){
		// The prefab is looked up by unit name and fraction, and the instance is named after the
		// unit id.
		GameObject prefab = Resources.Load<GameObject> ("unit_" + (string)data ["name"] + "_f" + fractionid);
		GameObject gO = GameObject.Instantiate<GameObject>(prefab);
		gO.name = data ["id"].Value;
		gO.transform.SetParent (unitContainer.transform);
		Unit unit = gO.GetComponent<Unit> ();
		if (unit != null) {
			unit.SetData (data, this);
		} else {
			gO.transform.localPosition = new Vector3 (data ["x"].AsFloat, 0, data ["y"].AsFloat);
		}
		lock (Units) {
			Units.Add (unit);
		}
		return unit;
	}

	/// <summary>
	/// Picks the weakest unit that is not moving: healths 40, 25 and 60 give the 25 one, and on a
	/// tie the first unit is kept. Returns null when no unit qualifies or the weakest has no health
	/// left.
	/// </summary>
	public BattleItem NextTarget(){
		BattleItem rs = null;
		lock (Units) {
			foreach (Unit unit in Units) {
				if (unit.BattleItem != null && !unit.IsMoving && (rs == null || rs.Health > unit.BattleItem.Health)) {
					rs = unit.BattleItem;
				}
			}
		}
		if (rs != null && rs.Health > 0) {
			return rs;
		} else {
			return null;
		}
	}

	void OnMouseUp() {
		// The clicked fleet is found by FleetManager's raycast, which may not be this one.
		Fleet fl = Root.I.Game.FleetManager.RaycastFleet ();
		if (fl != null) {
			fl.HandleUserAction ();
		}
	}

	public void HandleUserAction(){
		if (GameView.RequestGameAction ()) {
			Root.I.Game.SelelctionManager.RequestAction (this);
		}
	}

	/// <summary>
	/// Destroys the unit and unregisters its BattleItem. Once the last unit is gone, the fleet is
	/// removed from FleetManager by id.
	/// </summary>
	public void RemoveUnit(Unit unit){
		lock (Units) {
			if (Units.Contains (unit)) {
				Units.Remove (unit);
			}
			if (unit != null) {
				GameObject.DestroyImmediate (unit.gameObject);
				Root.I.Game.BattleManager.Unrigster(unit.BattleItem);
			}
			if (Units.Count <= 0) {
				Root.I.Game.FleetManager.Remove (id);
			}
		}
	}

	/// <summary>
	/// Does nothing if the base has no target. Otherwise it reports the first target to the server,
	/// then points every unit with a BattleItem at it and prefers this base.
	/// </summary>
	public void Attack(Base target){
		BattleItem bi = target.NextTarget ();
		if (bi == null) {
			return;
		}
		if (OnAttackBaseAction != null) {
			OnAttackBaseAction.Invoke ();
		}
		Root.I.Backend.RequestAPI ("battle", "FleetAttackBuilding", new System.Collections.Specialized.NameValueCollection {
				{ "id", Id.ToString () },
				{ "opponent", bi.Id.ToString () }
			},null, null);
		lock (Units) {
			foreach (Unit unit in Units) {
				if (unit.BattleItem != null) {
					unit.BattleItem.PrefaredTargetContainer = target;
					unit.BattleItem.CurrentTarget = bi;
				}
			}
		}

	}

	/// <summary>
	/// Same as the Base overload, but against another fleet's weakest idle unit.
	/// </summary>
	public void Attack(Fleet target){
		BattleItem bi = target.NextTarget ();
		if (bi != null) {
			if (OnAttackFleetAction != null) {
				OnAttackFleetAction.Invoke ();
			}
			Root.I.Backend.RequestAPI ("battle", "FleetAttackFleet", new System.Collections.Specialized.NameValueCollection {
					{ "id", Id.ToString () },
					{ "opponent", bi.Id.ToString () }
				},null, null);
			lock (Units) {
				foreach (Unit unit in Units) {
					if (unit.BattleItem != null) {
						unit.BattleItem.PrefaredTargetContainer = target;
						unit.BattleItem.CurrentTarget = bi;
					}
				}
			}
		}
	}

	/// <summary>
	/// Calls within moveRequestTimeout are dropped. The block ends on timeout or when a prepared
	/// move starts. The callback runs only after the server acknowledges the stop.
	/// </summary>
	public void RequestMove(Action callback){
		if (Time.realtimeSinceStartup < moveActionBlock) {
			return;
		}
		moveActionBlock = Time.realtimeSinceStartup + moveRequestTimeout;

		Stop (delegate {
			if(callback != null){
				callback();
			}
		});
	}

	/// <summary>
	/// On failed move costs it shows a hint and returns. Otherwise the callback is stored for
	/// ReceivePath, and the coordinates are sent rounded, so (12.6, 0, -3.4) sends x 13 and y -3.
	/// The auto-resume is pushed 15 seconds away.
	/// </summary>
	public void MoveTo(Vector3 position, Action successCallback = null){
		if (!Root.I.Game.ResourceManager.Check (movecosts, moveCostsCheckFactor)) {
			Alert.Show(Root.I.Dictionary["Hint.moveCostsError"], "Ok", null);
			return;
		}
		moveActionStarted = Time.realtimeSinceStartup;
		moveActionCallback = delegate {
			if(OnMoveAction != null){
				OnMoveAction.Invoke(position);
			}
			if(successCallback != null){
				successCallback();
			}
		};
		targetX = position.x;
		targetY = position.z;
		Root.I.Backend.RequestAPI ("fleet", "SetMoveTarget", new System.Collections.Specialized.NameValueCollection {
				{ "id", Id.ToString () },
				{ "x", Mathf.RoundToInt(position.x).ToString () },
				{ "y", Mathf.RoundToInt(position.z).ToString () }
			},null, null);
		moveResumeCheck = Time.realtimeSinceStartup + 15;
		if (movementController != null) {
			movementController.MoveTo (position);
		}
	}

	public void Select(){
		if (OnSelect != null) {
			OnSelect.Invoke ();
		}
	}

	public void Deselect(){
		if (OnDeselect != null) {
			OnDeselect.Invoke ();
		}
	}

	Transform IBattleItemContainer.transform {
		get {
			return transform;
		}
	}
}
