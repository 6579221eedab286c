/*
 * Connects the player to the hosting store through delegate fields that the store fills in. Each
 * wrapper calls its delegate when one is set and otherwise falls back to a default: false, an
 * empty price, nothing, or calling onComplete directly so that callers are not left waiting. While
 * enabled, it also mirrors the store's audio volume preferences into the player's audio manager.
 */
using UnityEngine;
using System;

namespace BookPlayer
{
    public class PlayerStoreBinding : MonoBehaviour
    {
	    public enum PurchaseType
	    {
		    Coins,
		    Money,
		    Subscription,
	    }

		public Player player;
		public Func<bool> isRated;
		public Func<bool> isBookPurchased;
		public Func<string>currentBookPrice;
		public Action<Action> onRate;
		public Action<string, int, int> onOpenScene;
		public Action<string,Action>onOpenSocialPage;
		public Action<string> onOpenUrl;
		public Action<PurchaseType, Action> onPurchaseBook;
		public Action onSwitchBackToStore;

		public static PlayerStoreBinding instance;

		/// <summary>
		/// Setters forward only real changes to the audio manager; the value is stored here even
		/// before an audio manager exists.
		/// </summary>
		private float soundFxVolume = 1.0f;

		public float SoundFXVolume
		{
			get 
			{ 
				return soundFxVolume; 
			}
			set 
			{
				if (soundFxVolume != value) 
				{
					soundFxVolume = value;
					if (player.audioManager != null)
					{
						player.audioManager.SoundFXVolume = value;
					}
				}
			}
		}

		private float musicVolume = 1.0f;

		public float MusicVolume
		{
			get 
			{ 
				return musicVolume; 
			}
			set 
			{
				if (musicVolume != value)
				{
					musicVolume = value;
					if (player.audioManager != null)
					{
						player.audioManager.MusicVolume = value;
					}
				}
			}
		}

	    void Awake()
	    {
			instance = this;
	    }

	    void OnDestroy()
	    {
		    instance = null;
	    }

		public bool IsRated
		{
			get
			{
				if (this.isRated != null)
				{
					return isRated.Invoke();
				}
				else
				{
					return false;
				}
			}
		}

		public void Rate(Action onComplete)
		{
			if (this.onRate != null)
			{
				onRate.Invoke(onComplete);
			}
			else if (onComplete != null)
			{
				onComplete();
			}
		}

	    /// <summary>
	    /// Player.SetCurrentScene calls this with the zero-based page index and the page count.
	    /// </summary>
	    public void OpenScene(string id, int page, int totalPages)
	    {
			if (this.onOpenScene != null)
			{
				this.onOpenScene.Invoke(id, page, totalPages);
			}
	    }

		public void OpenSocialPage(string url, System.Action onComplete)
		{
			if (this.onOpenSocialPage != null)
			{
				this.onOpenSocialPage.Invoke(url, onComplete);
			}
			else if (onComplete != null)
			{
				onComplete();
			}
	    }

	    public void OpenURL(string url)
	    {
			if (this.onOpenUrl != null)
			{
				this.onOpenUrl.Invoke(url);
			}
	    }

		public bool IsBookPurchased()
		{
			// Unbound means not purchased, which makes Player show the purchase popup for paid
			// scenes.
			if (this.isBookPurchased != null)
			{
				return isBookPurchased.Invoke();
			}

			return false;
		}

		public string GetCurrentBookPrice()
		{
			if (this.currentBookPrice != null)
			{
				return currentBookPrice.Invoke();
			}
			return string.Empty;
		}
		
		public void PurchaseBook(PurchaseType purchaseType, Action onComplete)
		{
			if (this.onPurchaseBook != null)
			{
				this.onPurchaseBook(purchaseType, onComplete);
			}
			else if (onComplete != null)
			{
				onComplete();
			}
		}

		public void SwitchBackToStore()
		{
			if (this.onSwitchBackToStore != null)
			{
				this.onSwitchBackToStore.Invoke();
			}
		}

		void OnEnable()
		{
			// Syncs once on enable so that volumes already set in Preferences apply before any
			// change event; OnDisable removes the subscription.
			OnStoreVolumeChange();
			BookStore.Preferences.instance.onAudioVolumeChange += OnStoreVolumeChange;
		}

		void OnDisable()
		{
			BookStore.Preferences.instance.onAudioVolumeChange -= OnStoreVolumeChange;
		}

		private void OnStoreVolumeChange()
		{
			SoundFXVolume = BookStore.Preferences.instance.SoundFXVolume;
			MusicVolume = BookStore.Preferences.instance.MusicVolume;
		}
    }
}
