/*
 * Book tile behaviour. For users whose referrer id equals the partner constant, it starts a glow
 * at startup unless the "IsShowedGlow" preference is already set. Opening a book sets that flag,
 * so later starts skip the glow. It then switches to the player with this tile's sceneIndex and
 * stops every glow and particle effect.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using UnityEngine.EventSystems;
using BookStore.EVMETOR;
using BookStore.UI;

namespace BookStore{
    public class ArBook : MonoBehaviour {
        public BookGlow glow;

        public int sceneIndex =0;
        // Use this for initialization
        void Start () {
            int refId = UserPreferences.instance.referrerId;
            if (refId == UserPreferences.ANDANTE_PARTNER_ID) {
                bool showedGlow = Preferences.instance.prefs.Get<bool> ("IsShowedGlow", false);
                if (!showedGlow) {
                    StartGlow ();
                }
            }
        }

        public void ShowBook(string bookId ) {
            
            // Taps are ignored while the shelf is in delete mode, so no flag is written and no
            // scene switch happens.
            if (BookStore.instance.booksM4View.DeleteMode) {
                return;
            }

            int refId = UserPreferences.instance.referrerId;
            if (refId == UserPreferences.ANDANTE_PARTNER_ID) {
                Preferences.instance.prefs.Set("IsShowedGlow", true);
            }
            ScenesManager.instance.SwitchToPlayerByKey (bookId, sceneIndex);

            glow.StopAll();
        }

        public void StartGlow(){

            // The glow waits 1.4 seconds and then pulses with a cycle time of 1, looping until
            // StopAll is called.
            glow.StartGlow (1.4f, 1f);

        }

        
    }
}
