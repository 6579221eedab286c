namespace BookStore.EVMETOR
{
	/// <summary>
	/// The modal loading window; Show(Action) and Hide(Action) come from WindowBase.
	/// </summary>
	public class Loading : WindowBase
	{
	}
}
