/*
 * Keeps a map of live fleets by id, built from "fleet" messages pushed by the backend. Each
 * message replaces any fleet with the same id: the old object is destroyed and a fresh "Fleet"
 * prefab is instantiated under the container and filled from the JSON. The handler is registered
 * under the "temporary" type, the same type GameManager.clear passes to OffType before a map load.
 * Removing a fleet also unregisters each unit's battle item. RaycastFleet picks the fleet under
 * the cursor, preferring the player's own fleets, then same-faction fleets, then any other.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

class FleetManager : ContainerManager
{
    /// <summary>
    /// Every access here takes a lock on this map. Fleets returns an array copy, so callers can
    /// iterate it without holding the lock.
    /// </summary>
    Dictionary<long, Fleet> fleets = new Dictionary<long, Fleet>();

    public FleetManager()
        : base("FleetContainer")
    {
        Root.I.Backend.On("fleet", receiveFleet, "temporary");
    }

    public Fleet[] Fleets
    {
        get
        {
            lock (fleets)
            {
                return fleets.Values.ToArray();
            }
        }
    }

    public void receiveFleet(JSONNode data)
    {
        if (data["id"] == null)
        {
            throw new Exception("try to receive fleet without id");
        }
        // Removing first means an update for a known id rebuilds the fleet from scratch rather
        // than merging into the old object.
        Remove(data["id"].AsLong);
        createFleet(data);
    }

    private void createFleet(JSONNode data)
    {
        if (Container == null)
        {
            throw new Exception("FleetContainer not found");
        }

        long id = data["id"].AsLong;

        GameObject fleet = GameObject.Instantiate(Resources.Load<GameObject>("Fleet"));
        fleet.name = id.ToString();
        fleet.transform.SetParent(Container.transform);

        // The prefab must carry a Fleet component, which Receive fills from the same JSON node
        // that carried the id.
        Fleet fc = fleet.GetComponent<Fleet>();
        fc.Receive(data);
        lock (fleets)
        {
            // After Remove the id is normally absent, but this branch keeps a repeated id from
            // making Dictionary.Add throw.
            if (fleets.ContainsKey(id))
            {
                fleets[id] = fc;
            }
            else
            {
                fleets.Add(id, fc);
            }
        }
    }

    public void Remove(long id)
    {
        if (Container == null)
        {
            throw new Exception("FleetContainer not found");
        }
        lock (fleets)
        {
            if (fleets.ContainsKey(id))
            {
                var fleet = fleets[id];
                // Each unit's battle item is unregistered from BattleManager before the fleet
                // object is destroyed.
                foreach (var unit in fleet.Units)
                {
                    if (unit.BattleItem != null)
                    {
                        Root.I.Game.BattleManager.Unrigster(unit.BattleItem);
                    }
                }
                GameObject.Destroy(fleets[id].gameObject);
                fleets.Remove(id);
            }
        }
        // A child named after the id is destroyed even when the map has no entry for it, which
        // covers an object left in the container without a dictionary record.
        Transform child = Container.transform.FindChild(id.ToString());
        if (child != null && child.gameObject != null)
        {
            GameObject.Destroy(child.gameObject);
        }
    }

    public Fleet RaycastFleet()
    {
        Fleet own = null;
        float ownDist = float.MaxValue;

        Fleet friendly = null;
        float friendlyDist = float.MaxValue;

        Fleet enemy = null;
        float enemyDist = float.MaxValue;

        var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        var groundPlane = new Plane(new Vector3(0, 1, 0).normalized, Vector3.zero);
        // Find where the ray intersects the ground plane.
        var realMousePos = Vector3.zero;
        var dist = 0.0f;
        if (groundPlane.Raycast(ray, out dist))
        {
            // If the ray misses the plane, realMousePos stays at the origin and distances below
            // are measured from there.
            realMousePos = ray.GetPoint(dist);
        }

        // Every collider along the ray is tested; hits whose transform has no Fleet component are
        // skipped.
        RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition));
        foreach (RaycastHit hit in hits)
        {
            Fleet fleet = hit.transform.GetComponent<Fleet>();
            if (fleet == null)
            {
                continue;
            }

            // Distance is measured from the fleet's position to the ground point, not along the
            // ray. Among overlapping fleets, the one nearest the cursor on the ground wins; for
            // example, a fleet 2 units away beats one 5 units away.
            var d = Vector3.Distance(fleet.transform.position, realMousePos);
            if (fleet.UserId == Root.I.UserId)
            {
                if (d < ownDist)
                {
                    own = fleet;
                    ownDist = d;
                }
            }
            else if (fleet.FractionId == Root.I.Game.UserManager.MapUserData.fractionid)
            {
                if (d < friendlyDist)
                {
                    friendly = fleet;
                    friendlyDist = d;
                }
            }
            else if (d < enemyDist)
            {
                enemy = fleet;
                enemyDist = d;
            }
        }
        // The nearest own fleet comes first, then the nearest same-faction fleet, then the nearest
        // other fleet; the result is null when no fleet was hit.
        if (own != null)
        {
            return own;
        }
        if (friendly != null)
        {
            return friendly;
        }
        return enemy;
    }
}
