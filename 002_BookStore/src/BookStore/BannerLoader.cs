/*
 * Downloads the banner config plist at start and splits its settings, buycoins and shelf arrays
 * into three config lists, which Banner reads by placement. It later fetches single banner images
 * on request. Both downloads go through AssetsManager and report through callbacks; when offline,
 * the data callback gets null at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace BookStore
{
	public class BannerLoader : MonoBehaviour
	{
		public string server = "http://storage.zenrelio.com/";

		public List<BannerConfig> listSettigs = new List<BannerConfig> ();
		public List<BannerConfig> listBuyCoins = new List<BannerConfig> ();
		public List<BannerConfig> listShelf = new List<BannerConfig> ();

		public void LoadData (Action<byte[]> onComplete)
		{
			string path = "/adv/m4_ar/BannerConfig.plist";

			if (global::BookStore.EVMETOR.Misc.InternetAvailable ()) {
				AssetsManager.instance.Load (server, path, 0, (www) => {
					if (www != null) {
						// A reply shorter than 32 bytes is treated as no data and reported as
						// null.
						if (www.bytes.Length < 32) {
							if (onComplete != null)
								onComplete (null);
						} else {
							if (onComplete != null)
								onComplete (www.bytes);
						}
						www.Dispose ();
					}
				}, true);
			} else {
				if (onComplete != null)
					onComplete (null);
			}
		}

		private void ReadPlist (byte[] data)
		{
			if (data == null || data.Length == 0)
				return;

			Hashtable ht = null;
			// A decode failure is logged and leaves the existing lists untouched, because they are
			// cleared only after a non-empty table has been read.
			try {
				ht = Plist.Decode (data) as Hashtable;
			} catch (Exception e) {
				NDebug.LogError ("error load plist " + e.ToString ());
			}

			if (ht == null || ht.Count == 0)
				return;

			// A missing key yields an empty list for that placement.
			ArrayList settings = ht.Get<ArrayList> ("settings", new ArrayList ());
			ArrayList buycoinsSettings = ht.Get<ArrayList> ("buycoins", new ArrayList ());
			ArrayList shelf = ht.Get<ArrayList> ("shelf", new ArrayList ());

			listSettigs.Clear ();
			listBuyCoins.Clear ();
			listShelf.Clear ();

			FillConfigs (settings, listSettigs);
			FillConfigs (buycoinsSettings, listBuyCoins);
			FillConfigs (shelf, listShelf);
		}

		private void FillConfigs (ArrayList array, List<BannerConfig> list)
		{
			// Each element must be a Hashtable; any other type throws at the cast.
			foreach (Hashtable ht in array) {
				list.Add (new BannerConfig (ht));
			}
		}

		public void LoadConfigImages (BannerConfig config, Action<Texture2D, bool> onComplete)
		{
			if (!global::BookStore.EVMETOR.Misc.InternetAvailable ()) {
				if (onComplete != null)
					onComplete (null, false);
			}
			// Images are requested with version 0, and a null texture is reported as failure.
			Load (config.ImageNormalPath, 0, (texNormal) => {
				if (texNormal != null) {
					if (onComplete != null)
						onComplete (texNormal, true);
				}
				else {
					if (onComplete != null)
						onComplete (null, false);
				}
			}, false);
		}

		private void Load (string path, int version, Action<Texture2D> action, bool forceReload = false)
		{
			AssetsManager.instance.Load (server, path, version, (www) => {
				// When AssetsManager hands back null, the action is never called, so the caller
				// gets no callback at all.
				if (www != null) {
					Texture2D tex = www.textureNonReadable;

					if (action != null)
						action (tex);
					www.Dispose ();
				}
			}, false);
		}

		void Start ()
		{
			LoadData ((data) => {
				// The lists stay empty until this download finishes, so a Banner that loads
				// earlier finds no config.
				if (data != null && data.Length > 0) {
					ReadPlist (data);
				}
			});
		}

		private void PrintLog ()
		{
			NDebug.Log ("*************listSettigs*************");
			foreach (var item in listSettigs) {
				item.PrintLog ();
			}
			NDebug.Log ("******************end****************");

			NDebug.Log ("*************listBuyBook*************");
			foreach (var item in listBuyCoins) {
				item.PrintLog ();
			}
			NDebug.Log ("******************end****************");

			NDebug.Log ("*************listShelf***************");
			foreach (var item in listShelf) {
				item.PrintLog ();
			}
			NDebug.Log ("******************end****************");
		}
	}
}
