using System;
using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// The player overlay: loading indicator (shown while Loading) and popup buttons.
	/// </summary>
	public class HUD : MonoBehaviour
	{
		public PopupButtons popupButtons;
		public GameObject loadingIndicator;

		bool loading;

		public bool Loading
		{
			get { return loading; }
			set
			{
				loading = value;
				LoadingProgress = 0f;
				if (loadingIndicator != null)
				{
					loadingIndicator.SetActive(value);
				}
			}
		}

		/// <summary>
		/// How far the book's index has loaded, 0..1.
		/// </summary>
		public float LoadingProgress { get; set; }

		public void Initialize()
		{
			popupButtons.Clear();
		}

		public void Unload()
		{
			Loading = false;
			popupButtons.Clear();
		}
	}
}
