/*
 * Flies a projectile from StartPosition to Target over a time proportional to their distance,
 * straight or along a sine arc, then applies Damage once and destroys itself after DieDuration. If
 * Target is gone, it hits at once.
 */
using UnityEngine;

public class Bullet : MonoBehaviour {
	public Vector3 StartPosition;
	public BattleItem Target;
	public Damage Damage;
	public float arc;
	public float DieDuration;
	public float linearspeed = 0.5f;
	public bool Received;

	private float startTime;
	private bool entered = false;

	void Awake () {
		startTime = Time.realtimeSinceStartup;
	}
	void Update () {
		if(Target == null){
			enter();
			return;
		}
		float distance = (Target.transform.position-StartPosition).magnitude;
		float archeight = distance * arc;
		// The distance is recomputed each frame as Target moves, so the flight time tracks it:
		// distance 10 with linearspeed 0.5 gives a 5 second flight.
		float endtime = startTime + distance*linearspeed;
		float t = (Time.realtimeSinceStartup - startTime) / (endtime-startTime);
		if(t < 1){
			if(arc == 0){
				transform.position = Vector3.Lerp(StartPosition,Target.transform.position,t);
			}else{
				Vector3 archpos = Vector3.Lerp(StartPosition,Target.transform.position,t);
				archpos.y += Mathf.Sin(Mathf.PI*t)*archeight;
				transform.position = archpos;
			}
		}else{
			if(!entered)
				enter();
		}
	}

	void enter(){
		// Guard so Damage.Apply and Destroy run only once, whether the bullet arrives or loses its
		// Target.
		if(entered)return;
		entered = true;
		if (Damage != null) {
			Damage.Apply();
		}
		Destroy(gameObject,DieDuration);
	}
}
