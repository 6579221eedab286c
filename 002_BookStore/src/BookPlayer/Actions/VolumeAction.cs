/*
 * Fades the volume of another AudioAction, found by its id in the project's references. The fade
 * runs from that action's current volume to a configured target over the action time, and the
 * action completes when the fade ends.
 */
#region

using BookPlayer.Components;
using BookPlayer.Extensions;
using BookPlayer;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace BookPlayer.Actions
{
    public class VolumeAction : BaseAction
    {
        private Tween.Base tween;
        private int soundActionId;
        private float volume;

        public override void Initialize()
        {
            base.Initialize();

            // A negative id, including the default of -1, skips the fade entirely.
            soundActionId = data.Get<int>("action", -1);
            volume = data.GetFloat("volume", 1);
        }

        public override void Start()
        {
            // Drops any fade still running from an earlier Start before beginning a new one.
            StopPlaying();
            
            base.Start();

            if (soundActionId >= 0)
            {
                // The cast yields null for a reference that is not an AudioAction, and in that
                // case no fade is created.
                AudioAction soundAction = project.references[soundActionId] as AudioAction;

                if (soundAction != null)
                {
                    // The fade samples the current volume as its start value, so a volume of 0.8
                    // with a target of 0.2 fades from 0.8 down to 0.2.
                    tween = Tween.Value(time, 0).From(soundAction.Volume).To(volume)
                        .OnUpdate((f) => {
                            soundAction.Volume = f;
                        })
                        .Tags(tweenSceneTag)
                        .Target(soundAction)
                        .OnComplete(() =>
                        {
                            // Clears the field before completing, so a later StopPlaying does not
                            // stop a tween that has already finished.
                            tween = null;
                            Complete();
                        })
                        .Start();

                    // A fade started while the scene is paused is paused at once.
                    if (scene.IsPaused)
                    {
                        tween.Pause();
                    }
                }
            }
        }

        public override void StopPlaying()
        {
            if (tween != null)
            {
                tween.Stop();
                tween = null;
            }
        }
    }
}
