/*
 * Plays a clip on click at the store's sound-effect volume, or at full volume when no store
 * exists, calling PlaySound on parent if one is set and on itself otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BookStore.Misc {
	public class ButtonSound : MonoBehaviour, IPointerClickHandler {
		public AudioClip audioClip;
		
		public MonoBehaviour parent;

		public void OnPointerClick(PointerEventData eventData) {
			float volume = 1;
			if (BookStore.instance != null) {
				volume = BookStore.instance.preferences.SoundFXVolume;
			}
			if (parent != null) {
				parent.PlaySound(audioClip, volume);
			} else {
				this.PlaySound(audioClip, volume);
			}
		}
	}
}
