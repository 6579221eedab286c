/*
 * Reading level from a Hashtable with a completion flag stored through its prefs object; setting a
 * new value also records the completion time.
 */
using System.Collections;

namespace BookStore.Structure
{
	public class Level
	{
		public string id;
		public string title;
		public int booksCount;
    /// <summary>
    /// Not set by the constructor; it has to be assigned before IsCompleted is read or written.
    /// </summary>
    public global::BookStore.Prefs.Data prefs;

		public Level(Hashtable data)
		{
			id = data.Get<string>("id");
			title = data.Get<string>("title");
			booksCount = data.GetInt("books_count", 0);
		}

    public bool IsCompleted
    {
			get
			{
				return prefs.Get<bool>("is-level-complete-" + id, false); 
			}

			set
			{
				if ( prefs.Get<bool>("is-level-complete-" + id, false) != value)
				{
					prefs.Set("is-level-complete-" + id, value);
					prefs.Set("level-complete-time-" + id, UserPreferences.instance.UnixTimeNow());
				}
			}
    }
	}
}
