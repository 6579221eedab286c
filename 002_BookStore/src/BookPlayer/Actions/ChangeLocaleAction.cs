namespace BookPlayer.Actions
{
	/// <summary>
	/// Changes the book's language; the player applies it at the next scene switch.
	/// </summary>
	public class ChangeLocaleAction : BaseAction
	{
		/// <summary>
		/// The locale waiting to be applied, or null.
		/// </summary>
		public static string Locale;
	}
}
