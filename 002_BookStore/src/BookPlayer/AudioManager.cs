/*
 * Keeps per-tag audio on/off switches plus the sound-effect and music volumes, and plays one-shot
 * clips on temporary AudioSource components. Initialize needs player assigned first: it clears the
 * switches and the onChange listeners, then loads both volumes from the store binding, firing
 * onAudioVolumeChange for each one that differs. Set persists each switch through player.settings,
 * and RemoveAll stops the sound-shot delays and destroys every AudioSource on the object.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace BookPlayer
{
	public class AudioManager : MonoBehaviour
	{
		[NonSerialized]
		public Player player;

		/// <summary>
		/// Switch states keyed by trimmed lower-case tag; a tag with no entry counts as on.
		/// </summary>
		Dictionary<string, bool> state;

		public event Action<string, bool> onChange;
		float soundfxVolume = 1f;
		float musicVolume = 1f;

		public event Action onAudioVolumeChange;

		public float SoundFXVolume
		{
			get { return soundfxVolume; }
			set 
			{
				if (soundfxVolume != value)
				{
					soundfxVolume = value;
					if (this.onAudioVolumeChange != null)
					{
						this.onAudioVolumeChange();
					}
				}
			}
		}

		public float MusicVolume
		{
			get { return musicVolume; }
			set 
			{ 
				if (musicVolume != value)
				{
					musicVolume = value;
					if (this.onAudioVolumeChange != null)
					{
						this.onAudioVolumeChange();
					}
				}
			}
		}

		/// <summary>
		/// Only the exact tag "music" uses the music volume; every other tag, null included, gets
		/// the sound-effect volume.
		/// </summary>
		public float VolumeByTag(string tag)
		{
			return tag == "music" ? MusicVolume : SoundFXVolume;
		}

		public void Initialize()
		{
			state = new Dictionary<string, bool>();
			onChange = null;

			// get defaults from profile
			SoundFXVolume = player.playerStoreBinding.SoundFXVolume;
			MusicVolume = player.playerStoreBinding.MusicVolume;
		}

		public void RemoveAll()
		{
			Tween.Stop("audio-manager-sound-shots");
			var audioSources = GetComponents<AudioSource>();
			foreach (var audioSource in audioSources)
			{
				audioSource.clip = null;
				UnityEngine.Object.Destroy(audioSource);
			}
		}

		public void RemoveEvents()
		{
			onChange = null;
		}

		public bool Get(string tag)
		{
			if (string.IsNullOrEmpty(tag))
			{
				return true;
			}

			bool value = true;
			if (!this.state.TryGetValue(tag.Trim().ToLower(), out value))
			{
				return true;
			}
			return value;
		}

		/// <summary>
		/// Repeating the current value, or turning on a tag never set, returns early. Turning
		/// narration or tips on recurses once to turn the other off, and that call ends there.
		/// </summary>
		public void Set(string tag, bool value)
		{
			if (string.IsNullOrEmpty(tag) || Get(tag) == value)
			{
				return;
			}

			// Stored under the key Get looks up.
			state[tag.Trim().ToLower()] = value;
			player.settings.Set("audio-manager-tag-" + tag, value);

			if (this.onChange != null)
			{
				this.onChange(tag, value);
			}

			if (tag == "narration" && value)
			{
				Set("tips", !value);
			}
			if (tag == "tips" && value)
			{
				Set("narration", !value);
			}
		}

		public AudioSource PlaySoundShot(AudioClip audioClip, float volume = 1f, System.Action onComplete = null)
		{
			if (audioClip != null)
			{
				var audioSource = gameObject.AddComponent<AudioSource>();
				audioSource.clip = audioClip;
				// The clip's volume is scaled by the sound-effect volume once, when it starts.
				audioSource.volume = volume * SoundFXVolume;
				audioSource.Play();

				Tween.Delay(audioClip.length, () =>
				{
					if (onComplete != null)
					{
						onComplete();
					}
					UnityEngine.Object.Destroy(audioSource);

				}).Target(audioSource).Tags("audio-manager-sound-shots").Start();

				return audioSource;
			}

			return null;
		}
	}
}
