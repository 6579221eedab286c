using System;
using System.Collections;
using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// A BaseBehaviour with settings kept for the loaded book.
	/// </summary>
	public class SettingsBehaviour : BaseBehaviour
	{
		[NonSerialized]
		public Settings settings = new Settings();

		/// <summary>
		/// Forgets the settings of the book that is being unloaded.
		/// </summary>
		protected void UnloadSettings()
		{
			settings = new Settings();
		}

		public class Settings
		{
			public readonly Hashtable values = new Hashtable();

			public void Set(string key, object value)
			{
				values[key] = value;
			}
		}
	}
}
