using System;

namespace BookStore
{
	/// <summary>
	/// The app's version number and the lowest version the server still accepts.
	/// </summary>
	public class AppVersions
	{
		public static AppVersions instance;

		public static int CurrentAppVersion
		{
			get { return UserPreferences.instance.AppVersion; }
		}

		public int GetMinVersion()
		{
			throw new NotImplementedException();
		}
	}
}
