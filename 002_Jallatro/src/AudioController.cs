/*
 * Plays clips through one AudioSource, fetched in Start; each call swaps the source's clip,
 * cutting off any clip already playing.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioController : MonoBehaviour
{
	public AudioClip[] strikeClips;
	public AudioClip[] damagedClips;
	public AudioClip[] killedClip;
	public AudioSource source;

	// Use this for initialization
	void Start()
	{
		source = GetComponent<AudioSource>();
	}

	public void PlayRandomStrikeClip()
	{
		PlayRandomAudioClip(strikeClips);
	}


	public void PlayRandomAudioClip(AudioClip[] clips)
	{
		if (clips == null || clips.Length == 0) return;

		// The int overload excludes the maximum, so three clips give index 0, 1 or 2.
		int random = Random.Range(0, clips.Length);

		source.clip = clips[random];

		source.Play();
	}

	public void PlayClip(AudioClip clip)
	{
		source.clip = clip;

		source.Play();
	}
}
