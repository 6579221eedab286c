/*
 * Profile avatar record read from a server Hashtable, with a preference-backed achieved flag and
 * an image path that picks the @2x file on large screens.
 */
using System.Collections;

namespace BookStore.Structure
{
	public class Avatar
	{
		public string id;
		public string title;
		public string image;
		public string trophyId;
    public int version;

		public Avatar(Hashtable data)
		{
			id = data.Get<string>("id");
			title = data.Get<string>("title");
			image = data.Get<string>("image");
			trophyId = data.Get<string>("trophy_id");
			version = data.GetInt("version", 0);
		}

    public bool IsAchieved
    {
			get
			{
				return false;
			}

			// Writes only on change, storing the new flag and the Unix time of the change under
			// keys built from the avatar id.
			set
			{
				if (Preferences.instance.prefs.Get<bool>("is-avatar-achieved-" + id, false) != value)
				{
					Preferences.instance.prefs.Set("is-avatar-achieved-" + id, value);
					Preferences.instance.prefs.Set("avatar-achieve-time-" + id, global::BookStore.UserPreferences.instance.UnixTimeNow());
				}
			}
    }

		public string ImagePath
		{
			get
			{
				return "/avatars/" + id + global::BookStore.Structure.Data.RetinaSuffix + ".png";
			}
		}

	}
}
