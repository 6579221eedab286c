/*
 * Animates a popup in and out. Show activates the object, fades fadeScreen up and slides content
 * from hidePosition to showPosition; Hide fades and slides them back, then deactivates the object.
 * The current EventSystem is disabled while the tweens run and re-enabled when they finish, so
 * clicks are ignored mid-animation. The static windowIsActive flag is shared by all popups: Show
 * sets it and the end of Hide clears it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BookStore
{
    public class BasePopupM4 : MonoBehaviour
    {
        Vector3 hidePosition = new Vector3(0, -2048, 0);
        Vector3 showPosition = Vector3.zero;
        public CanvasGroup fadeScreen;
        public Transform content;
        public AudioClip popupSound;
        public static bool windowIsActive = false;
        /// <summary>
        /// Called once at the end of the next Hide, after onComplete, and then cleared, so a
        /// handler set before one Hide does not fire on later ones.
        /// </summary>
        public System.Action onClose;

        public void Show()
        {
            Show(null);
        }

        public void Hide()
        {
            Hide(()=> { });
        }

        EventSystem eventSystem;

        public virtual void Show( Action onComplete)
        {
            windowIsActive = true;
            if (eventSystem == null)
                eventSystem = EventSystem.current;
            if (eventSystem != null)
                eventSystem.enabled = false;

            // Only a hidden popup is reset to the off-screen position and zero alpha; if it is
            // already active, the fade starts from its current alpha.
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
                content.transform.localPosition = hidePosition;
                fadeScreen.alpha = 0;
            }
            transform.SetAsLastSibling();

            Tween.Stop(content, "popup");
            Tween.Value(0.3f, 0f)
                .From(fadeScreen.alpha)
                .To(1)
                .OnUpdate(f => fadeScreen.alpha = f)
                .Target(content)
                .Tags("popup")
                .Start();

            Tween.Move(content, 0.3f, 0.1f)
                .To(showPosition)
                .OnComplete(() => {
                    if (eventSystem != null)
                        eventSystem.enabled = true;
                    if (onComplete != null)
                        onComplete();
                })
                .Tags("popup")
                .Start();
        }

        public virtual void Hide( Action onComplete)
        {
            // Does nothing on an inactive popup, so neither onComplete nor onClose is called then.
            if (!gameObject.activeSelf) return;
            if (eventSystem == null)
                eventSystem = EventSystem.current;
            if (eventSystem != null)
                eventSystem.enabled = false;

            Tween.Stop(content, "popup");
            Tween.Value(0.3f, 0.1f)
                .From(fadeScreen.alpha)
                .To(0)
                .OnUpdate(f => fadeScreen.alpha = f)
                .OnComplete(() => {
                    gameObject.SetActive(false);

                    if (eventSystem != null)
                    {
                        eventSystem.enabled = true;
                        // The cached EventSystem is dropped, so the next Show looks up
                        // EventSystem.current again.
                        eventSystem = null;
                    }
                    if (onComplete != null)
                        onComplete();
                    if (onClose != null)
                        onClose();
                    onClose = null;
                    windowIsActive = false;
                })
                .Target(content)
                .Tags("popup")
                .Start();

            Tween.Move(content, 0.3f, 0)
                .To(hidePosition)
                .Tags("popup")
                .Start();
        }
    }        
}
