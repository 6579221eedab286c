/*
 * Banner record from a server Hashtable; its image path is built for the current language, for
 * example /banners/<lang>/<id>@2x.jpg on large screens.
 */
using System.Collections;

namespace BookStore.Structure
{
	public class Banner
	{
		public string id;
		public string url;
		public int version;

		public Banner(Hashtable data)
		{
			id = data.Get<string>("id");
			url = data.Get<string>("url");
			version = data.GetInt("version", 0);
		}

		public string ImagePath
		{
			get
			{
				return "/banners/" + UserPreferences.instance.Language + "/" + id + global::BookStore.Structure.Data.RetinaSuffix + ".jpg";
			}
		}
	}
}
