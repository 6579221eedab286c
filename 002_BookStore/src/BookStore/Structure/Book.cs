/*
 * Represents one catalog title parsed from a Hashtable. The constructor copies the metadata, maps
 * the type string to Type and builds preview image paths for the current UI language. Per-user
 * state such as purchase, progress, likes, ratings and read status is not kept in fields. It is
 * read and written through BookPrefs, the bookPrefs store of UserPreferences, under keys built
 * from the key field, so two Book objects with the same key see the same state. Trial and full
 * editions are linked through the language's trialBooks map: its keys are trial keys and its
 * values are full keys, and booksCache turns a key back into a Book. UserPreferences.instance must
 * be initialized before a Book is built or its state is read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BookStore.EVMETOR;
using BookStore.Structure.Direct;
using Debug = UnityEngine.Debug;

namespace BookStore.Structure
{
	public class Book
	{
		/// <summary>
		/// Raised by the DownloadProgress setter with the raw value it stored.
		/// </summary>
		public event System.Action<float> OnBookDownloadProgress;
		public event System.Action onLikeChange;

		public string key;
		public string title;
		public string description;
		public bool isFree;
		public bool isWebp;
		public int screensCount;
		public Type type;
		public string author;
		public string keywords;
		public int version;
		public int minVersion;
		public int imagesVersion;
		public string inapp;
		/// <summary>
		/// Not set by the constructor; the trial properties treat a null language as having no
		/// trial link.
		/// </summary>
		public Language language;    // Ссылка на структуру описывающую язык, на котором написана данная книга
		public string[] screens;     // Массив содержащий пути к картинкам, описывающим превью-загрузки
		public string[] screensLite; // Массив содержащий пути к веб-версиям картинок, описывающим превью-загрузки

		public Prefs.Data BookPrefs { get { return UserPreferences.instance.bookPrefs; } }

		public Book(Hashtable data)
		{
			key = data.Get<string>("key");
			title = data.Get<string>("title");
			isFree = data.Get<bool>("is_free", false);
			isWebp = data.Get<bool>("is_webp", false);
			screensCount = data.GetInt("screens_count");
			imagesVersion = data.GetInt("images_version");
			version = data.GetInt("version");
			minVersion = data.GetInt("min-version");
			description = data.Get<string>("description");
			author = data.Get<string>("author");
			inapp = data.Get<string>("inapp");
			keywords = data.Get<string>("keywords");
			// A missing or unknown type string falls to Undefined, and AllBooks is never produced
			// here.
			switch (data["type"] as string)
			{
				case "2d_book":
					type = Type.Book2D;
					break;
				case "3d_book":
					type = Type.Book3D;
					break;
				case "audiobook":
					type = Type.AudioBook;
					break;
				case "interactive_cartoon":
					type = Type.InteractiveСartoon;
					break;
				case "3d_ar_coloring":
					type = Type.Coloring3D;
					break;
				case "2d_ar_coloring":
					type = Type.Coloring2D;
					break;
				case "ar":
					type = Type.BookAr;
					break;
				case "game":
					type = Type.GameBook;
					break;
				default:
					type = Type.Undefined;
					break;
			}

			screens = new string[screensCount];

			for (int i = 0; i < screensCount; i++)
				screens[i] = "/screens/" + UserPreferences.instance.Language + "/" + key + "-" + i + Data.RetinaSuffix + ".jpg";

			screensLite = new string[screensCount];

			for (int i = 0; i < screensCount; i++)
				screensLite[i] = "/screens/" + UserPreferences.instance.Language + "/thumb-" + key + "-" + i + Data.RetinaSuffix + ".jpg";

			// While FirsTimeBooksLoaded is false every constructed book is stored as not new, so
			// only books that appear after that flag is set keep the default true of IsNew.
			if (!UserPreferences.instance.FirsTimeBooksLoaded)
			{
				IsNew = false;
			}
		}

		public bool isColoring
		{
			get { return type == Type.Coloring2D || type == Type.Coloring3D; }
		}

		public bool isAugment
		{
			get { return type == Type.BookAr || isColoring; }
		}

		public bool IsFree
		{
			get
			{
				// True when the catalog marks the book free, when a book-is-free flag is stored
				// for this key, or when its data ships in streaming assets.
				return isFree
				       || BookPrefs.Get<bool>("book-is-free-" + key, false)
				       || AssetsManager.instance.HasBookStreamingAssetsData(key);
			}
		}

		public float DownloadProgress
		{
			get
			{
				var progress = BookPrefs.Get<float>("book-download-progress-" + key, 0f);
				// For a full book that has a trial, the larger of the two progresses wins: own 0.2
				// and trial 0.6 report 0.6.
				if (HasTrial)
				{
					return Mathf.Max(progress, GetTrialVersion.DownloadProgress);
				}
				else
				{
					// Stored values above 1 are reported as 1.
					return Mathf.Min(progress, 1f);
				}
			}
			set
			{
				BookPrefs.Set("book-download-progress-" + key, value);
				if (OnBookDownloadProgress != null) OnBookDownloadProgress(value);
			}
		}

		public string CoverPath
		{
			get { return "/covers/" + UserPreferences.instance.Language + "/" + key + Data.RetinaSuffix + ".jpg"; }
		}

		public bool IsPurchased
		{
			get { return BookPrefs.Get<bool>("is-purchased-" + key, false); }
			set
			{
				// The purchase time is stamped only when the flag flips, so repeating the same
				// assignment keeps the first time.
				if (BookPrefs.Get<bool>("is-purchased-" + key, false) != value)
				{
					BookPrefs.Set("is-purchased-" + key, value);
					BookPrefs.Set("purchase-time-" + key, UserPreferences.instance.UnixTimeNow());
				}
			}
		}

		public int PurchaseTime { get { return BookPrefs.Get<int>("purchase-time-" + key, 0); } }

		public bool IsLowQuality
		{
			get { return BookPrefs.Get<bool>("is-lowres-" + key, false); }
			set
			{
				if (IsLowQuality != value)
				{
					BookPrefs.Set("is-lowres-" + key, value);
				}
			}
		}


		public float Rate { get { return BookPrefs.Get<float>("book-rate-" + key, 0); } }


		/* Оценка книги пользователем */
		public float UserRate
		{
			// -1 means the user has not rated this book.
			get { return BookPrefs.Get<float>("book-user-rate-" + key, -1); }
			set
			{
				if (BookPrefs.Get<float>("book-user-rate-" + key, -1) != value)
				{
					// A new rating records its time, queues a "book/rate" event and forwards the
					// value, which RateBook truncates to int and sends only when the internet is
					// available.
					BookPrefs.Set("book-user-rate-" + key, value);
					BookPrefs.Set("book-user-rate-time-" + key, UserPreferences.instance.UnixTimeNow());
					UserPreferences.instance.SetEvent("book/rate", key, null, null, new Hashtable().AddValues("rate",value));
					UserPreferences.instance.RateBook(key, value);
				}
			}
		}

		/* Книга временно доступна бесплатно */
		public bool IsTempFree
		{
			// The book is temporarily free while the stored expiry, in Unix seconds, lies ahead;
			// with no expiry stored, the default 0 is never ahead.
			get { return BookPrefs.Get<int>("expires-at-" + key, 0) > UserPreferences.instance.UnixTimeNow(); }
		}

		public int TempFreeDaysLeft
		{
			get
			{
				if (!IsTempFree) return 0;
				// Partial days are rounded up and the result is capped at 7: an expiry 129600
				// seconds away gives 1.5 days, shown as 2.
				return Mathf.Min(
					7,
					Mathf.CeilToInt(
						(BookPrefs.Get<int>("expires-at-" + key, 0) - UserPreferences.instance.UnixTimeNow())/(1f*86400)));
			}
		}

		public bool IsReadBook
		{
			get { return BookPrefs.Get<bool>("is-read-" + key, false); }
			set
			{
				BookPrefs.Set("is-read-" + key, true);
				BookPrefs.Set("read-time-" + key, UserPreferences.instance.UnixTimeNow());
			}
		}

		public int ReadTime { get { return BookPrefs.Get<int>("read-time-" + key, 0); } }

		public bool IsLiked
		{
			get
			{
				return BookPrefs.Get<bool>("is-liked-" + key, false);
			}
			set
			{
				if (BookPrefs.Get<bool>("is-liked-" + key, false) != value)
				{
					// On a real change, stamps the time, pushes the favorite to AccountManager,
					// notifies listeners, then queues a "book/favorite" event.
					BookPrefs.Set("is-liked-" + key, value);
					BookPrefs.Set("liked-time-" + key, UserPreferences.instance.UnixTimeNow());
					AccountManager.instance.SetFavorite(key, value);
					if(onLikeChange != null) onLikeChange();
					UserPreferences.instance.SetEvent("book/favorite", key, null, null, new Hashtable().AddValues("favorite",value));
				}
			}
		}

		public int LikedTime { get { return BookPrefs.Get<int>("liked-time-" + key, 0); } }

		/* Книга требует обновления */
		public bool IsUpdated
		{
			// When no downloaded version is stored, the catalog version is compared with
			// minVersion instead.
			get { return BookPrefs.Get<int>("book-version-" + key, version) < minVersion; }
		}

		/* Версия книги загруженной на устройство */
		public int DownloadedVersion
		{
			// -1 means no version has been downloaded.
			get { return BookPrefs.Get<int>("book-version-" + key, -1);}
			set
			{
				BookPrefs.Set("book-version-" + key, value);
				BookPrefs.Set("book-download-time-" + key, UserPreferences.instance.UnixTimeNow());
			}
		}

		public int DownloadedTime { get { return BookPrefs.Get<int>("book-download-time-" + key, 0); } }

		public int GetReadPagesCount(int currentReadPage)
		{
			// Keeps a persisted list of distinct pages visited: pages 3, 5, 3 leave two entries,
			// so the call returns 2.
			var savedPages = BookPrefs.Get<List<int>>("book-savedPages-" + key);

			// The first call for a book finds no list and starts an empty one.
			if(savedPages == null) savedPages = new List<int>();

			if (!savedPages.Contains(currentReadPage))
			{
				savedPages.Add(currentReadPage);
				BookPrefs.Set("book-savedPages-" + key, savedPages);
			}

			return savedPages.Count;
		}

		/* Книга новая */
		public bool IsNew
		{
			// Books count as new until marked otherwise, for instance by the constructor during
			// the first load.
			get { return BookPrefs.Get<bool>("book-is-new-" + key, true); }
			set
			{
				if (IsNew != value)
				{
					BookPrefs.Set("book-is-new-" + key, value);
				}
			}
		}

		/* По книге кликнули */
		public bool IsClicked
		{
			get{ return BookPrefs.Get<bool>("is_clicked_" + key, false); }
			set
			{
				if (IsClicked != value)
				{
					BookPrefs.Set("is_clicked_" + key, value);
				}
			}
		}

		/* Можно прочитать пробную версию книги */
		public bool CanTryRead
		{
			// A trial can be offered only for a full book that has a trial and is neither free nor
			// purchased.
			get { return !IsFree && !IsPurchased && HasTrial; }
			set
			{
				if (IsNew != value)
				{
					BookPrefs.Set("book-can-try-read" + key, value);
				}
			}
		}

		/* Прочитано раз */
		public int ReadsCount
		{
			get { return BookPrefs.Get<int>("book-reads-count-" + key, 0); }
			set { BookPrefs.Set("book-reads-count-" + key, value); }
		}

		public enum Type
		{
			Book3D = 0,
			Book2D = 1,
			InteractiveСartoon = 2,
			AllBooks = 3,
			AudioBook = 4,
			Coloring2D = 5,
			Coloring3D = 6,
			BookAr = 7,
			GameBook = 8,
			Undefined = 9
		}

		/* Является пробной версией чего-то */
		public bool IsTrial
		{
			get
			{
				// trialBooks keys are trial editions, so a key hit means this book is itself a
				// trial.
				if (language != null && language.trialBooks.ContainsKey(key))
				{
					return true;
				}
				return false;
			}
		}

		/* Имеет пробную версию */
		public bool HasTrial
		{
			get
			{
				// A value hit means some trial points to this book as its full edition.
				if (language != null && language.trialBooks.ContainsValue(key))
				{
					return true;
				}
				return false;
			}
		}

		/* Открыто пользователю */
		public bool IsOpen
		{
			get
			{
				// Any one of these opens the book: a purchase, permanent free status, or an
				// unexpired temporary free period.
				return IsPurchased ||
					   IsFree ||
					   IsTempFree;
			}
		}

		/* Если данная книга является пробной версией чего то - вернуть полную версию */
		public Book GetFullVersion
		{
			get
			{
				if (IsTrial)
				{
					// Maps the trial key to its full key, then looks up that Book in booksCache.
					return language.booksCache[language.trialBooks[key]];
				}
				else
				{
					return this;
				}
			}
		}

		/* Если данная книга является полной версией, вернуть пробную */
		public Book GetTrialVersion
		{
			get
			{
				if (HasTrial)
				{
					// Linear scan for the first trial entry whose value is this key; returns null
					// when there is none.
					foreach (var b in language.trialBooks)
					{
						if (b.Value == key)
						{
							return language.booksCache[b.Key];
						}
					}
				}
				return null;
			}
		}
	}
}
