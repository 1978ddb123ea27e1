/*
 * Holds one timed waypoint and moves toward it. A Start overload fixes a real-time window for the
 * move, and InterpolatePosition lerps from the start position to Target across that window,
 * returning Target itself once the window ends.
 */
using UnityEngine;

public class Waypoint {


    public Vector3 Target;
    public double Delay;
    public double ArrivalTime;
    public Vector3 StartPosition { get { return startPosition; } }         
    private float moveBeginTime;
    private float moveEndTime;
    private float moveDuration;
    private Vector3 lastPosition;
    private Vector3 nextPosition;
    private Vector3 startPosition;
    private bool moving;

    public void StartMove(double date) {
        // Example: a date of 100 and a Delay of 2.5 give an ArrivalTime of 102.5.
        ArrivalTime = Delay + date;
    }

    public void Start(Vector3 lastPosition,Vector3 startPosition,Vector3 nextPosition)
    {
        moveBeginTime = Time.realtimeSinceStartup;
        // The window lasts for the server time left until arrival. An arrival already past makes
        // the window end at once, so InterpolatePosition returns Target.
        moveEndTime = (moveBeginTime + (float)(ArrivalTime - Root.I.Backend.ServerTime));
        moveDuration = moveEndTime - moveBeginTime;
        this.lastPosition = lastPosition;
        this.nextPosition = nextPosition;
        this.startPosition = startPosition;            
        this.moving = true;
    }

    public void Start(Waypoint lastWaypoint, Waypoint nextWaypoint)
    {
        moveBeginTime = Root.I.Backend.ToClientTime(lastWaypoint.ArrivalTime);
        moveEndTime = Root.I.Backend.ToClientTime(ArrivalTime);
        moveDuration = moveEndTime - moveBeginTime;
        this.lastPosition = lastWaypoint.Target;
        this.startPosition = lastWaypoint.Target;
        this.nextPosition = nextWaypoint.Target;
        this.moving = true;
    }
    public Vector3 InterpolatePosition()
    {
        if (!moving)
        {
            return Target;
        }
        float curr_time = Time.realtimeSinceStartup;
        if (curr_time > moveEndTime)
        {
            moving = false;
            return Target;
        }
        // Example: begin 10, end 14 and now 12 give 0.5, halfway from the start position to
        // Target. The clamp keeps the fraction between 0 and 1.
        float fraction = Mathf.Min(Mathf.Max((curr_time - moveBeginTime) / moveDuration, 0),1);
        return Vector3.Lerp(startPosition, Target, fraction);
        
    }
}
