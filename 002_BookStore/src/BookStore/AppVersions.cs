using System;

namespace BookStore
{
	/// <summary>
	/// The app's version number and the lowest version the server still accepts.
	/// </summary>
	public class AppVersions
	{
		public static AppVersions instance = new AppVersions();

		public static int CurrentAppVersion
		{
			get { return UserPreferences.instance.AppVersion; }
		}

		/// <summary>
		/// The server names no lowest version, so the lowest one known to be accepted is this
		/// app's own: no update is asked for.
		/// </summary>
		public int GetMinVersion()
		{
			return CurrentAppVersion;
		}
	}
}
