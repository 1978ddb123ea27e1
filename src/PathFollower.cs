/*
 * Moves the attached object along a queue of timed waypoints that is kept sorted by arrival time.
 * AddWaypoits appends to the queue, sorts it again and calls setTarget. setTarget picks the first
 * waypoint still due after the backend server time and starts its move from the object's current
 * position. Update writes the interpolated position each frame. When a waypoint's target is
 * reached, Update raises OnWaypointComplete and calls setTarget again, then raises OnComplete if
 * no waypoint is left to play.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Audio;
using System.Linq;
using UnityEngine.Events;

public class PathFollower : MonoBehaviour
{


    private Waypoint currentTarget;
    private Waypoint prevTarget;
    private Vector3 prevTargetPos;
    private List<Waypoint> nextWaypoints = new List<Waypoint>();
    public UnityEvent OnComplete = new UnityEvent();
    public UnityEvent OnAddPath = new UnityEvent();
    public UnityEvent OnWaypointComplete = new UnityEvent();
    /// <summary>
    /// Latest arrival time across all batches given to AddWaypoits. A batch that lies wholly in the
    /// past only moves the object when its latest arrival is later than this.
    /// </summary>
    private double maxWaypointDate;

    public Vector3 Target { get { return prevTargetPos; } }
    public Vector3 LastTarget {
        get {
            var last = nextWaypoints.LastOrDefault();

            if (last == null)
                return Vector3.zero;

            return last.Target;
        }
    }

    public double LastTargetArrivalTime {
        get {
            var last = nextWaypoints.LastOrDefault();

            if (last == null)
                return Root.I.Backend.ServerTime + 0.01;

            return last.ArrivalTime;
        }
    }
    public bool IsPlaying { get { return currentTarget != null; } }
    public void Update()
    {
        if (currentTarget != null)
        {
            // InterpolatePosition returns Target itself once the move's end time has passed, which
            // lets the exact Equals check below succeed.
            var pos = currentTarget.InterpolatePosition();
            transform.position = pos;
            this.prevTargetPos = currentTarget.Target;
            if (pos.Equals(currentTarget.Target))
            {
                prevTarget = currentTarget;
                if (OnWaypointComplete != null)
                {
                    OnWaypointComplete.Invoke();
                }
                // If no queued waypoint is still due, currentTarget stays null and OnComplete
                // fires.
                setTarget();
                if (currentTarget == null && OnComplete != null)
                    OnComplete.Invoke();
            }
        }
    }

    private void setTarget()
    {
        if (this == null)
            return;
        Waypoint oldTarget = currentTarget;
        currentTarget = null;
        var serverTime = Root.I.Backend.ServerTime;
        lock (nextWaypoints)
        {


            if (nextWaypoints.Count > 0)
            {
                // The queue is sorted, so this is the earliest waypoint not yet due. If every
                // waypoint is already due, the method returns with currentTarget left null.
                var curWp = nextWaypoints.FirstOrDefault(a => a.ArrivalTime > serverTime);

                if (curWp == null)
                    return;
                var nextWp = nextWaypoints.FirstOrDefault(a => a.ArrivalTime > curWp.ArrivalTime);
                if (curWp == null)
                {
                    currentTarget = oldTarget;
                    return;
                }

                // A target under one unit from the previous one keeps the previous waypoint, so a
                // duplicate does not restart the move; a finished waypoint is not played again.
                if (oldTarget != this.prevTarget && (curWp == oldTarget || (oldTarget != null && Vector3.Distance(curWp.Target, oldTarget.Target) < 1)))
                {
                    currentTarget = oldTarget;
                    return;
                }

                // The new move begins at the object's present position. Its last position is the
                // old target's start point when there is an old target.
                var prevWaypointTarget = transform.position;

                if (oldTarget != null)
                    prevWaypointTarget = oldTarget.StartPosition;
                var nextWaypointTarget = curWp.Target;

                if (nextWp != null)
                {
                    nextWaypointTarget = nextWp.Target;
                }

                

                curWp.Start(prevWaypointTarget, transform.position, nextWaypointTarget);
                currentTarget = curWp;
            }
        }
    }

    public void Flush()
    {
        lock (nextWaypoints)
        {
            nextWaypoints = new List<Waypoint>();
        }
    }
        

    public void Stop() {
        nextWaypoints= new List<Waypoint>();
        currentTarget = null;
    }
    /// <summary>
    /// Max throws InvalidOperationException on an empty array. Example: with server time 100,
    /// arrivals 90 and 95, and a previous maximum of 80, no waypoint is still due and 95 is newer,
    /// so the object jumps to the array's last target and nothing is queued. If either test fails,
    /// the batch is queued.
    /// </summary>
    public void AddWaypoits(Waypoint[] waypoints)
    {
        if (this == null)
            return;
        var now = Root.I.Backend.ServerTime;

        var newMaxDate = waypoints.Max(a => a.ArrivalTime);
        if (!waypoints.Any(a => a.ArrivalTime > now) && newMaxDate > maxWaypointDate)
        {
            var lastWaypoint = waypoints.Last();
            transform.position = lastWaypoint.Target;
            maxWaypointDate = newMaxDate;

            return;
        }

        maxWaypointDate = newMaxDate;

        lock (nextWaypoints)
        {
            foreach (var waypoint in waypoints)
                this.nextWaypoints.Add(waypoint);

            // Sorting again after the append keeps the queue in arrival order, which setTarget,
            // LastTarget and SetPosition rely on.
            var sorted = nextWaypoints.OrderBy(a => a.ArrivalTime).ToList();
            nextWaypoints.Clear();
            nextWaypoints.AddRange(sorted);
        }
        setTarget();

        if (OnAddPath != null)
            OnAddPath.Invoke();
    }

    /// <summary>
    /// Places the object by server time. If one waypoint is already due and a later one is not, the
    /// later one is started across the interval between their two arrival times. If none is
    /// pending, the object jumps to the final target. If none is due yet, nothing changes.
    /// </summary>
    public void SetPosition()
    {
        lock (nextWaypoints)
        {
            var now = Root.I.Backend.ServerTime;
            var sorted = nextWaypoints.OrderBy(a => a.ArrivalTime).ToList();
            nextWaypoints.Clear();
            nextWaypoints.AddRange(sorted);
            var lastWaypoint = nextWaypoints.LastOrDefault(a => a.ArrivalTime < now);
            var nextWaypoint = nextWaypoints.FirstOrDefault(a => a.ArrivalTime >= now);
            Waypoint prevWaypoint = null;
            if (nextWaypoint != null)
            {
                if (lastWaypoint != null)
                {
                    if (prevWaypoint != null)
                        nextWaypoint.Start(lastWaypoint, prevWaypoint);
                    else
                        nextWaypoint.Start(lastWaypoint, nextWaypoint);

                    currentTarget = nextWaypoint;
                }
            }
            else
            {
                lastWaypoint = nextWaypoints.LastOrDefault();
                if (lastWaypoint != null)
                {
                    transform.position = lastWaypoint.Target;
                }
            }
        }
    }

    /// <summary>
    /// Samples about one point per world unit from the current position through each waypoint not
    /// yet due. Example: a 2.5-unit segment gives 3 steps, at fractions 0, 1/3 and 2/3. Each target
    /// becomes the first point of the next segment, so the final target is left out and a
    /// zero-length segment adds nothing.
    /// </summary>
    public Point[] BuildInterpolaredPath()
    {
        var result = new List<Point>();

        var nextWps = nextWaypoints.Where(a => a.ArrivalTime >= Root.I.Backend.ServerTime).ToArray();
        var lastPosition = transform.position;
        foreach (var nextWp in nextWps)
        {
            var targetWp = nextWp.Target;
            var steps = Mathf.CeilToInt(Vector3.Distance(targetWp, lastPosition));
            for (float i = 0; i < steps; i++)
            {
                result.Add(new Point(Vector3.Lerp(lastPosition, targetWp, i / steps)));
            }
            lastPosition = targetWp;
        }
        return result.ToArray();
    }

}
