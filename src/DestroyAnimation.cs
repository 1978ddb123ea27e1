using UnityEngine;

/// <summary>
/// Animation überwachen, um sie zu beenden
/// </summary>
class DestroyAnimation : MonoBehaviour {
	/// <summary>
	/// Gibt an, ob die Animation gerade spielt
	/// </summary>
	bool playing;

	/// <summary>
	/// Die Animationskomponente
	/// </summary>
	Animation animation;

	/// <summary>
	/// Initialisierung
	/// </summary>
	void Start () {
		this.animation = this.GetComponent<Animation>();
	}
	
	/// <summary>
	/// Update
	/// </summary>
	void Update () {
		// Fehlerprüfung: Ist das Animationsobjekt vorhanden?
		if (this.animation == null)
		{
			return;	
		}

		if (this.animation.isPlaying)
		{
			this.playing = true;
		}
		else
		{
			// Wechsel von PLAYING => STOPED => OBJEKT LÖSCHEN
			if (this.playing)
			{
				// Destroys only on a playing-to-stopped change seen across frames, so an animation
				// that never starts keeps the object alive.
				GameObject.Destroy(this.gameObject);
			}

			this.playing = false;
		}
	}
}
