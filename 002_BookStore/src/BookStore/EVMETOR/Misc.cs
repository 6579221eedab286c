using System;
using System.Globalization;
using System.Net;
using UnityEngine;

namespace BookStore.EVMETOR
{
	public static class Misc
	{
		/// <summary>
		/// True when the store service answers: a HEAD request to ScenesManager.Url, the way
		/// AssetsManager asks for a book's size, gets any HTTP reply within 3 seconds. Without a
		/// ScenesManager there is no service to reach.
		/// </summary>
		public static bool InternetAvailable()
		{
			if (ScenesManager.instance == null) return false;
			var request = WebRequest.Create(ScenesManager.instance.Url + "/");
			request.Method = "HEAD";
			request.Timeout = 3000;
			try
			{
				using (request.GetResponse())
				{
					return true;
				}
			}
			catch (WebException e)
			{
				// An error status still means the service is there.
				return e.Response != null;
			}
		}

		/// <summary>
		/// "RRGGBB" or "RRGGBBAA", with or without '#'; anything else gives black.
		/// </summary>
		public static Color HexToColor(string hex)
		{
			hex = hex.TrimStart('#');
			uint rgba;
			if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgba)) return Color.black;
			if (hex.Length == 6) rgba = (rgba << 8) | 0xff;
			return new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
		}
	}
}
