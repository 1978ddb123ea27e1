using UnityEngine;

/// <summary>
/// Richtet das Objekt zur Kamera aus
/// </summary>
public class Billboard : MonoBehaviour {

	/// <summary>
	/// Kamera, zu der ausgerichtet wird
	/// </summary>
	public Camera m_Camera;

	/// <summary>
	/// Nur um die Y-Achse drehen
	/// </summary>
	public bool YOnly;

	/// <summary>
	/// Initialisierung
	/// </summary>
	void Start ()
	{
		if (this.m_Camera == null)
		{
			this.m_Camera = Camera.main;
		}
	}

	/// <summary>
	/// Update
	/// </summary>
	void Update ()
	{
		if (this.YOnly)
		{
			Vector3 lookTarget = this.m_Camera.transform.position;
			// Same height as this object, so the turn is only around the Y axis.
			lookTarget.y = this.transform.position.y;
			this.transform.LookAt(lookTarget);
		}
		else
		{
			// Faces along the camera's forward, not toward its position, so every billboard shares
			// the camera's orientation.
			this.transform.LookAt(this.transform.position + this.m_Camera.transform.rotation * Vector3.forward, this.m_Camera.transform.rotation * Vector3.up);
		}
	}
}
