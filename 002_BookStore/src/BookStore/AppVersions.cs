using System.Collections;
using System.Collections.Generic;

namespace BookStore
{
	/// <summary>
	/// The app's version number and the AppVersion entries the server sends with the account
	/// ("app_versions": the lowest version it accepts on each platform).
	/// </summary>
	public class AppVersions
	{
		public static AppVersions instance = new AppVersions();

		List<AppVersion> versions = new List<AppVersion>();

		public static int CurrentAppVersion
		{
			get { return UserPreferences.instance.AppVersion; }
		}

		/// <summary>
		/// Keeps the entries of an account answer (none when it has no "app_versions").
		/// </summary>
		public void SetVersions(ArrayList entries)
		{
			versions.Clear();
			if (entries != null)
				foreach (Hashtable entry in entries)
					versions.Add(new AppVersion(entry));
		}

		/// <summary>
		/// The lowest accepted version for this platform (AccountManager's platform), or 0 while the
		/// server names none.
		/// </summary>
		public int GetMinVersion()
		{
			int? min = null;
			foreach (AppVersion v in versions)
				if (v.platform == AccountManager.instance.platform && (min == null || v.GetIntVersion() < min))
					min = v.GetIntVersion();
			return min ?? 0;
		}
	}
}
