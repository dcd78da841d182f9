/*
 * Plays named sound effects and loops from one persistent object. A clip name is looked up in the
 * audio config's clips map, loaded once from the Sounds resource folder and cached, then played on
 * a new AudioSource component added to this GameObject. Every source created is tracked in
 * m_activeSources so that mute changes and StopAllLoops can reach it. One-shot sources are
 * destroyed after the clip length, which leaves null entries that cleanActiveSources removes
 * before each play. Initialize, which Awake calls, must run before any play because CacheClip
 * reads m_config; the mute flag is kept in local storage and read back there.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using Jallatro.Data.Config;
using Jallatro.Constants;

public class UltraSoundManager : MonoBehaviourSingleton<UltraSoundManager> 
{
	/// <summary>
	/// A config value equal to this marks a clip as turned off, and CacheClip then returns null for
	/// it without loading anything or logging a warning.
	/// </summary>
	private const string DISABLED = "disabled";

	private AudioConfig m_config;
	private bool m_initialized = false;

	private bool m_isMuted = false;
	public bool isMuted {
		get { return m_isMuted; }
	}

	/// <summary>
	/// Keyed by the config clip name, not by the resource path. An entry is added only after a
	/// successful load, so a clip that fails to load is tried again, with a new warning, on every
	/// request.
	/// </summary>
	private Dictionary<string, AudioClip> m_audioClipsCache = new Dictionary<string, AudioClip>();
	/// <summary>
	/// Holds every source PlayClip creates. An entry compares as null once its one-shot source is
	/// destroyed, and is removed only by cleanActiveSources or StopAllLoops.
	/// </summary>
	private List<AudioSource> m_activeSources = new List<AudioSource>();

	//================================================================================
	// Initialization
	//================================================================================
	void Awake() {
		DontDestroyOnLoad(gameObject);

		Initialize();
	}

	public void Initialize() {
		// The guard makes repeated calls do nothing, so the config and the mute flag are read once
		// per instance.
		if(!m_initialized) {
			m_config = MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<AudioConfig>("config", "audio");

			// Defaults to unmuted when nothing is stored yet.
			m_isMuted = LocalStorage.Get(LocalStorageConstants.MUTED, false);

			m_initialized = true;
		}
	}

	//================================================================================
	// Core
	//================================================================================
	public AudioClip CacheAudioClip(AudioClipName audioClipName) {
		return CacheClip(audioClipName.ToString());
	}

	public AudioClip CacheClip(string clipName) {
		AudioClip audioClip = null;

		// A null or empty name returns null without touching the cache or the config.
		if(!string.IsNullOrEmpty(clipName)) {
			m_audioClipsCache.TryGetValue(clipName, out audioClip);
			// A destroyed clip also compares as null in Unity, so a stale cache entry falls
			// through to here and the clip is loaded again.
			if(audioClip == null) {
				string sound = null;
				// Needs Initialize to have set m_config first.
				m_config.clips.TryGetValue(clipName, out sound);
				if(!string.IsNullOrEmpty(sound)) {
					// A disabled entry gives null silently, unlike a missing entry or a failed
					// load, which both log a warning.
					if(sound != DISABLED) {
						// Config values are paths under a Sounds folder; for example a value of
						// ui/click loads Sounds/ui/click.
						string resourcePath = "Sounds/" + sound;
						audioClip = UltraAssetManager.Load(resourcePath) as AudioClip;
						if(audioClip != null) {
							// A key can still hold a destroyed clip, and Dictionary.Add throws on
							// a duplicate key, so the old entry is removed first.
							if(m_audioClipsCache.ContainsKey(clipName)) {
								m_audioClipsCache.Remove(clipName);
							}
							
							m_audioClipsCache.Add(clipName, audioClip);
						} else {
							Debug.LogWarning("Could not load clip " + resourcePath);
						}
					}
				} else {
					Debug.LogWarning("Could not find config entry for "+ clipName);
				}
			}
		}

		return audioClip;
	}

	public void PlayClip(string clipName, bool loop = false) {
		// Pruning destroyed sources first means GetClipPlaying never reads the clip of a destroyed
		// component.
		cleanActiveSources();

		AudioClip audioClip = CacheClip(clipName);
		if(audioClip != null) {
			AudioSource audioSource = GetClipPlaying(clipName);
			// A looping request reuses an existing looping source for the same clip and restarts
			// it instead of stacking a second copy. Every other request gets its own source, so
			// one-shots can overlap.
			if(audioSource == null || !loop || !audioSource.loop) {
				audioSource = gameObject.AddComponent<AudioSource>();
				audioSource.loop = loop;
				audioSource.clip = audioClip;
				// New sources take the current mute state.
				audioSource.mute = m_isMuted;
				m_activeSources.Add(audioSource);
			} 

			audioSource.Play();

			if(!loop) {
				// Only the component is destroyed, after the clip length in seconds; its list
				// entry stays until the next cleanActiveSources.
				GameObject.Destroy(audioSource, audioClip.length);
			}
		}
	}

	/// <summary>
	/// Matches by clip identity through the cache, so it finds only clips loaded by CacheClip. It
	/// returns the first match in insertion order, or null, and does not check whether that source
	/// is still playing.
	/// </summary>
	public AudioSource GetClipPlaying(string clipName) {
		AudioClip audioClip = null;
		m_audioClipsCache.TryGetValue(clipName, out audioClip);
		foreach(AudioSource source in m_activeSources) {
			if(audioClip != null && source.clip == audioClip) {
				return source;
			}
		}

		return null;
	}

	public void PlayClip(AudioClipName audioClipName, bool loop = false) {
		PlayClip(audioClipName.ToString(), loop);
	}

	public void PlayRandomClip(string[] clipNames) {
		// The integer Range excludes its upper bound, so the index runs from 0 to Length-1; an
		// empty array makes the indexing throw.
		int randomIndex = UnityEngine.Random.Range(0, clipNames.Length);
		PlayClip(clipNames[randomIndex], false);
	}

	//================================================================================
	// Mute
	//================================================================================
	public void MuteAll() {
		foreach(AudioSource source in m_activeSources) {
			if(source != null) {
				source.mute = true;
			}
		}

		m_isMuted = true;

		LocalStorage.Set(LocalStorageConstants.MUTED, true, true);
	}

	public void UnMuteAll() {
		foreach(AudioSource source in m_activeSources) {
			if(source != null) {
				source.mute = false;
			}
		}

		m_isMuted = false;

		LocalStorage.Set(LocalStorageConstants.MUTED, false, true);
	}

	//================================================================================
	// Utility
	//================================================================================
	public void StopAllLoops() {
		// Sources are collected first and removed afterwards, because removing from
		// m_activeSources inside its own foreach would throw.
		List<AudioSource> sourcesToStop = new List<AudioSource>();

		foreach(AudioSource source in m_activeSources) {
			if(source != null && source.loop) {
				sourcesToStop.Add(source);
			}
		}

		foreach(AudioSource sourceToStop in sourcesToStop) {
			// Destroying the component stops the loop; non-looping sources are left to their timed
			// destruction.
			Destroy(sourceToStop);
			m_activeSources.Remove(sourceToStop);
		}
	}

	/// <summary>
	/// Runs at the start of every PlayClip and uses the same two-pass removal as StopAllLoops.
	/// </summary>
	private void cleanActiveSources() {
		List<AudioSource> sourcesToClean = new List<AudioSource>();

		foreach(AudioSource source in m_activeSources) {
			if(source == null) {
				sourcesToClean.Add(source);
			}
		}

		foreach(AudioSource sourceToClean in sourcesToClean) {
			Destroy(sourceToClean);
			m_activeSources.Remove(sourceToClean);
		}
	}
}
