/*
 * Trophy record from a Hashtable with an id, a title and an image version; its image path uses the
 * same @2x rule as avatars, for example /trophy/<id>@2x.png on large screens.
 */
using System.Collections;

namespace BookStore.Structure
{
	public class Trophy
	{
		public string id;
		public string title;
    public int version;

		public Trophy(Hashtable data)
		{
			id = data.Get<string>("id");
			title = data.Get<string>("title");
			version = data.GetInt("version", 0);
		}

		public bool IsOpen
		{
			get
			{
				return false;
			}

			set
			{
			}
		}

		public string ImagePath
		{
			get
			{
				return "/trophy/" + id + global::BookStore.Structure.Data.RetinaSuffix + ".png";
			}
		}

	}
}
