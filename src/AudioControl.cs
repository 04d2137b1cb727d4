/*
 * Plays, on one AudioSource, every listed clip whose name matches the request; Awake makes the
 * latest instance the static Instance.
 */
using UnityEngine;

public class AudioControl : MonoBehaviour
{
	public static AudioControl Instance;
	public AudioSource _audio;
	public AudioClip[] clips;

	void Awake ()
	{
		Instance = this;
	}

	public void OpenSound (string name)
	{
		foreach (AudioClip clip in clips) {
			if (clip.name == name) {
				_audio.PlayOneShot (clip);
			}
		}
	}
}
