using System;
using System.Globalization;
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
				var end = DateTime.UtcNow.AddSeconds(3);
				while (!www.isDone && DateTime.UtcNow < end) Thread.Sleep(5);
				return www.isDone && www.responseHeaders.ContainsKey("STATUS");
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
