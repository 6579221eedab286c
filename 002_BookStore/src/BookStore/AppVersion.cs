/*
 * Holds a version string, platform and device id read from a Hashtable, and turns the version into
 * an integer by removing its dots.
 */
using System.Collections;
using UnityEngine;

namespace BookStore
{
	public class AppVersion
	{
		public string version;

		public string platform;

		public string deviceId;

		public AppVersion(Hashtable ht)
		{
			SetHashtable(ht);
		}

		public int GetIntVersion()
		{
			// For example "1.2.3" becomes "123" and then 123; text that does not parse leaves the
			// result at 0.
			string text = version.Replace(".", string.Empty);
			int result = 0;
			int.TryParse(text, out result);
			return result;
		}

		public void SetHashtable(Hashtable ht)
		{
			version = ht.Get("version", "0");
			platform = ht.Get("platform", string.Empty);
			deviceId = ht.Get("deviceId", string.Empty);
		}
	}
}
