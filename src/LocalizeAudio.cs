/*
 * On wake, gives an attached AudioSource one clip picked at random from clips, and hands the whole
 * set to an attached PlaySound. Random.Range with int arguments excludes the upper bound, so the
 * index stays below clips.Length.
 */
using UnityEngine;

class LocalizeAudio : MonoBehaviour
{
	[SerializeField]
	private string language;

	[SerializeField]
	private AudioClip[] clips;

	void Awake ()
	{
		AudioSource source = GetComponent<AudioSource> ();
		if (source != null) {
			source.clip = clips [UnityEngine.Random.Range (0, clips.Length)];
		}
		PlaySound playSound = GetComponent<PlaySound> ();
		if (playSound != null) {
			playSound.Clips = clips;
		}
	}
}
