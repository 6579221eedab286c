/*
 * Makes the glow image pulse by tweening its alpha between 0 and 1 in a looping ping-pong while
 * enabled. Disabling stops the tween and drops it, so each enable starts exactly one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BookStore
{
    public class SettingsBanner : MonoBehaviour
    {
        public Image glow;
        Tween.Base glowTween;

        void OnEnable()
        {
            glowTween = Tween.Value(6f, 0f)
                .From(0f)
                .To(1f)
                .OnUpdate((f) => glow.color = new Color(1, 1, 1, f))
                .PingPong
                .Loop
                .Start();
        }

        void OnDisable()
        {
            if (glowTween != null)
            {
                glowTween.Stop();
                glowTween = null;
            }
        }
    }
}
