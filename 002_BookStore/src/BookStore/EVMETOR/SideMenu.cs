/*
 * Drives the side menu. It loads the saved avatar image into a RawImage when the menu starts and
 * asks for the parent gate before the settings toggle turns on. It also plays short scale bounces
 * on the liked and shelf icons. The menu owns the avatar texture it shows and destroys it when the
 * avatar is replaced or the menu is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using BookStore.Structure;

namespace BookStore.EVMETOR
{
    public class SideMenu : MonoBehaviour
    {
        public RawImage avatar;
        public Toggle toogleSettings;


        public RectTransform rectLike;
        public RectTransform rectShelf;

        // Use this for initialization
        void Start()
        {
            SetAvatar(UserPreferences.instance.Avatar);
        }

   

        public void SetAvatar(string avatarName)
        {
            // The name is saved to preferences before loading, so it is stored even if the image
            // load never completes.
            UserPreferences.instance.Avatar = avatarName;
            AssetsManager.instance.Load(avatarName, 1, (Texture2D texture) =>
            {
                // The old texture is destroyed before the new one is assigned, so only the shown
                // avatar texture stays alive.
                if (avatar.texture != null)
                {
                    Destroy(avatar.texture);
                    avatar.texture = null;
                }
                avatar.texture = texture;
            }, false);
        }

        public void BtnSettingsClicked()
        {
            // Only turning settings on is gated; a toggle already on returns, and it stays off
            // unless the gate passes.
            if (toogleSettings.isOn) { return; }
            WindowsController.ShowParenGate((bool res) =>
            {
                if (res) toogleSettings.isOn = true;
            });
        }

        public void AnimateLiked()
        {
            Animate(rectLike.gameObject);
        }

        public void AnimateShelf()
        {
            // The shelf bounce starts after a 0.5 second delay; the liked bounce starts at once.
            Tween.Delay(0.5f, () =>
            {
                Animate(rectShelf.gameObject);
            }).Start();
        }

        /// <summary>
        /// Four chained 0.1 second scale tweens, each started in the previous one's completion,
        /// take the object to 1.5, back to 1, to 1.2, and back to 1. That is about a 0.4 second
        /// bounce ending at normal scale.
        /// </summary>
        void Animate(GameObject obj)
        {
            Tween.Scale(obj, 0.1f).To(new Vector3(1.5f, 1.5f, 1f)).OnComplete(() =>
            {
                Tween.Scale(obj, 0.1f).To(new Vector3(1, 1, 1f)).OnComplete(() =>
                {
                    Tween.Scale(obj, 0.1f).To(new Vector3(1.2f, 1.2f, 1f)).OnComplete(() =>
                    {
                        Tween.Scale(obj, 0.1f).To(new Vector3(1f, 1f, 1f)).OnComplete(() =>
                        {
                        }).Start();
                    }).Start();
                }).Start();
            }).Start();
        }

        void OnDestroy()
        {
            // Destroys the last avatar texture, which this menu owns.
            if (avatar.texture != null)
            {
                Destroy(avatar.texture);
                avatar.texture = null;
            }
        }
    }
}
