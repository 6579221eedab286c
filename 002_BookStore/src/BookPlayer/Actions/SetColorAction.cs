using UnityEngine;

namespace BookPlayer.Actions {
	/// <summary>
	/// Action to be fired by a button, this is the action that changes the current color.
	/// </summary>
	public class SetColorAction : BaseAction {
		public SetColorAction() { }
		/// <summary>
		/// Static, so one selected colour is shared by every SetColorAction, and the last one
		/// started wins.
		/// </summary>
		public static Color32 selectedColor = new Color32(255, 255, 255, 255);

		private Color32 color;

		public override void Initialize() {
			base.Initialize();
			color = data.Get("color", new Color32(255, 255, 255, 255));
		}

		public override void Start()
		{
			base.Start();

			// Set before Complete so that linked actions already see the new colour.
			selectedColor = color;
			Complete();
		}
	}
}
