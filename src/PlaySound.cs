/*
 * Plays a random clip from Clips through the game's Audio; empty or unset Clips do nothing.
 */
using UnityEngine;

public class PlaySound : MonoBehaviour {
	
	public AudioClip[] Clips;

	public void Play()
	{
		if(Clips != null && Clips.Length > 0)
		{
			var index = Random.Range(0, Clips.Length);
			Root.I.Game.Audio.Play(Clips[index]);
		}
	}
}
