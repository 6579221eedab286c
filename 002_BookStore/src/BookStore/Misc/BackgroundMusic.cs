/*
 * Plays a looping clip with half-second volume fades. Enabling the component or calling Play fades
 * in, and Stop fades out and then stops the source.
 */
using UnityEngine;

namespace BookStore.Misc {
	public class BackgroundMusic : MonoBehaviour {

		public AudioClip audioClip;
		private AudioSource audioSource;
		private float volume = 0;

		void OnEnable() {
			Play();
		}

		public void Play() {
			// Because of this reset, every fade-in starts from silence, even when the source is
			// already playing.
			volume = 0;
			if (audioSource == null) {
				audioSource = gameObject.AddComponent<AudioSource>();
				audioSource.clip = audioClip;
				audioSource.loop = true;
				audioSource.volume = volume;
				audioSource.playOnAwake = false;
			}
			if (!audioSource.isPlaying) {
				volume = 0;
				audioSource.volume = 0;
				audioSource.Play();
			}

			// Cancels any fade already targeting this component, so a fade-in and a fade-out never
			// run together.
			Tween.Stop(this);
			Tween.Value(0.5f, 0).From(volume).To(1).OnUpdate((f) => {
				volume = f;
				audioSource.volume = f;
			}).Target(this).Start();
		}

		public void Stop() {
			if (audioSource == null) {
				return;
			}
			Tween.Stop(this);
			Tween.Value(0.5f, 0).From(volume).To(0).OnUpdate((f) => {
				volume = f;
				audioSource.volume = f;
			}).Target(this).OnComplete(()=>{
				audioSource.Stop();
			}).Start();
		}

		public void OnDestroy() {
			Tween.Stop(this);
		}
	}
}
