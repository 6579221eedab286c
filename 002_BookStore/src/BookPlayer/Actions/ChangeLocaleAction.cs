namespace BookPlayer.Actions
{
	/// <summary>
	/// Changes the book's language (data "locale"); the player applies it at the next switch to a
	/// page by reloading the book in that locale.
	/// </summary>
	public class ChangeLocaleAction : BaseAction
	{
		/// <summary>
		/// The locale waiting to be applied, or null.
		/// </summary>
		public static string Locale;

		public override void Start()
		{
			base.Start();
			Locale = data.Get<string>("locale");
			Complete();
		}
	}
}
