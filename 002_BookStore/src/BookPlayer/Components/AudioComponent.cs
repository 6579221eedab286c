/*
 * Wraps an AudioSource that is added during initialization, loads its clip through the assets
 * manager under a locale-specific key, and routes it to the popup or scene mixer group. Play,
 * Pause, UnPause and Stop drive the source and mirror its state in IsPlaying and IsPaused.
 * Alongside the source's own clock, the component keeps an estimated play time. This estimate
 * advances each frame by unscaled delta time multiplied by pitch, and discounts time the
 * application spent paused. GetTime combines both clocks.
 */
#region

using System.Collections;
using BookPlayer.Actions;
using UnityEngine;

#endregion

namespace BookPlayer.Components
{
    public class AudioComponent : BaseComponent
    {
        public AudioSource audioSource;
        public float volume;
        public float pitch;

        /// <summary>
        /// Estimated playback position in seconds, accumulated from frame deltas.
        /// </summary>
        private float time;
        /// <summary>
        /// Length of the last application pause, subtracted once from a later frame delta.
        /// </summary>
        private float pauseTime;
        private float applicationPausedTime;

        public bool IsPlaying { get; protected set; }
        public bool IsPaused { get; protected set; }

        public override void Initialize()
        {
            volume = data.GetFloat("volume", 1);
            pitch = data.GetFloat("pitch", 1);

            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;

            audioSource.outputAudioMixerGroup = node.scene.type == Scene.Type.Popup ? node.player.popupAudioGroup : node.player.sceneAudioGroup;

            Hashtable locdata;

            // Uses the section keyed by the player's locale, falling back to "default" and then to
            // the whole data table.
            if (data.ContainsKey(node.player.locale))
            {
                locdata = data.Get<Hashtable>(node.player.locale);
            } else
            {
                locdata = data.Get<Hashtable>("default");
            }

            if (locdata == null)
            {
                locdata = data;
            }

            node.player.assetsManager.Register<AudioClip>(this, locdata.Get<string>("key"), audioClip =>
            {
                // A missing clip resets the playback state before the clip is cleared.
                if (audioClip == null)
                {
                    Stop();
                }

                this.audioSource.clip = audioClip;
            });
        }

        /// <summary>
        /// Reads "key" from the top-level data, not from the locale section used in Initialize.
        /// </summary>
        public string GetAudioKey()
        {
            return data.Get<string>("key");
        }

        public override void Reset()
        {
            base.Reset();

            audioSource.Stop();

            // The configured volume is scaled by the audio manager's volume for this component's
            // tag.
            audioSource.volume = volume * node.player.audioManager.VolumeByTag(tag);
            audioSource.pitch = pitch;

            time = 0;
            pauseTime = 0;
            IsPlaying = false;
            IsPaused = false;
        }

        public float GetTime()
        {
            // The result always lies between time minus 0.5 and time. For example, with time at
            // 10, a source time of 9.7 gives 9.7, a source time of 8 gives 9.5, and a source time
            // of 10.3 gives 10.
            return Mathf.Max(Mathf.Min(time, audioSource.time), time - 0.5f);
        }

        public void Play(bool loop)
        {
            Play(loop, volume);
        }

        /// <summary>
        /// The volume argument applies only to this playback; Reset restores the stored volume
        /// field.
        /// </summary>
        public void Play(bool loop, float volume)
        {
            audioSource.Stop();
            audioSource.loop = loop;
            audioSource.time = 0;
            audioSource.volume = volume * node.player.audioManager.VolumeByTag(tag);
            audioSource.Play();
            
            time = 0;
            pauseTime = 0;
            IsPlaying = true;
            IsPaused = false;
        }

        public void Stop()
        {
            if (audioSource != null)
            {
                audioSource.Stop();
            }

            time = 0;
            pauseTime = 0;
            IsPlaying = false;
            IsPaused = false;
        }

        public void Pause()
        {
            audioSource.Pause();
            IsPaused = true;
        }

        public void UnPause()
        {
            audioSource.UnPause();
            IsPaused = false;
        }

        private void Update()
        {
            if (!IsPaused && IsPlaying && audioSource != null)
            {
                // When the source stops on its own, for example when a non-looping clip ends,
                // IsPlaying is cleared.
                if (!audioSource.isPlaying)
                {
                    IsPlaying = false;
                    return;
                }

                float delta = Time.unscaledDeltaTime;

                // Subtracts the pause only from a frame delta at least as long as the pause. For
                // example, a 3 s pause followed by a 3.02 s delta counts 0.02 s. A shorter delta
                // leaves pauseTime pending.
                if (delta >= pauseTime && pauseTime > 0)
                {
                    delta -= pauseTime;
                    pauseTime = 0;
                }

                // Pitch scales the estimate, so at pitch 2 the time advances twice as fast as real
                // time.
                time += delta * audioSource.pitch;
            }
        }

        /// <summary>
        /// Unity calls this when the application pauses and resumes. The measured gap is stored in
        /// pauseTime for Update to discount.
        /// </summary>
        private void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                applicationPausedTime = Time.realtimeSinceStartup;
            } else
            {
                pauseTime = Time.realtimeSinceStartup - applicationPausedTime;
            }
        }
    }
}
