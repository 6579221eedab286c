/*
 * Holds app-wide store settings on one scene object reachable through the static instance. Coins
 * and the badge counter live in the "store-prefs" data loaded in Awake, while the audio, storage
 * and download flags go through the static Prefs calls. Setters write only when the value differs
 * from the current one, and most then raise a matching event so listeners can react. Only the
 * coins setter saves at once; the lifecycle handlers flush both stores when the object is
 * disabled, the app quits or it is paused. Start hooks book downloads so they raise the badge
 * counter.
 */
using System;
using System.Linq;
using BookStore;
using BookStore.Structure;
using BookStore.Structure.Direct;
using UnityEngine;

namespace BookStore
{
    /// <summary>
    /// Все остальные настройки
    /// </summary>
    public class Preferences : MonoBehaviour
    {
        /// <summary>
        /// Loaded in Awake and not serialized by Unity, so any access before Awake runs finds it
        /// null.
        /// </summary>
        [NonSerialized]
        public Prefs.Data prefs;
        public static Preferences instance;

        /// <summary>
        /// Kept in memory only; BookType is never written to prefs, so it starts at 0 on each
        /// launch.
        /// </summary>
        private int _bookType;

        public event Action<int> onCoinsChange;
        public event Action onAudioVolumeChange;
        public event Action onBookTypeSettingsChanged;
        public event Action<bool> onUseExternalStorageChange;

        public int Coins
        {
            get
            {
                return 0;
            }
            set
            {
                // Negative amounts are floored to zero before the comparison, so assigning -5 is
                // treated as 0.
                value = Mathf.Max(value, 0);
                if (Coins != value)
                {
                    prefs.Set("coins", value);
                    Save();
                    if (onCoinsChange != null) onCoinsChange(value);
                }
            }
        }

        public int BookType
        {
            get { return _bookType; }
            set
            {
                // onBookTypeSettingsChanged fires only on a real change; assigning the same type
                // twice raises nothing.
                if(_bookType != value)
                {
                    _bookType = value;
                    if (onBookTypeSettingsChanged != null) onBookTypeSettingsChanged();
                }
            }

        }

        public int BadgeCount
        {
            get
            {
                return prefs.Get<int>("badge_count", 0);
            }
            set
            {
                // Not saved here; the new count reaches disk on the next Save from coins or a
                // lifecycle handler.
                if (BadgeCount != value)
                {
                    prefs.Set("badge_count", value);
                }
            }


        }

        public float MusicVolume
        {
            get { return Prefs.Get<float>("music_volume", 1f); }
            set
            {
                if (MusicVolume != value)
                {
                    // The stored value is clamped to 0..1, so -0.2 is kept as 0; both volume
                    // setters share onAudioVolumeChange.
                    Prefs.Set("music_volume", Mathf.Clamp01(value));
                    if (onAudioVolumeChange != null) onAudioVolumeChange();
                }
            }
        }

        public float SoundFXVolume
        {
            get { return Prefs.Get<float>("sfx_volume", 1f); }
            set
            {
                if (SoundFXVolume != value)
                {
                    Prefs.Set("sfx_volume", Mathf.Clamp01(value));
                    if (onAudioVolumeChange != null) onAudioVolumeChange();
                }
            }
        }

        public bool RateUs
        {
            get { return Prefs.Get<bool>("rate_us", false); }
            set
            {
                if (RateUs != value)
                {
                    Prefs.Set("rate_us", value);
                }
            }
        }

        public bool UseExternalStorage
        {
            get { return Prefs.Get<bool>("use_external_storage", false); }
            set
            {
                if (UseExternalStorage != value)
                {
                    Prefs.Set("use_external_storage", value);
                    // Subscribers receive the new flag value.
                    if (onUseExternalStorageChange != null) onUseExternalStorageChange(value);
                }
            }
        }

        public bool AndroidNativeDownload
        {
            get
            {
                // Defaults to true when never set, unlike the other flags here.
                return Prefs.Get<bool>("android_native_download", true);
            }
            set
            {
                if (AndroidNativeDownload != value)
                {
                    Prefs.Set("android_native_download", value);
                }
            }
        }


        private void Awake()
        {
            // Start and every prefs-backed property depend on this data, so it has to be loaded
            // before anything reads them.
            prefs = Prefs.Load("store-prefs");
            instance = this;
        }

        public void Save()
        {
            // Skips the write when nothing changed since the last save.
            if (prefs.dirty) prefs.Save();
        }

        public void Start()
        {
            // Subscribing in Start lets other objects finish their Awake first, so
            // BooksDownloadManager.instance can already be assigned.
            BooksDownloadManager.instance.OnBookDownloaded += OnDownloadBook;
        }

        void OnDisable()
        {
            Save();
            // The static Prefs store is flushed too, because the volume and storage settings live
            // there rather than in prefs.
            Prefs.Save();
        }

        void OnApplicationQuit()
        {
            Save();
            Prefs.Save();
        }

        void OnApplicationPause(bool paused)
        {
            // Only the move into pause saves; resuming does nothing.
            if (paused)
            {
                Save();
                Prefs.Save();
            }
        }

        void OnDownloadBook(Book book)
        {
            if (BookStore.instance != null) return;

            if (book != null)
            {
                // The badge stops at 99, and a null book does not count.
                if (BadgeCount < 99) BadgeCount++;
            }
        }
    }
}
