/*
 * On input, runs the base start and then asks dispatcher actions to dispatch. The ids come from a
 * "dispatchers" list or, without one, a single "dispatcher" id. Only dispatchers with autoStart
 * set are triggered.
 */
using UnityEngine;

namespace BookPlayer.Actions {
	/// <summary>
	/// Sends event to external link, QR or NFC dispatchers
	/// </summary>
	public class SenderAction : BaseAction {
		public SenderAction() { }

		public override void In() {
			base.Start();
			var dispatcherIds = data.Get<int[]>("dispatchers", null);
            if(dispatcherIds != null)
            {
				foreach (var dispatcherId in dispatcherIds)
				{
					var dispatcher = player.project.references[dispatcherId] as DispatcherAction;
					// Ids that resolve to something other than a DispatcherAction are skipped.
					if(dispatcher != null && dispatcher.autoStart) dispatcher.Dispatch();
				}
            }
            else
            {
				var dispatcherId = data.Get<int>("dispatcher", -1);
				var dispatcher = player.project.references[dispatcherId] as DispatcherAction;
				if(dispatcher != null && dispatcher.autoStart) dispatcher.Dispatch();
			}
		}
	}
}
