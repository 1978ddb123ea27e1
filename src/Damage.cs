using UnityEngine;

/// <summary>
/// Damage held until a real-time deadline, then applied to the receiver once.
/// </summary>
public class Damage
{
	private float value =0f;
	private float timeout = 0f;
	private bool applyed=false;
	private BattleItem receiver;

	public Damage (BattleItem receiver, float value, float timeout)
	{
		this.receiver = receiver;
		this.value = value;
		// The deadline is stored as an absolute realtimeSinceStartup value.
		this.timeout = Time.realtimeSinceStartup + timeout;
	}

	public float Value { get { return value; } }

	/// <summary>
	/// Checks if damage expired and apply it.
	/// </summary>
	public bool Check ()
	{
		if (timeout < Time.realtimeSinceStartup) {
			Apply ();
			// damage expired on time
			return true;
		}
		// damage will expired
		return false;
	}

	public void Apply ()
	{
		// Apply can be called many times, but only the first call reaches the receiver.
		if (applyed) {
			// damage alreaday applyed - ignore it
			return;
		}

		applyed = true;
		receiver.ApplyDamage (this);

		// After it is applied, Value reads 0.
		value = 0f;
	}
}
