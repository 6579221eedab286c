/*
 * A daily-bonus present placed among the books of a shelf grid. OpenPresent claims the bonus
 * through the bonus manager, refreshes the coin balance from the server, and opens the present
 * only if the balance changed; otherwise it shows a wrong-date alert. The pressed flag blocks taps
 * while a claim is pending, and open blocks them after opening. AnimateGift raises and fades the
 * coin label and fades the image, then asks BooksM4 for a filler item in its grid and destroys
 * itself.
 */
using UnityEngine;
using UnityEngine.UI;
using BookStore.EVMETOR;

namespace BookStore{
    public class Gift : MonoBehaviour{

        public Image image;
        public Sprite normalSprite;
        public Sprite openSprite;
        public ParticleSystem[] particles;
        public CanvasGroup canvasGroup;
        public Text coinsText;
        public AudioClip clickSound;
        public AudioClip coinsSound;
        /// <summary>
        /// Overwritten by Create with the bonus amount.
        /// </summary>
        [HideInInspector]
        public int coins = 100;
        
        private bool open;
        private bool pressed;

        public static Gift Create(Gift prefab,int coins){
            Gift gift = Instantiate(prefab);
            gift.coins = coins;
            gift.image.sprite = gift.normalSprite;
            return gift;
        }

        public void OpenPresent()
        {
            // Offline taps only show a connection error; no claim is made.
            if (!EVMETOR.Misc.InternetAvailable()) {
                WindowsController.ShowConnectionError(() => {
                }, () => {
                });
                return;
            }
            if (open || pressed) return;
            this.PlaySound(clickSound);
            pressed = true;
            // The balance is taken before the claim, so the later comparison shows whether the
            // bonus was actually credited.
            int coinsOld = UserPreferences.instance.Coins;
            BookStore.instance.data.bonusManager.UseBonus(BonusManager.BonusType.DailyBonus, (bool res) =>
            {
                NDebug.Log("bonusManager : " + res);
                if (res)
                {
                    BookStore.instance.booksM4View.RefreshCoins(true, () => {
                        // Another tap is taken only once the balance check has run.
                        pressed = false;
                        if (!open)
                        {
                            if (coinsOld != BookStore.instance.data.coinsManager.CurentCoins)
                            {
                                open = true;
                                AnimateGift();
                            }
                            else
                            {
                                WindowsController.instance.alertMeassage.Show(I2.Loc.LocalizationManager.GetTermTranslation("alert_dailybonus_wrongdate_button"), null, I2.Loc.LocalizationManager.GetTermTranslation("alert_dailybonus_wrongdate_description"), I2.Loc.LocalizationManager.GetTermTranslation("alert_dailybonus_wrongdate_title"), null, null, null);
                            }
                        }
                    });
                }
                else
                {
                    WindowsController.ShowConnectionError(() => {
                    }, () => {
                    });
                    // A failed claim releases the lock so the user can tap again.
                    pressed = false;
                }
            });

        }

        void AnimateGift()
        {
            coinsText.text = string.Format("{0}",coins);
            image.sprite = openSprite;
            canvasGroup.gameObject.SetActive(true);
            canvasGroup.transform.localPosition = Vector3.zero;
            // The label rises 200 units over 2.2 seconds, and the coin sound plays half a second
            // after it starts.
            Tween.Base move = Tween.Move(canvasGroup, tweenTime: 2.2f).From(0,0,0).To(0,200,0).OnStart(()=>
            {
                Tween.Delay(0.5f ,()=>
                {
                    this.PlaySound(coinsSound);
                }).Start();
            }).Start();
            Tween.Base scale = Tween.Scale(canvasGroup, tweenTime: 0.85f).From(0.5f, 0.5f, 1f).To(1f, 1f, 0f).Start();
            // Alpha is 1 - f, so this first tween fades the label in over one second before the
            // two fade-outs start.
            Tween.Value(tweenTime: 1f).From(1f).To(0f).OnUpdate((f) =>
            {
                canvasGroup.alpha = 1f - f;
            }).OnComplete(()=>
            {
                Tween.Value(1f, 2.5f).From(1f).To(0f).OnUpdate((f) =>
                {
                    canvasGroup.alpha = f;
                }).OnComplete(()=>
                {

                }).Start();
                // The completion of this image fade ends the effect: it stops the move and scale
                // tweens, then adds the filler and removes the gift.
                Tween.Value(1f, 2.8f).From(1f).To(0f).OnUpdate((f) =>
                {
                    image.color = new Color(1, 1, 1, f);
                }).OnComplete(()=>
                {
                    if(move != null){
					    move.Stop();
					    move = null;
					}
                    if (scale != null)
                    {
                        scale.Stop();
                        scale = null;
                    }
                    // Destroy is deferred to the end of the frame, so the gift still counts among
                    // the grid's children when CreateEmpty checks them.
                    BookStore.instance.booksM4View.CreateEmpty(transform.parent);
                    Destroy(gameObject);
                }).Start();
            }).Start();
            if (particles != null)
            {
                foreach (var p in particles)
                {
                    p.gameObject.SetActive(true);
                    // The particles play once rather than loop.
                    p.loop = false;
                    p.Play();
                }
            }
        }
    }
}
