/*
 * Reloads the banners each time the object is enabled, and forwards a click to the banner only
 * after the parent gate reports true.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using UnityEngine.EventSystems;
using BookStore.EVMETOR;

namespace BookStore{
    public class BannerBook : MonoBehaviour {
		public Banner banner;

        void OnEnable(){
			banner.LoadBanners ();
		}

        public void OnClick(){
			WindowsController.ShowParenGate (delegate(bool res) {
				if (res) {
					banner.OnClick ();
				}
			});
		}
	}
}
