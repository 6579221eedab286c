namespace BookPlayer.Components
{
	/// <summary>
	/// Marks a highlightable text line of a read page or contents scene. Lines and buttons are
	/// numbered together in scene order; the page materials' "_Active" holds the number of the
	/// line lit (see ButtonComponent).
	/// </summary>
	public class KaraokeComponent : BaseComponent
	{
	}
}
