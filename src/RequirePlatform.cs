using UnityEngine;

/// <summary>
/// Benötigt Platform 
/// </summary>
class RequirePlatform : MonoBehaviour 
{
	/// <summary>
	/// Plattformen 
	/// </summary>
	public enum Platform
	{
		IOS,
		WebGL,
        Desktop,
        Android,
	};

	/// <summary>
	/// Zu prüfende Plattform 
	/// </summary>
	[SerializeField]
	private Platform platform;

	/// <summary>
	/// Objekt aktivieren, wenn Plattform zutrifft (true) bzw. nicht zutrifft (false)
	/// </summary>
	[SerializeField]
	private bool mode = true;

	/// <summary>
	/// Nach Plattform prüfen
	/// </summary>
	void Awake () 
	{
		// Evaluates as (platform == currentPlatform) == mode. With mode false the object is active
		// only when the platforms differ.
		this.gameObject.SetActive(this.platform == this.currentPlatform == this.mode);
	}

	/// <summary>
	/// Gibt die genutzte Plattform zurück
	/// </summary>
	Platform currentPlatform
	{
        get
        {
            // Always reports Android, so only the Android option matches.
            return Platform.Android;
        }
	}
}
