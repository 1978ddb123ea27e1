using UnityEngine;

/// <summary>
/// Benutzerdefinierte FPS anzeigen
/// </summary>
class CustomFps : MonoBehaviour 
{
	
	[SerializeField]
	private int fps;
	[SerializeField]
	private Camera targetCamera;

	/// <summary>
	/// Gibt an, mit welcher Verzögerung der nächste Fake Frame angezeigt wird
	/// </summary>
	private float delay;

	/// <summary>
	/// Der Zeitpunkt, zu dem der nächste Fake-Frame gerendert werden soll
	/// </summary>
	private float nextReneder;

	/// <summary>
	/// Initialisierung
	/// </summary>
	void Awake ()
	{
		// Seconds between renders: fps 20 gives 0.05 s. An fps of 0 gives infinity, so only one
		// render ever happens.
		this.delay = 1f / this.fps;

		if (this.targetCamera != null)
		{
			// Disabled so that only the manual Render call in Update draws this camera.
			this.targetCamera.enabled = false;
		}
	}

	/// <summary>
	/// Update
	/// </summary>
	void Update ()
	{
		// Eigene FPS rendern?
		if (this.targetCamera != null && this.nextReneder < Time.realtimeSinceStartup)
		{
			this.targetCamera.Render();

			this.nextReneder = Time.realtimeSinceStartup + this.delay;
		}
	}
}
