namespace BookPlayer.UI
{
	/// <summary>
	/// Where texts register while they show, to be rebuilt when their font's texture is. No font
	/// texture is ever rebuilt in this build (fonts hold data only), so nothing is kept.
	/// </summary>
	public static class FontUpdateTracker
	{
		public static void TrackText(ITextTrack text)
		{
		}

		public static void UntrackText(ITextTrack text)
		{
		}
	}
}
