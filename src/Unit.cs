/*
 * A fleet unit: SetData fills it from server JSON, and it moves through a PathFollower driven by
 * its own MovementController. Each frame it turns to face its target and raises Unity events when
 * it starts or stops moving, dies or converts a base. Paths handed to ReceivePath become timed
 * waypoints. Base conversion spans several calls: ConvertBase sends a request, the server's
 * ConvertBase message sends the unit through the base gate and conversion points, and when
 * movement stops Update converts the base and the unit dies.
 */
using Assets.intern.scripts.backend;
using SimpleJSON;
using System.Collections.Specialized;
using UnityEngine;
using UnityEngine.Events;

public class Unit : MonoBehaviour, IBattleObject, IMovementReceiver
{
    [SerializeField]
    private UnityEvent onDie;
    [SerializeField]
    private UnityEvent onMoveStart;
    [SerializeField]
    private UnityEvent onMoveEnd;
    [SerializeField]
    private UnityEvent onUserDie;
    [SerializeField]
    private UnityEvent onInit;
    [SerializeField]
    private UnityEvent onConvertBaseAction;
    [SerializeField]
    private UnityEvent onConvertBaseDone;
    private long id;
    private float x;
    private float y;
    private float size;
    private float speed;
    private string state;
    private bool canConvertBase;
    /// <summary>
    /// Holds the previous frame's moving state; its edges in Update fire the move start and end
    /// events and finish a pending base conversion.
    /// </summary>
    private bool lastMoving = false;

    private BattleItem battleItem;
    private Fleet fleet;
    private PathFollower pathFollower;
    private MovementController movementController;
    /// <summary>
    /// Set by the ConvertBase message and consumed once movement stops.
    /// </summary>
    private Base convertBaseTarget;

    // ########################
    // Properties
    // ########################
    public UnityEvent OnDie
    {
        get { return onDie; }
    }

    public UnityEvent OnMoveStart
    {
        get { return onMoveStart; }
    }

    public UnityEvent OnMoveEnd
    {
        get { return onMoveEnd; }
    }

    public UnityEvent OnUserDie
    {
        get { return onUserDie; }
    }

    public UnityEvent OnInit
    {
        get { return onInit; }
    }

    public UnityEvent OnConvertBaseAction
    {
        get { return onConvertBaseAction; }
    }

    public UnityEvent OnConvertBaseDone
    {
        get { return onConvertBaseDone; }
    }

    public BattleItem BattleItem
    {
        get { return battleItem; }
    }

    public bool IsMoving
    {
        get
        {
            if (pathFollower == null)
            {
                return false;
            }
            return pathFollower.IsPlaying;
        }
    }

    public bool CanConvertBase
    {
        get { return canConvertBase; }
    }

    public long Id
    {
        get { return id; }
    }

    /// <summary>
    /// Reads through fleet, so SetData must have run first.
    /// </summary>
    public long UserId
    {
        get { return fleet.UserId; }
    }

    public PathFollower PathFollower
    {
        get { return pathFollower; }
    }

    public float Size
    {
        get { return size; }
    }

    public Vector3 TargetPosition
    {
        get
        {
            var target = this.PathFollower.LastTarget;
            // A LastTarget of Vector3.zero is read as no queued target, and the unit's current
            // position is used instead.
            if (this.PathFollower.LastTarget == Vector3.zero)
            {
                return transform.position;
            }
            else
            {
                return target;
            }
        }
    }

    public int Radius
    {
        // Half the size rounded up; for example, a size of 5 gives 3.
        get { return Mathf.CeilToInt(size / 2); }
    }

    public bool InBattle
    {
        get
        {
            if (battleItem != null)
            {
                return battleItem.InBattle;
            }
            return false;
        }
    }

    public bool Defending
    {
        get
        {
            if (battleItem != null)
            {
                return battleItem.Defending;
            }
            return false;
        }
    }

    // ########################
    // Methods
    // ########################

    void Awake()
    {
        battleItem = GetComponent<BattleItem>();
        // One PathFollower and one MovementController are added per unit. Awake runs on
        // instantiation, before SetData, so fleet is normally still null here and the fleet
        // settings are applied again in SetData.
        pathFollower = this.gameObject.AddComponent<PathFollower>();
        movementController = this.gameObject.AddComponent<MovementController>();
        if (fleet != null)
        {
            movementController.Exclude(fleet);
            movementController.IncludeFleetUnit(fleet);
        }
        movementController.Exclude(this);
        movementController.ForcePath = true;
        movementController.EnableChangeTarget = false;
        movementController.PathTileRadius = 1;
        movementController.UserPreload = false;
    }

    void Start()
    {
        // call unity event 
        if (onInit != null)
        {
            onInit.Invoke();
        }
    }

