namespace BookPlayer.Actions
{
	/// <summary>
	/// Shows a popup scene (data "scene"). It stays active while the popup is shown; the player
	/// completes it (POPUP_COMPLETE) or stops it (POPUP_CLOSE) when the popup closes, then fires
	/// its "Close" relations.
	/// </summary>
	public class PopupAction : BaseAction
	{
		public int sceneId;

		public override void Initialize()
		{
			base.Initialize();
			sceneId = data.GetInt("scene", -1);
		}

		public override void Start()
		{
			base.Start();
			player.ShowPopup(project.references[sceneId] as Scene);
		}
	}
}
