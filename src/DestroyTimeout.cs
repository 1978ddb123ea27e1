using UnityEngine;

/// <summary>
/// Zerstörung am Timout
/// </summary>
class DestroyTimeout : MonoBehaviour 
{
	[SerializeField]
	private float timeout;

	// Use this for initialization
	void Start () 
	{
		// Timeout is in seconds from Start. 0 destroys at the end of this frame.
		GameObject.Destroy(this.gameObject, this.timeout);
	}
}
