namespace BookPlayer.UI
{
	/// <summary>
	/// A text that registers with FontUpdateTracker.
	/// </summary>
	public interface ITextTrack
	{
	}
}
