/*
 * Shows an AR overlay with the camera button drawn above it, and sends a tap on that button to the
 * player. StartShadingWithPartner opens the overlay and makes the camera glow until the
 * "cameraFirstGlow" flag is set. SwitchToEmptyPlayer sets that flag, stops the glow, logs the
 * click, switches scenes and hides the overlay.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BookStore
{
	public class ArPartnersManager : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake, so the last awakened instance wins.
		/// </summary>
		public static ArPartnersManager instance; 
		public GameObject ARButton;
		public GameObject arCanvas;
		public GameObject[] partners;
		public UI.BookGlow cameraGlow;

		void Awake()
		{
			instance = this;
		}

		public void StartShadingWithPartner(int partner)
		{
			// Particles under the button get order 60 and the button canvas 59, so both draw above
			// the AR overlay; the first call adds the Canvas and GraphicRaycaster, a later one reuses them.
			foreach (var particles in ARButton.GetComponentsInChildren<ParticleSystem>()) {
				particles.GetComponent<Renderer> ().sortingOrder = 60;
			}

			Canvas canvas = ARButton.GetComponent<Canvas> ();
			if (canvas == null) {
				canvas = ARButton.AddComponent<Canvas> ();
				ARButton.AddComponent<GraphicRaycaster> ();
			}
			canvas.overrideSorting = true;
			canvas.sortingOrder = 59;

			arCanvas.SetActive(true);
			// Any other partner id opens only the overlay.
			if (partner == UserPreferences.CALRELIA_PARTNER_ID) {
				partners [0].SetActive (true);
			}

			if(cameraGlow != null && !Preferences.instance.prefs.Get<bool>("cameraFirstGlow", false))
			{
				cameraGlow.SetGlowColor(EVMETOR.Misc.HexToColor("FFFFFFFF"));
				cameraGlow.StartGlow(1f, 2.5f);
				cameraGlow.StartAnimatingParticles();		
			}

		}

		void StopShading()
		{
			arCanvas.SetActive(false);
		}
		public void SwitchToEmptyPlayer()
		{
			Preferences.instance.prefs.Set("cameraFirstGlow", true);
			// Saved at once, so the glow stays off on later openings.
			Preferences.instance.Save();

			if(cameraGlow != null)
				cameraGlow.StopAll();
			
			UserPreferences.instance.SendEvent("click/ar_camera", null);
			ScenesManager.instance.SwitchToPlayer(null, false);
			StopShading();
		}
	}
}
