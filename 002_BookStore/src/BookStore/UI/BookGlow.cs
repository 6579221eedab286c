/*
 * Highlight effect for a book tile: a pulsing glow image, an optional present image and a particle
 * system created from a prefab. StartAll and StopAll turn both effects on and off, and the Pause
 * setter suspends and resumes them without changing the running state. The glow repeats by
 * restarting itself from its completion callback until StopGlow stops both tweens.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BookStore.UI{
    public class BookGlow : MonoBehaviour {
        public ParticleSystem particlePrefab;
        public Image glowImage;
        public Image presentImage;

        /// <summary>
        /// The particle instance is created on first use under this object and destroyed when
        /// stopped.
        /// </summary>
        ParticleSystem particle;
        /// <summary>
        /// Cached renderers of the current particle instance, cleared whenever a new instance is
        /// created.
        /// </summary>
        Renderer[] renderers;

        /// <summary>
        /// Black marks that the colour has not been read yet; the first StartGlow copies
        /// glowImage's colour in its place.
        /// </summary>
        Color glowColor = Color.black;

        Tween.Base tweenGlow;
        Tween.Base tweenDelay;
        void OnDestroy(){
            StopGlow();
        }

        public void StartAnimatingParticles(){
            if (particlePrefab != null){
                if (particle == null){
                    particle = Instantiate(particlePrefab, this.gameObject.transform, false);
                    renderers = null;
                }
                particle.gameObject.SetActive(true);
                particle.Play(true);
            }
        }

        void StopAnimatingParticles(){
            if (particle != null){
                particle.Stop(true);
                // The destroyed instance then compares equal to null in Unity, so the next start
                // creates a fresh one.
                Destroy(particle.gameObject);
            }
        }

        public void StartGlow(float delay = 1.4f, float time = 1 ){
            if (presentImage != null){
                presentImage.gameObject.SetActive(true);
            }
            if (glowColor == Color.black){
                glowColor = glowImage.color;   
            }
            // A clear colour turns the glow off, although the present image has already been
            // shown.
            if (glowColor == Color.clear){
                return;
            }

            // The delay tween is kept so StopGlow can cancel it before the glow has begun.
            tweenDelay = Tween.Delay(delay, delegate(){
                glowImage.gameObject.SetActive(true);
                tweenGlow = Tween.Value (time, 0).From(0).To(1).OnUpdate (delegate(float f) {
                    // Alpha runs from 0.6 at f=0 to 1.1 at f=1; for example, f=0.4 gives 0.8.
                    glowImage.color = new Color(glowColor.r,glowColor.g,glowColor.b,f/2+0.6f);
                }).PingPong.OnComplete(delegate(){
                    // Each cycle restarts with the same delay but a cycle time of 1, so a custom
                    // time applies only to the first pulse.
                    StartGlow (delay,1);
                }).Start();      
            }).Start();
        }

        public void SetParticleSortingOrder(int order){
            if (particle == null) return;
            // Renderers are cached on first use, and again for each new particle instance.
            if (renderers == null) {
                renderers = particle.GetComponentsInChildren<Renderer> ();                
            }
            for (int i = 0; i < renderers.Length; i++) {
                renderers [i].sortingOrder = order;
            }

        }
        void StopGlow(){
            if(tweenDelay != null)
            {
                tweenDelay.Stop();
                tweenDelay = null;
            }
            if (tweenGlow != null)
            {
                tweenGlow.Stop();
                tweenGlow = null;
            }
            if (presentImage != null){
                presentImage.gameObject.SetActive(false);
            }
            glowImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// isAnimating is true between StartAll and StopAll; isPaused records a pause made by the
        /// Pause setter within that span.
        /// </summary>
        bool isAnimating = false;
        bool isPaused = false;

        public void StartAll(){
            isAnimating = true;
            isPaused = false;
            StartAnimatingParticles();
            StartGlow(0, 1);
        }

        public void StopAll(){
            isAnimating = false;
            isPaused = false;
            StopGlow();
            StopAnimatingParticles();
        }
        public bool Pause{
            set{
                if (value){

                    // Pausing does nothing unless the effect is running and not already paused;
                    // resuming restarts the glow with no delay.
                    if (isAnimating && !isPaused) {
                        StopGlow();
                        StopAnimatingParticles ();
                        isPaused = true;
                    }

                } else {
                    if (isAnimating&&isPaused) {
                        StartAnimatingParticles();
                        StartGlow(0, 1);
                        isPaused = false;
                    }

                }
            }
        }

        public void SetGlowColor(Color color){
            glowColor = color;
        }


     
    }
}
