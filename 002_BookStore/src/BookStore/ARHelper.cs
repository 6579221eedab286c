using System;
using UnityEngine;
using BookPlayer;

namespace BookStore
{
	/// <summary>
	/// The overlay shown over the AR camera.
	/// </summary>
	public class ARHelper : MonoBehaviour
	{
		public bool isColoring;

		public bool hasHUD;

		public void Show()
		{
			throw new NotImplementedException();
		}

		public void Hide()
		{
			throw new NotImplementedException();
		}

		public void OnRecognitionStateChanged(AugmentedReality.RecognitionState state)
		{
			throw new NotImplementedException();
		}
	}
}
