/*
 * Polls, at most once every updateInterval seconds of real time, whether any fleet of the current
 * user is defending, and turns changes of that state into start and stop events. A new start fires
 * only if at least attackInterval seconds have passed since the last start. Both intervals keep
 * their defaults until ServerConfig is ready.
 */
using SimpleJSON;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class AttackAlert : MonoBehaviour {
	private bool lastDefinding;
	private bool attackStarted;
	private bool configLoaded = false;

	[SerializeField] private UnityEvent onAttackStart = new UnityEvent();
	[SerializeField] private UnityEvent onAttackStop = new UnityEvent();
	
	private float updateInterval = 2;
	private float attackInterval = 120;

	/// <summary>
	/// float.MinValue lets the first Update run its check and allows the first start at once.
	/// </summary>
	private float lastCheck = float.MinValue;
	private float lastAttack = float.MinValue;
	
	public UnityEvent OnAttackStart {
		get { return onAttackStart; }
	}

	public UnityEvent OnAttackStop {
		get { return onAttackStop; }
	}

	private void Awake () {
		ServerConfig.OnReady(() => {
			// The callback can run after the component has been destroyed, so Unity's null
			// comparison guards the writes.
			if(this != null) {
				updateInterval = ServerConfig.ATTACK_ALERT_UPDATE_INTERVAL;
				attackInterval = ServerConfig.ATTACK_ALERT_ATTACK_INTERVAL;
			}
		});
	}

	public void Update () {
		if(lastCheck > (Time.realtimeSinceStartup - updateInterval)) {
			return;
		}
		lastCheck = Time.realtimeSinceStartup;
		
		var userid = Root.I.UserId;
		if(userid <= 0) {
			return;
		}
		bool definding = Root.I.Game.FleetManager.Fleets.Any(a => a.UserId == userid && a.Defending);
		
		if(definding != lastDefinding) {
			// Stop fires as soon as defending ends, whatever the interval.
			if(attackStarted && !definding) {
				onAttackStop.Invoke();
				attackStarted = false;
			}
			
			// Example: attackInterval 120 and a start at t=10. Defending ends at 50 and begins
			// again at 100, which is less than 130, so nothing fires, and another start needs
			// defending to end and begin again.
			if(!attackStarted && definding && lastAttack < (Time.realtimeSinceStartup - attackInterval)) {
				onAttackStart.Invoke();
				attackStarted = true;
				lastAttack = Time.realtimeSinceStartup;
			}
		}
		lastDefinding = definding;
	}
}
