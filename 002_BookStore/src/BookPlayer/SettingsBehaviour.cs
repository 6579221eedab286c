using System;
using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// A BaseBehaviour with settings kept for the loaded book.
	/// </summary>
	public class SettingsBehaviour : BaseBehaviour
	{
		[NonSerialized]
		public Settings settings;

		protected void UnloadSettings()
		{
			throw new NotImplementedException();
		}

		public class Settings
		{
			public void Set(string key, object value)
			{
				throw new NotImplementedException();
			}
		}
	}
}
