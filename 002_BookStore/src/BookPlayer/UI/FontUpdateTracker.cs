using System;

namespace BookPlayer.UI
{
	/// <summary>
	/// Tells tracked texts when their font's texture has been rebuilt.
	/// </summary>
	public static class FontUpdateTracker
	{
		public static void TrackText(ITextTrack text)
		{
			throw new NotImplementedException();
		}

		public static void UntrackText(ITextTrack text)
		{
			throw new NotImplementedException();
		}
	}
}
