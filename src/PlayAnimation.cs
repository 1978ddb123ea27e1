using UnityEngine;

/// <summary>
/// Spielt eine Animation vorwärts oder rückwärts ab
/// </summary>
class PlayAnimation : MonoBehaviour 
{
	/// <summary>
	/// Die Animation, die abgespielt wird
	/// </summary>
	public Animation Animation;
	
	/// <summary>
	/// Spielt die Animation mit Standard Geschwindigkeit ab
	/// </summary>
	public void Play()
	{
		if (this.Animation != null && this.Animation.clip != null)
		{
			// Only the default clip's state is changed, and Play() plays that same clip.
			this.Animation[this.Animation.clip.name].speed = 1;
			this.Animation.Play ();
		}
	}

	/// <summary>
	/// Spielt die Animation rückwerts ab
	/// </summary>
	public void PlayReverse()
	{
		if (this.Animation != null && this.Animation.clip != null)
		{
			// A speed of -1 plays the clip backwards at normal rate.
			this.Animation[this.Animation.clip.name].speed = - 1;
			this.Animation.Play ();
		}
	}
}
