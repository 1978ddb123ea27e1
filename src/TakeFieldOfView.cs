using UnityEngine;

/// <summary>
/// Das Field Of View von einer anderen Kamera übernehmen 
/// </summary>
public class TakeFieldOfView : MonoBehaviour {

	/// <summary>
	/// Kamera, an der gemessen wird
	/// </summary>
	public Camera TargetCamera;

	/// <summary>
	/// Diese Kamera
	/// </summary>
	Camera cam;

	/// <summary>
	/// Letztes Field of View
	/// </summary>
	float fieldOfView = -1;

	float nextSync = -100;

	/// <summary>
	/// Initialisierung 
	/// </summary>
	void Start () 
	{
		this.cam = this.GetComponent<Camera>();
	}

	/// <summary>
	/// Update 
	/// </summary>
	void Update () 
	{
		// Copies at most every 0.075 s and only on change. The starting values -100 and -1 make
		// the first frame copy.
		if (this.nextSync < Time.time && this.cam != null && this.TargetCamera != null && this.fieldOfView != this.TargetCamera.fieldOfView)
		{
			this.fieldOfView = this.TargetCamera.fieldOfView;
			this.cam.fieldOfView = this.fieldOfView;

			this.nextSync = Time.time + 0.075f;
		}
	}
}
