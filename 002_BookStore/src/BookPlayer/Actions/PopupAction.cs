namespace BookPlayer.Actions
{
	/// <summary>
	/// Shows a popup scene.
	/// </summary>
	public class PopupAction : BaseAction
	{
		public int sceneId;
	}
}
