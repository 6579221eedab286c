using System.Threading;
using UnityEngine;

namespace BookStore.EVMETOR
{
	public static class Misc
	{
		/// <summary>
		/// True when the store service answers: a request to ScenesManager.Url gets any HTTP reply
		/// (an error status too) within 3 seconds. Without a ScenesManager there is no service.
		/// </summary>
		public static bool InternetAvailable()
		{
			if (ScenesManager.instance == null) return false;
			using (var www = new WWW(ScenesManager.instance.Url + "/"))
			{
				return SpinWait.SpinUntil(() => www.isDone, 3000) && www.responseHeaders.ContainsKey("STATUS");
			}
		}

		/// <summary>
		/// "RRGGBB" or "RRGGBBAA", with or without '#'; anything else gives black.
		/// </summary>
		public static Color HexToColor(string hex)
		{
			Color32? color = HashtableExtensions.HexColor32(hex);
			return color.HasValue ? (Color)color.Value : Color.black;
		}
	}
}
