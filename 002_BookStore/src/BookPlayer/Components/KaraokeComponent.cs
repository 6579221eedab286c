namespace BookPlayer.Components
{
	/// <summary>
	/// Highlights the text read aloud on a page.
	/// </summary>
	public class KaraokeComponent : BaseComponent
	{
	}
}
