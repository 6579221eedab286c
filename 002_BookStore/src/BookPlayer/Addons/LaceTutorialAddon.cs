/*
 * Hooks a tap handler onto a HUD node and, when tapped, replaces the current book or AR content
 * with a full-screen tutorial window that holds a 3D viewer. SceneInitialize stores the content
 * scene and player, shows the boot or ship model according to the scene's "name" data, and
 * attaches a PointerClick listener to each HUD child named InstructionOpen. Open picks the texture
 * that matches the visible page node, fades to black, saves or unloads the current content, then
 * shows the window and runs the narrated Tutorial coroutine. Close reverses this: it restores
 * ambient light, stops the coroutines, hides the window, and then either returns to the saved
 * scene or resumes AR. FadeScreenTo links screen alpha to audio volume, so a black screen is
 * silent.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BookPlayer.Addons
{
    public class LaceTutorialAddon : BaseAddon
    {
        /// <summary>
        /// Exact name of the HUD node that opens the tutorial. SceneInitialize compares it against
        /// every child of the HUD scene.
        /// </summary>
        private const string OBJECT_NAME = "InstructionOpen";

        public LaceTutorial.ThreeDViewerAnimation animator;
        public LaceTutorial.ThreeDViewer viewer;
        public GameObject window;
        public CanvasGroup fadeScreen;
        public Material bootMaterial;
        public Material shipMaterial;
        public Texture2D[] bootTextures;
        public Texture2D[] shipTextures;
        public AudioSource audioSource;
        public AudioClip stepsAudio;
        public AudioClip forwardAudio;
        public AudioClip backwardAudio;
        public AudioClip lookAudio;
        public Transform forwardButton;
        public Transform backwardButton;
        public GameObject bootGo;
        public GameObject shipGo;

        /// <summary>
        /// The content scene passed to SceneInitialize, not the HUD scene. Open searches its
        /// children for the visible page node.
        /// </summary>
        private Scene scene;
        private Player player;
        /// <summary>
        /// Captured in Open before ambient light is forced to white, and written back in Close.
        /// </summary>
        private Color ambientLight;
        /// <summary>
        /// Non-null only when Open ran without AR. Close uses it to choose between switching back
        /// to this scene and resuming AR.
        /// </summary>
        private Scene savedScene;

        public override void SceneInitialize(Scene scene)
        {
            this.player = scene.player;
            this.scene = scene;

            string sceneName = scene.data.Get<string>("name");

            // Exactly one model is active when the name matches "AR_Boot" or "AR_Ship". Any other
            // name leaves both models hidden.
            bootGo.SetActive(sceneName == "AR_Boot");
            shipGo.SetActive(sceneName == "AR_Ship");

            // Reassigns only the parameter. this.scene already holds the content scene, so the
            // loop below walks the HUD scene instead.
            scene = scene.player.project.hudScene;

            if (scene != null)
            {
                var enumerator = scene.ChildrenEnumerator();
                while (enumerator.MoveNext())
                {
                    var node = (Node)enumerator.Current;

                    if (node.name == OBJECT_NAME && node.meshComponent != null)
                    {
                        node.meshComponent.ColliderReferenceCount++;

                        // Reuses an EventTrigger that is already on the node, or adds one.
                        var eventTrigger = node.gameObject.GetComponent<EventTrigger>();

                        if (eventTrigger == null)
                            eventTrigger = node.gameObject.AddComponent<EventTrigger>();

                        // Only the first PointerClick entry is used.
                        var eventEntry = eventTrigger.triggers
                            .Find(t => t.eventID == EventTriggerType.PointerClick);

                        if (eventEntry == null)
                        {
                            eventEntry = new EventTrigger.Entry();
                            eventEntry.eventID = EventTriggerType.PointerClick;
                            eventEntry.callback = new EventTrigger.TriggerEvent();
                            eventEntry.callback.AddListener(TapEvent);
                            eventTrigger.triggers.Add(eventEntry);
                        }
                        else
                        {
                            // Removing the listener before adding it keeps TapEvent registered
                            // once when SceneInitialize runs again for the same node, so one tap
                            // never opens the tutorial twice.
                            eventEntry.callback.RemoveListener(TapEvent);
                            eventEntry.callback.AddListener(TapEvent);
                        }
                    }
                }
            }
        }

        private void TapEvent(BaseEventData baseEventData)
        {
            Open();
        }

        public void Open()
        {
            var enumerator = scene.ChildrenEnumerator();
            while (enumerator.MoveNext())
            {
                var node = (Node)enumerator.Current;

                // Only names of exactly five characters qualify, such as "boot3". The texture with
                // the same name becomes the material's main texture.
                if (node.name.Length != 5)
                    continue;

                // The first visible node above 0.5 opacity ends the whole search, even when no
                // texture name matches. In that case the material keeps its previous texture.
                if (node.name.StartsWith("boot") && node.Visible && node.Opacity > 0.5f)
                {
                    foreach (var tex in bootTextures)
                    {
                        if (tex.name == node.name)
                        {
                            bootMaterial.mainTexture = tex;
                            break;
                        }
                    }

                    break;
                }

                if (node.name.StartsWith("ship") && node.Visible && node.Opacity > 0.5f)
                {
                    foreach (var tex in shipTextures)
                    {
                        if (tex.name == node.name)
                        {
                            shipMaterial.mainTexture = tex;
                            break;
                        }
                    }

                    break;
                }
            }

            // The content swap runs only after the overlay is fully opaque, which also brings the
            // audio volume to 0.
            FadeScreenTo(1.0f, () =>
            {
                ambientLight = RenderSettings.ambientLight;
                RenderSettings.ambientLight = new Color(1.0f, 1.0f, 1.0f);

                // In AR the session is unloaded and nothing is saved. Otherwise the current scene
                // is kept so Close can switch back to it.
                if (player.augmentedReality != null)
                {
                    player.augmentedReality.Unload();
                    savedScene = null;
                }
                else
                    savedScene = player.GetCurrentScene();

                // The window and the narration start only in UnloadScene's callback, after which
                // the screen fades back in.
                player.UnloadScene(() =>
                {
                    window.SetActive(true);
                    FadeScreenTo(0.0f);
                    StartCoroutine(Tutorial());
                });
            });
        }

        public void Close()
        {
            FadeScreenTo(1.0f, () =>
            {
                RenderSettings.ambientLight = this.ambientLight;

                // Ends the Tutorial sequence wherever it is, including partway through a clip
                // wait.
                StopAllCoroutines();

                window.SetActive(false);

                if (savedScene != null)
                {
                    player.SwitchToScene(savedScene, () =>
                    {
                        savedScene = null;
                        // Clearing savedScene after the switch means the next Close without a new
                        // Open takes the AR branch.
                        FadeScreenTo(0.0f, () => audioSource.Stop());
                    });
                }
                else
                {
                    FadeScreenTo(0.0f, () =>
                    {
                        // AR path: once the screen is visible again, recognition listeners are
                        // told the scene was unloaded and AR is unpaused.
                        if (player.augmentedReality != null)
                        {
                            if (player.augmentedReality.onRecognitionState != null)
                                player.augmentedReality.onRecognitionState(AugmentedReality.RecognitionState.SceneUnloaded);

                            player.augmentedReality.IsPaused = false;
                        }

                        audioSource.Stop();
                    });
                }
            });
        }

        /// <summary>
        /// Fades the overlay from its current alpha to target over 0.5 s and sets volume to 1 −
        /// alpha, so alpha 1 is black and silent. Any fade already running on the overlay is
        /// stopped first, so Close during Open's fade continues from the current alpha. A hidden
        /// overlay is reset to alpha 0 before it is shown, so the fade starts from clear. The
        /// overlay is deactivated when it ends fully transparent.
        /// </summary>
        private void FadeScreenTo(float target, System.Action onComplete = null)
        {
            Tween.Stop(fadeScreen);

            if (!fadeScreen.gameObject.activeSelf)
                fadeScreen.alpha = 0.0f;

            fadeScreen.gameObject.SetActive(true);

            Tween.Value(0.5f, 0.0f)
                .From(fadeScreen.alpha)
                .To(target)
                .OnUpdate((f) =>
                {
                    fadeScreen.alpha = f;
                    audioSource.volume = 1.0f - f;
                })
                .Target(fadeScreen)
                .OnComplete(() =>
                {
                    if (fadeScreen.alpha == 0.0f)
                        fadeScreen.gameObject.SetActive(false);

                    if (onComplete != null)
                        onComplete();
                })
                .Start();
        }

        /// <summary>
        /// Timed narration: it waits 0.5 s, plays the steps clip, and then plays the forward and
        /// backward clips. About 0.2 s before each of those two clips ends, the matching button
        /// starts to pulse. It finishes with the look clip and the viewer's hand demo.
        /// </summary>
        private System.Collections.IEnumerator Tutorial()
        {
            yield return new WaitForSeconds(0.5f);

            audioSource.clip = stepsAudio;
            audioSource.Play();

            yield return new WaitForSeconds(stepsAudio.length);

            audioSource.clip = forwardAudio;
            audioSource.Play();

            yield return new WaitForSeconds(forwardAudio.length - 0.2f);

            int count = 0;
            Tween.Base tween = null;

            // Scales the button to 1.2 and back in a ping-pong loop. OnRepeat counts each repeat
            // and stops the tween on the third. The lambda reads tween, which is already assigned
            // by the time a repeat fires.
            tween = Tween.Scale(forwardButton, 0.3f, 0.0f)
                .To(1.2f, 1.2f)
                .PingPong.Loop.OnRepeat(() =>
                {
                    count += 1;

                    if (count >= 3)
                        tween.Stop();
                })
                .Start();

            yield return new WaitForSeconds(1.5f);

            audioSource.clip = backwardAudio;
            audioSource.Play();

            yield return new WaitForSeconds(backwardAudio.length - 0.2f);

            // Resets the shared counter so the backward button also pulses three times.
            count = 0;
            tween = null;

            tween = Tween.Scale(backwardButton, 0.3f, 0.0f)
                .To(1.2f, 1.2f)
                .PingPong.Loop.OnRepeat(() =>
                {
                    count += 1;

                    if (count >= 3)
                        tween.Stop();
                })
                .Start();

            yield return new WaitForSeconds(1.5f);

            audioSource.clip = lookAudio;
            audioSource.Play();

            yield return new WaitForSeconds(lookAudio.length - 0.2f);

            // Starts the hand-drag demo 0.2 s before the look clip ends. The final 2 s wait lets
            // it play out before the coroutine ends.
            viewer.Tutorial();

            yield return new WaitForSeconds(2.0f);
        }
    }
}
