/*
 * A single base on the map. Receive stores the server's base JSON and sends the owner, fraction
 * and type on to every fraction filter, building and user label, to the fog-of-war item and to a
 * minimap sprite, then fires OnReceive. Convert rewrites the stored JSON for a new owner and
 * replays it through Receive. Buildings create their countdowns through RequestTask, which caches
 * them by task id. A click goes to a fleet under the cursor if there is one, and otherwise to the
 * selection manager.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;
using System;

public class Base : MonoBehaviour, IBattleItemContainer
{

    public Building[] Buildings = new Building[0];
    public FractionFilter[] Fractions = new FractionFilter[0];
    public UserLabel[] UserLabels = new UserLabel[0];
    public WaypointInfo UnitEmitter;
    public WaypointInfo BaseGate;
    public WaypointInfo ConvertBaseStart;
    public WaypointInfo ConvertBaseEnd;
#pragma warning disable 0649
    [SerializeField]
    private UnityEngine.Events.UnityEvent onInit;
#pragma warning restore 0649

    public UnityEngine.Events.UnityEvent OnInit
    {
        get { return onInit; }
    }



#pragma warning disable 0649
    [SerializeField]
    private UnityEngine.Events.UnityEvent onReceive;
#pragma warning restore 0649

    public UnityEngine.Events.UnityEvent OnReceive
    {
        get { return onReceive; }
    }
    
    public Transform TaskContainer;
    public Transform MinimapContainer;
        

    /// <summary>
    /// Task cache keyed by server task id. Only non-negative ids are stored, so loading
    /// placeholders with id -1 get a fresh task on every request.
    /// </summary>
    private Dictionary<long, Task> tasks = new Dictionary<long, Task>();
    private long id;
    private long userid;
    private long fractionid;

    [SerializeField]
    private BaseSelectionTarget[] selectionTargets = new BaseSelectionTarget[0];
    private SpriteRenderer minimapIcon;
    private JSONNode lastData;

    /// <summary>
    /// Both fields are reset from ServerConfig on every Receive, so any other value lasts only
    /// until the next update.
    /// </summary>
    public int radius = ServerConfig.BASE_RADIUS;
    public int viewRange = ServerConfig.BASE_VIEW_RANGE;

#pragma warning disable 0649
    [SerializeField]
    private FogOfWarItem fogOfWarItem;
#pragma warning restore 0649

    public FogOfWarItem FogOfWarItem
    {
        get { return fogOfWarItem; }
    }

    public long UserId
    {
        get { return userid; }
        set { userid = value; }
    }

    public long Id
    {
        get { return id; }
    }

    public enum EBaseType
    {
        Resource, Main
    }

    private EBaseType type;
    public EBaseType BaseType
    {
        get { return type; }
    }

    public long FractionId
    {
        get { return fractionid; }
    }

    public BattleItem.ItemType ContainsType
    {
        get { return BattleItem.ItemType.Building; }
    }

    void Start()
    {
        if (OnInit != null)
        {
            OnInit.Invoke();
        }
    }

    /// <summary>
    /// lastData is only set by Receive, so this needs at least one earlier Receive. The owner
    /// fields are written into the stored JSON so the replay shows the new fraction, user and name.
    /// </summary>
    public void Convert(long fraction, string username, long userid)
    {
        this.fractionid = fraction;
        lastData["fractionid"].AsLong = fraction;
        lastData["userid"].AsLong = userid;
        lastData["username"].Value = username;

        // Weapon lists are stripped so Building.setBuildData skips its weapon pass, and the
        // weapons keep their current state.
        foreach (var building in lastData["buildings"].Childs)
        {
            if (building["weapons"] != null)
            {
                building.Remove("weapons");
            }
        }

        Receive(lastData);
    }

    public void Receive(JSONNode baseData)
    {
        lastData = baseData;
        userid = baseData["userid"].AsLong;
        fractionid = baseData["fractionid"].AsLong;
        id = baseData["id"].AsLong;
        // Any location type other than "main", including a missing one, becomes Resource.
        type = baseData["baselocation"]["type"].Value == "main" ? EBaseType.Main : EBaseType.Resource;

        viewRange = ServerConfig.BASE_VIEW_RANGE;
        radius = ServerConfig.BASE_RADIUS;

        // Selection targets are active only when the base belongs to another user.
        bool isEnemy = this.userid != Root.I.UserId;
        foreach (var baseSelectionTarget in selectionTargets)
        {
            if (baseSelectionTarget != null)
            {
                baseSelectionTarget.gameObject.SetActive(isEnemy);
            }
        }


        // update fraction filterses
        foreach (var filter in Fractions)
        {
            filter.UpdateFilter(fractionid);
        }

        // update buildings
        foreach (var building in Buildings)
        {
            building.Receive(baseData, this);
        }

        // update userlabels
        foreach (var userLabel in UserLabels)
        {
            userLabel.UpdateLabel(fractionid, userid, baseData["username"].Value);
        }

        // fog of war item
        if (fogOfWarItem != null)
        {
            fogOfWarItem.Receive(fractionid, viewRange, radius);
        }

        // The old sprite is destroyed first so repeated updates leave one icon. A main base of
        // fraction 2 loads minimap_base_main_f2.
        if (minimapIcon != null)
        {
            Destroy(minimapIcon.gameObject);
        }
        minimapIcon = Helper.InitSprite("minimap_base_" + baseData["baselocation"]["type"].Value + "_f" + baseData["fractionid"].Value, this.MinimapContainer, new Vector3(), new Vector3(90, 0, 0), new Vector3(280, 280, 0), 10);

        // call even
        if (OnReceive != null)
        {
            OnReceive.Invoke();
        }
    }

    public bool TaskRunning(string type)
    {
        foreach (var building in Buildings)
        {
            if (building.TaskRunning(type))
            {
                return true;
            }
        }
        return false;
    }


    void OnMouseUp()
    {
        // A fleet under the cursor takes the click before the base does.
        var hittedFleet = Root.I.Game.FleetManager.RaycastFleet();
        if (hittedFleet != null)
        {
            hittedFleet.HandleUserAction();
            return;
        }

        Root.I.Game.SelelctionManager.RequestAction(this);
    }

    /// <summary>
    /// Keeps the battle item with the highest health among weapons on active buildings. It returns
    /// null when there is none, or when the strongest is at zero health or below. For example,
    /// items at 0 and 30 give the one at 30.
    /// </summary>
    public BattleItem NextTarget()
    {
        BattleItem target = null;
        foreach (var building in Buildings)
        {
            if (building.Weapons != null && building.gameObject.activeInHierarchy)
            {
                foreach (var weapon in building.Weapons)
                {
                    if (weapon.BattleItem != null)
                    {
                        if (target == null || weapon.BattleItem.Health > target.Health)
                        {
                            target = weapon.BattleItem;
                        }
                    }
                }
            }
        }
        if (target != null && target.Health > 0)
        {
            return target;
        }
        else
        {
            return null;
        }
    }

    Transform IBattleItemContainer.transform
    {
        get { return transform; }
    }
    /// <summary>
    /// Returns the cached task for a known id, so repeated server updates reuse one countdown tag.
    /// Otherwise it instantiates the BuildTask_ prefab for the type and sets the countdown's owner
    /// and duration.
    /// </summary>
    public Task RequestTask(long id, long userid, float duration, string type)
    {
        if (tasks.ContainsKey(id))
        {
            return tasks[id];
        }

        Tag tag = Helper.Init<Tag>("BuildTask_" + type, this.TaskContainer);
        var countdown = tag.GetComponent<Countdown>();
        countdown.UserId = userid;
        countdown.Durtation = duration;
        Task task = new Task()
        {
            Type = type,
            Tag = tag,
            Duration = duration,
            Countdown = countdown
        };
        if (id >= 0)
        {
            tasks.Add(id, task);
        }
        return task;
    }

    /// <summary>
    /// Starts far in the past so the first hint always shows.
    /// </summary>
    float lastConvertHint = -1000;
    public void ShowConvertHint()
    {
        // At most one alert per 60 seconds of real time; calls inside that window return silently.
        if (lastConvertHint > Time.realtimeSinceStartup - 60)
        {
            return;
        }

        lastConvertHint = Time.realtimeSinceStartup;
        Alert.Show(Root.I.Dictionary["Hint.convertBaseHint"], "Ok", null);
    }
}
