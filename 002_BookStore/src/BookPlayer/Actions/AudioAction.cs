using System;

namespace BookPlayer.Actions
{
	/// <summary>
	/// Plays a sound.
	/// </summary>
	public class AudioAction : BaseAction
	{
		public float Volume
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}
	}
}
