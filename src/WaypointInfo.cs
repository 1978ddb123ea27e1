/*
 * Fires OnEnter and returns true when the given follower lies within CheckRadius of this object,
 * the boundary included, and only when Check is called.
 */
using UnityEngine;
using UnityEngine.Events;

public class WaypointInfo : MonoBehaviour {


    public UnityEvent OnEnter = new UnityEvent();
    public float CheckRadius = 1;
    public bool Check(PathFollower follower) {
        if (Vector3.Distance(follower.transform.position, transform.position) <= CheckRadius) {
            if (OnEnter!= null)
                OnEnter.Invoke();
            return true;
        }
        return false;
    }

}