    void Update()
    {
        if (IsMoving)
        {
            // Within 1 unit of the target the rotation is left alone, which avoids LookRotation on
            // a near-zero vector.
            if (Vector3.Distance(pathFollower.Target, transform.position) > 1.0f)
            {
                Quaternion rotation = Quaternion.LookRotation(pathFollower.Target - transform.position);
                // Slerp by deltaTime times 3 turns about a twentieth of the remaining angle per
                // frame at 60 fps, instead of snapping.
                this.transform.rotation = Quaternion.Slerp(this.transform.rotation, rotation, Time.deltaTime * 3.0f);
            }
            if (!lastMoving && onMoveStart != null)
            {
                onMoveStart.Invoke();
            }
            lastMoving = true;
        }
        else
        {
            if (fleet != null && fleet.PathFollower != null)
            {
                // When idle, the unit faces the fleet's target offset by its own local position,
                // so units keep similar headings.
                Vector3 target = fleet.PathFollower.Target + this.transform.localPosition;
                if (Vector3.Distance(target, transform.position) > 1.0f)
                {
                    Quaternion rotation = Quaternion.LookRotation(target - transform.position);
                    this.transform.rotation = Quaternion.Slerp(this.transform.rotation, rotation, Time.deltaTime * 3.0f);
                }
            }

            // When movement has just ended with a conversion pending, the base is converted to the
            // fleet's faction, the done event fires and the unit dies.
            if (lastMoving && convertBaseTarget != null)
            {
                convertBaseTarget.Convert(fleet.FractionId, fleet.Username, fleet.UserId);
                convertBaseTarget = null;
                if (this.OnConvertBaseDone != null)
                {
                    this.OnConvertBaseDone.Invoke();
                }
                this.Die();
            }

            if (lastMoving && onMoveEnd != null)
            {
                onMoveEnd.Invoke();
            }
            lastMoving = false;
        }
    }

    // This function is called when units within a "fleet"  
    // are created and set with further data
    public void SetData(JSONNode data, Fleet fleet)
    {
        this.fleet = fleet;
        id = data["id"].AsLong;
        x = data["x"].AsFloat;
        y = data["y"].AsFloat;
        size = data["size"].AsFloat;
        // Divided by 1000 and later multiplied by distance to get travel time, so this acts as
        // time per distance unit; for example, 500 gives 0.5 per unit.
        speed = data["speed"].AsFloat / 1000.0f;
        state = data["state"].Value;
        canConvertBase = data["canConvertBase"].AsBool;


        // Registers a ConvertBase handler keyed by this unit's id under the "temporary" type.
        Root.I.Backend.OnId("ConvertBase", convertBase, id, "temporary");

        if (battleItem == null)
        {
            // Fetched again in case Awake found none; it must exist, because SetData is called on
            // it next.
            battleItem = GetComponent<BattleItem>();
        }
        battleItem.SetData(data, fleet, this);

        // Server x and y map to local x and z on the ground plane.
        transform.localPosition = new Vector3(x, 0, y);

        transform.rotation = Quaternion.Euler(0, 0, 0);

        if (movementController != null)
        {
            movementController.Exclude(fleet);
            movementController.IncludeFleetUnit(fleet);
        }
    }

    public void AddMoveGridExclude(object obj)
    {
        movementController.Exclude(obj);
    }

    public void RemoveMoveGridExclude(object obj)
    {
        movementController.RemoveExclude(obj);
    }

    public void MoveTo(WaypointInfo wp)
    {
        movementController.MoveTo(wp);
    }

    public void MoveTo(Vector3 wp)
    {
        movementController.MoveTo(wp);
    }

    private void convertBase(JSONNode data)
    {
        Base b = Root.I.Game.BaseManager.GetBase(data["baseid"].AsLong);
        if (b == null)
        {
            return;
        }
        // The unit leaves battle tracking and its parent transform before heading to the base, so
        // it moves in world space on its own.
        Root.I.Game.BattleManager.Unrigster(this.battleItem);
        this.transform.SetParent(null);
        if (movementController != null)
        {
            movementController.RemoveExclude(b);
            movementController.Exclude(fleet);
            movementController.Exclude(this);
        }
        // Flush drops any queued path. The three MoveTo calls then queue the gate, the conversion
        // start and the conversion end in that order. The base is removed from the exclusions for
        // entry, and the listener adds it back when a waypoint completes.
        this.PathFollower.Flush();
        MoveTo(b.BaseGate);
        this.PathFollower.OnWaypointComplete.AddListener(delegate
        {
            if (movementController != null)
            {
                movementController.Exclude(b);
            }
        });
        MoveTo(b.ConvertBaseStart);
        MoveTo(b.ConvertBaseEnd);
        convertBaseTarget = b;
    }

    public void Die()
    {
        if (onDie != null)
        {
            onDie.Invoke();
        }
        // onUserDie fires only for units that belong to the local player.
        if (onUserDie != null && fleet != null && this.UserId == Root.I.UserId)
        {
            onUserDie.Invoke();
        }

        // A unit with a fleet leaves removal to the fleet; a unit without one destroys itself and
        // unregisters its battle item.
        if (fleet != null)
        {
            fleet.RemoveUnit(this);
        }
        else
        {
            GameObject.Destroy(gameObject);
            Root.I.Game.BattleManager.Unrigster(this.BattleItem);
        }
    }

    public void ConvertBase(Base cbase)
    {
        if (onConvertBaseAction != null)
        {
            onConvertBaseAction.Invoke();
        }
        // No callbacks are given; movement toward the base starts only in convertBase, when the
        // ConvertBase message arrives.
        Root.I.Backend.RequestAPI("unit", "ConvertBase", new NameValueCollection() { { "unitid", Id.ToString() }, { "baseid", cbase.Id.ToString() } }, null, null);
    }

    public void ReceivePath(Vector3[] points)
    {
        // Timing continues from the last queued arrival time and the last queued target, so new
        // waypoints are appended after the current path. For example, arrival 10, speed 0.5 and a
        // point 4 away give an arrival of 12.
        double time = pathFollower.LastTargetArrivalTime;
        Waypoint[] waypoints = new Waypoint[points.Length];
        var lastPoint = TargetPosition;
        for (int i = 0; i < points.Length; i++)
        {
            var p = points[i];
            time += Vector3.Distance(p, lastPoint) * speed;
            lastPoint = p;
            Waypoint wp = new Waypoint() { Target = p, ArrivalTime = time };
            waypoints[i] = wp;
        }
        pathFollower.AddWaypoits(waypoints);
    }
};
