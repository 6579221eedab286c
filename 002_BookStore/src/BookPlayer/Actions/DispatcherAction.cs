namespace BookPlayer.Actions
{
	/// <summary>
	/// Receives events sent by SenderAction and passes them on as "Complete". Only dispatchers
	/// with auto_start (the default) take events from senders.
	/// </summary>
	public class DispatcherAction : BaseAction
	{
		public bool autoStart;

		public override void Initialize()
		{
			base.Initialize();
			autoStart = data.Get("auto_start", true);
		}

		public void Dispatch()
		{
			Complete();
		}
	}
}
