using System;

namespace BookPlayer.Actions
{
	/// <summary>
	/// A dial turned by dragging (through InfluenceRotator).
	/// </summary>
	public class InfluenceAction : BaseAction
	{
		public void UpdateSpinProgress(float progress)
		{
			throw new NotImplementedException();
		}
	}
}
