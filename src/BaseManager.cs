/*
 * Keeps one Base component per server base id. Each "base" push that carries an id either finds
 * the existing instance or builds one from a prefab chosen by the location's appearance, placed
 * under the container. The push is then handed to Base.Receive. Remove destroys the object
 * together with its entry.
 */
using UnityEngine;
using System.Linq;
using SimpleJSON;
using System.Collections.Generic;

class BaseManager : ContainerManager {

    public BaseManager()
        : base("BaseContainer")
    {
        Root.I.Backend.On("base", receiveBase, "temporary");
    }

    private Dictionary<long,Base> bases = new Dictionary<long,Base>();
    
    public Base[] Bases
    {
        get { lock (bases) { return bases.Values.ToArray(); } }
    }

    private bool buildingMenuActive;
    public bool BuildingMenuActive
    {
        get { return buildingMenuActive; }
    }

    public Base GetBase(long id)
    {
        if (bases.ContainsKey(id))
        {
            return bases[id];
        }
        return null;
    }

    private void receiveBase(JSONNode data)
    {
        var b = requestBase(data);
        if (b != null)
        {
            b.Receive(data);
        }
    }
    public void UpdateBuildingMenuActive()
    {
        buildingMenuActive = GameObject.FindObjectOfType<BuildingMenu>() != null;
    }
    /// <summary>
    /// Returns null for pushes without an id. For an unknown id it also returns null when fraction,
    /// appearance or coordinates are missing, or when there is no container, so such pushes are
    /// dropped.
    /// </summary>
    private Base requestBase(JSONNode data)
    {
        if (data["id"] == null)
        {
            return null;
        }
        long id = data["id"].AsLong;
        lock (bases)
        {
            if (bases.ContainsKey(id))
            {
                return bases[id];
            }
        }

        if (Container == null)
        {
            return null;
        }

        var locationData = data["baselocation"];
        if (data["fractionid"] == null || locationData == null || locationData["appearance"] == null || locationData["x"] == null || locationData["y"] == null || Container == null)
        {
            return null;
        }

        // Appearance picks the prefab; for example, appearance 3 loads base_a3.
        var prefabResource = "base_a" + locationData["appearance"].Value;


        // Create prefab
        var instance = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>(prefabResource));

        instance.transform.SetParent(Container.transform);

        // Server y maps to world z: x 10, y 20 puts the base at (10, 0, 20).
        instance.transform.position = new Vector3(locationData["x"].AsFloat, 0, locationData["y"].AsFloat);
        instance.gameObject.name = id.ToString();

        Base baseObj = instance.GetComponent<Base>();
        // A prefab without a Base component is discarded rather than registered.
        if (baseObj == null)
        {
            GameObject.Destroy(instance);
            return null;
        }

        lock (bases)
        {

            // save location data  
            if (bases.ContainsKey(id))
            {
                bases[id] = baseObj;
            }
            else
            {
                bases.Add(id, baseObj);
            }
        }

        return baseObj;
    }

    public void Remove(long id)
    {
        lock (bases)
        {
            if (bases.ContainsKey(id))
            {
                GameObject.Destroy(bases[id].gameObject);
                bases.Remove(id);
            }
        }
    }

    public int CountUserBases
    {
        get
        {
            lock (bases)
            {
                long userid = Root.I.UserId;
                return bases.Count(a => a.Value.UserId == userid);
            }
        }
    }
}
