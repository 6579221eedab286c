/*
 * Holds one banner entry read from the config plist (its id, image name and type text) and builds
 * the server path of its image. The double-resolution file is chosen on large screens with enough
 * memory.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BookStore
{
	public class BannerConfig
	{
		public enum BannerType
		{
			Rate,
			Login,
			InstallM5,
			InstallSVL,
		}

		private const string imagePostfix = ".png";
		private const string retinaPostfix = "@2x";
		private const string serverFolder = "/adv/m4_ar";

		//config values
		string id;

		string imageNormal;

		string type;

		public BannerConfig (Hashtable ht)
		{
			id = ht.Get<string> ("id", string.Empty);
			imageNormal = ht.Get<string> ("imageNormal", string.Empty);

			type = ht.Get<string> ("type", string.Empty);
		}

		public bool IsRetina {
			get {
				// Retina needs the longer screen side to be at least 1300 px and at least 1000 MB
				// of system memory: 1334x750 with 2048 MB qualifies, 1136x640 does not.
				if (Mathf.Max (Screen.width, Screen.height) < 1300 || SystemInfo.systemMemorySize < 1000)
					return false;
				return true;
			}
		}

		public string Id {
			get {
				return id;
			}
		}

		public string ImageNormal {
			get {
				return imageNormal;
			}
		}

		public string ImageNormalPath {
			get {
				if (IsRetina)
					return string.Format ("{0}/{1}/{2}{3}{4}", serverFolder, id, imageNormal, retinaPostfix, imagePostfix);
				return string.Format ("{0}/{1}/{2}{3}", serverFolder, id, imageNormal, imagePostfix);
			}
		}

		public BannerType Type {
			get {
				// Case and surrounding spaces are ignored; any unrecognised value maps to Rate.
				string typeLower = type.ToLower ().Trim ();
				if (typeLower == "installm5")
					return BannerType.InstallM5;
				if (typeLower == "installsvl")
					return BannerType.InstallSVL;
				if (typeLower == "login")
					return BannerType.Login;
				return BannerType.Rate;
			}
		}

		public void PrintLog ()
		{
			Debug.Log ("=============BannerConfig log============");
			Debug.Log ("id == " + id);
			Debug.Log ("imageNormal == " + imageNormal);
			Debug.Log ("type == " + type);
			Debug.Log ("=============BannerConfig log end========");
		}
	}
}
