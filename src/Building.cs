/*
 * One named building inside a base. Each base update hides it, then re-enables it and loads its
 * data if the base's building list has an entry with the same name. Loading swaps placeholders for
 * server tasks, switches weapons by location and sets a level tag. Task tags come from
 * Base.RequestTask and are stacked in slots below the counter point. A slot is reused once its
 * task is gone, expired or untracked.
 */
using UnityEngine;
using System.Linq;
using SimpleJSON;
using System.Collections.Generic;
using System;

public class Building : MonoBehaviour
{
    public string Name;
    private long id;
    private int step;
    private float receivedTime;
    private JSONNode data;
    private Base baseObj;
    private Tag levelTag;
    public Transform LevelContainer;
    public Transform CounterContainer;
    public BuildingWeapon[] Weapons;
    public bool EnableFractionFilter = true;




    public long Id
    {
        get { return id; }
    }
    public int Step
    {
        get { return step; }
    }
    public Base Base
    {
        get { return baseObj; }
    }
    public JSONNode Data
    {
        get { return data; }
    }


    /// <summary>
    /// Each slot's offset is fixed when the slot is created, 5 units per slot, so the first three
    /// sit at 0, 5 and 10.
    /// </summary>
    private List<TaskPosition> taskpositions = new List<TaskPosition>();
    private class TaskPosition
    {
        public float position;
        public Task task;
    }
    private Vector3 lockTaskPosition(Task task)
    {
        var container = CounterContainer == null ? this.transform : CounterContainer;

        // Without a counter container the tags sit at the offset (5,0,-5) from the building.
        var bcPosition = CounterContainer == null ? container.position + new Vector3(5, 0, -5) : container.transform.position;

        // Takes the first slot whose task is null, expired, or in neither collection. A new slot
        // is appended only when none is free; with two busy slots, the new one gets offset 10.
        var t = taskpositions.FirstOrDefault(a => a.task == null || a.task.TimeLeft <= 0 || (!loadingTasks.Contains(a.task) && !tasks.Values.Contains(a.task)));
        if (t == null)
        {
            t = new TaskPosition() { task = task, position = taskpositions.Count * 5 };
            taskpositions.Add(t);
        }
        t.task = task;
        // Tags stack toward negative z from the counter point.
        return new Vector3(bcPosition.x, bcPosition.y, bcPosition.z - t.position);
    }

    public void Receive(JSONNode baseData, Base baseObj)
    {

        if (baseData["buildings"] == null)
        {
            return;
        }
        this.baseObj = baseObj;

        // Deactivated first so a building with no matching entry stays hidden. If several entries
        // match, the last one's data is what remains.
        this.gameObject.SetActive(false);
        foreach (var buildingdata in baseData["buildings"].Childs)
        {
            if (buildingdata["name"] != null && buildingdata["name"].Value == this.Name)
            {
                this.gameObject.SetActive(true);
                setBuildData(buildingdata);
            }
        }
    }

