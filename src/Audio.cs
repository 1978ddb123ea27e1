/*
 * Plays clips one-shot on the AudioSource next to the scene's AudioListener, which is cached once
 * found; if either is missing, nothing plays.
 */
using UnityEngine;

public class Audio
{
	private AudioSource source;

	public void Play(AudioClip clip)
	{
		if(source == null)
		{
			var listener = UnityEngine.Object.FindObjectOfType<AudioListener>();
			if(listener == null) return;
			source = listener.gameObject.GetComponent<AudioSource>();
			if(source == null) return;
		}
		source.PlayOneShot(clip);
	}
}
