/*
 * Drives the Animator's play_speed parameter through short ramps, so starting, reversing and
 * stopping ease in and out. Each ramp stops the previous one and begins from the last value
 * written, which keeps the speed continuous.
 */
using UnityEngine;

namespace LaceTutorial
{
    /// <summary>
    /// Ramps the animator's play_speed float over 0.5 s; StopForward and StopBackward only stop a
    /// run (or a ramp) toward their own direction.
    /// </summary>
    public class ThreeDViewerAnimation : MonoBehaviour
    {
        public Animator animator;

        private float time;
        private float playSpeed;
        private float targetSpeed;

        public void Play(float speed)
        {
            AnimateSpeedTo(speed);
        }

        public void StopForward()
        {
            // targetSpeed holds the direction of the last request. For example, after Play(-1),
            // StopForward does nothing.
            if (targetSpeed > 0.0f)
                AnimateSpeedTo(0.0f);
        }

        public void StopBackward()
        {
            if (targetSpeed < 0.0f)
                AnimateSpeedTo(0.0f);
        }

        private void AnimateSpeedTo(float value)
        {
            Tween.Stop(this);
            targetSpeed = value;

            Tween.Value(0.5f, 0.0f)
                .From(playSpeed)
                .To(value)
                .OnUpdate((f) =>
                {
                    if (animator != null)
                        animator.SetFloat("play_speed", f);

                    playSpeed = f;
                })
                .Target(this)
                .Start();
        }

        /// <summary>
        /// Stops a running ramp when the component is disabled. playSpeed keeps the last value it
        /// reached.
        /// </summary>
        private void OnDisable()
        {
            Tween.Stop(this);
        }
    }
}
