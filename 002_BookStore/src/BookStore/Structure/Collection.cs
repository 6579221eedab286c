/*
 * Book collection parsed from a server Hashtable, with the same key list as Category plus a
 * description, an in-app id, visibility and a cover version. Language.FillCollection later
 * resolves the keys into books. Purchase state lives in Preferences under keys built from the
 * collection key. Writing that state also records the purchase time that PurchaseTime reads back.
 */
using System;
using System.Collections;

namespace BookStore.Structure
{
	public class Collection
	{
		public string key;
		public string title;
		public string[] booksID;
		public string description;
    public global::BookStore.Structure.Book.Type type;
    public string inapp;
    public int coverVersion;
    public global::BookStore.Structure.Book[] books;
		public bool visible;

		public Collection(Hashtable data)
		{
			key = data.Get<string>("key");
			title = data.Get<string>("title");
			description = data.Get<string>("description");
			inapp = data.Get<string>("inapp", null);
			visible = data.Get<bool>("visible", false);
			coverVersion = data.GetInt("images_version", 0);

			// Only the 2D, 3D, audiobook, interactive cartoon and all strings are mapped here; any
			// other value gives Undefined.
			switch(data["book_type"] as string)
			{
			case "2d_book":
				type = global::BookStore.Structure.Book.Type.Book2D;
				break;
			case "3d_book":
				type = global::BookStore.Structure.Book.Type.Book3D;
				break;
			case "audiobook":
				type = global::BookStore.Structure.Book.Type.AudioBook;
				break;
			case "interactive_cartoon":
				type = global::BookStore.Structure.Book.Type.InteractiveСartoon;
				break;
			case "all":
				type = global::BookStore.Structure.Book.Type.AllBooks;
				break;
			default:
				type = global::BookStore.Structure.Book.Type.Undefined;
				break;
			}

			// A missing books list leaves booksID null, so FillCollection returns without setting
			// books.
			var booksList = data.Get<ArrayList>("books", null);

			if (booksList != null)
			{
				booksID = new string[booksList.Count];

				for (int i = 0; i < booksList.Count; i++)
				{
					booksID[i] = booksList[i] as string;
				}
			}

		}

		public string CoverPath
		{
			get
			{
				return "/covers/" + UserPreferences.instance.Language + "/collection-" + key + global::BookStore.Structure.Data.RetinaSuffix + ".jpg";
			}
		}

    public bool IsPurchased
    {
			get
			{
        return Preferences.instance.prefs.Get<bool>("is-purchased-collection-" + key, false);
			}

			// Setting the same value does nothing, so the stored time stays unchanged; each real
			// change overwrites it with the current Unix time.
			set
			{
				if (Preferences.instance.prefs.Get<bool>("is-purchased-collection-" + key, false) != value)
				{
					Preferences.instance.prefs.Set("is-purchased-collection-" + key, value);
					Preferences.instance.prefs.Set("purchase-time-collection-" + key, global::BookStore.UserPreferences.instance.UnixTimeNow());
				}
			}
    }

    /// <summary>
    /// Returns 0 when no purchase time was ever stored.
    /// </summary>
    public int PurchaseTime
    {
			get
			{
				return Preferences.instance.prefs.Get<int>("purchase-time-collection-" + key, 0);
			}
    }
	}
}
