using System;

namespace BookPlayer.Actions
{
	/// <summary>
	/// Receives events sent by SenderAction.
	/// </summary>
	public class DispatcherAction : BaseAction
	{
		public bool autoStart;

		public void Dispatch()
		{
			throw new NotImplementedException();
		}
	}
}