    private void setBuildData(JSONNode data)
    {
        receivedTime = Time.realtimeSinceStartup;
        id = data["id"].AsLong;
        step = data["step"].AsInt;
        this.data = data;
        // Placeholders go away before the server's tasks are added, so a pending action turns into
        // its real countdown.
        RemoveLoadingTasks();
        foreach (var taskdata in data["tasks"].Childs)
        {
            // AddTask ignores ids it already tracks, so repeated updates don't duplicate tags and
            // don't change a running countdown's duration.
            AddTask(taskdata["id"].AsLong,
                    taskdata["type"].Value,
                    taskdata["left"].AsFloat
            );
        }

        if (data["weapons"] != null)
        {
            // All weapons are hidden, and only those whose location appears in the data are shown
            // again.
            foreach (var w in Weapons)
            {
                w.gameObject.SetActive(false);
            }
            foreach (var weapondata in data["weapons"].Childs)
            {
                long location = weapondata["location"].AsInt;
                var weapon = Weapons.FirstOrDefault(a => a.Location == location);
                if (weapon != null)
                {
                    weapon.gameObject.SetActive(true);
                    weapon.Receive(weapondata, this);
                }
            }
        }

        // Step 1 gets a tag only when the data carries increaseCosts, and step 0 never does. An
        // existing tag is not removed when the step drops.
        if (step > 0)
        {
            // only show by higher levels 
            if (step > 1 || data["increaseCosts"] != null)
            {
                setLevelTag(step);
            }
        }
    }
    private Dictionary<long, Task> tasks = new Dictionary<long, Task>();
    /// <summary>
    /// Returns null when the id is already tracked. Otherwise it gets or creates the base's task
    /// for that id and places its tag in a free slot.
    /// </summary>
    public Task AddTask(long id, string type, float timeLeft)
    {
        lock (tasks)
        {
            if (tasks.ContainsKey(id))
            {
                return null;
            }

            var task = Base.RequestTask(id, Base.UserId, timeLeft, type);
            task.Tag.transform.position = lockTaskPosition(task);


            tasks.Add(id, task);
            return task;
        }
    }
    private List<Task> loadingTasks = new List<Task>();
    /// <summary>
    /// Placeholder for a pending request. Id -1 keeps it out of the base cache, and the fixed "..."
    /// text stops its countdown from ever completing until RemoveLoadingTasks clears it.
    /// </summary>
    public Task AddLoadingTask(string type)
    {
        lock (loadingTasks)
        {
            var task = Base.RequestTask(-1, Base.UserId, float.MaxValue, type);
            task.Tag.transform.position = lockTaskPosition(task);
            task.Countdown.FixedValue = "...";
            loadingTasks.Add(task);
            return task;
        }
    }

    public void RemoveLoadingTasks()
    {
        // RemoveTask drops the first entry on each pass, so the loop ends once the list is empty.
        while (loadingTasks.Count > 0)
        {
            RemoveTask(loadingTasks[0]);
        }
    }

    public void RemoveTask(Task task)
    {
        if (task.Tag != null)
        {
            // Exceptions from destroying the tag are swallowed, so the task is still removed from
            // both collections below.
            try
            {
                GameObject.Destroy(task.Tag.gameObject);
                task.Tag = null;
            }
            catch { }
        }
        // search for task containing id
        lock (tasks)
        {
            // ToList copies the matches first, because removing from a dictionary while
            // enumerating it throws.
            foreach (var onetask in tasks.Where(a => a.Value == task).ToList())
            {
                tasks.Remove(onetask.Key);
            }
        }

        lock (loadingTasks)
        {
            if (loadingTasks.Contains(task))
            {
                loadingTasks.Remove(task);
            }
        }
    }


    private void setLevelTag(int level)
    {
        // Created once and afterwards only relabelled. Without a level container it sits at local
        // offset (-5, 0, 5).
        if (levelTag == null)
        {
            var container = LevelContainer == null ? this.transform : LevelContainer;
            var l = LevelContainer == null ? new Vector3(-5, 0, 5) : Vector3.zero;
            levelTag = Helper.Init<Tag>("BuildingLevel", container);
            levelTag.transform.localPosition = l;
            levelTag.transform.localScale = Vector3.one;
        }
        levelTag.Value = level.ToString();
    }

    /// <summary>
    /// Placeholders count too, so a type with a pending request reads as running.
    /// </summary>
    public bool TaskRunning(string type)
    {
        lock (tasks)
        {
            lock (loadingTasks)
            {
                return tasks.Any(a => a.Value.Type == type && a.Value.TimeLeft > 0) ||
                    loadingTasks.Any(a => a.Type == type && a.TimeLeft > 0);
            }
        }
    }

    /// <summary>
    /// Returns null when no live task of the type exists, since the default pair's Value is null.
    /// </summary>
    public Task GetTask(string type)
    {
        return tasks.FirstOrDefault(a => a.Value.Type == type && a.Value.TimeLeft > 0).Value;
    }
}
