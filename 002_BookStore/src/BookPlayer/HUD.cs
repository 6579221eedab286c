using System;
using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// The player overlay: loading indicator and popup buttons.
	/// </summary>
	public class HUD : MonoBehaviour
	{
		public PopupButtons popupButtons;

		public bool Loading
		{
			set { throw new NotImplementedException(); }
		}

		public float LoadingProgress
		{
			set { throw new NotImplementedException(); }
		}

		public void Initialize()
		{
			throw new NotImplementedException();
		}

		public void Unload()
		{
			throw new NotImplementedException();
		}
	}
}
