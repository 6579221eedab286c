using System;
using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// The HUD's buttons for popup scenes, marked by popup scene id.
	/// </summary>
	public class PopupButtons : MonoBehaviour
	{
		public void SetEnabled(int sceneId)
		{
			throw new NotImplementedException();
		}

		public void SetPassed(int sceneId)
		{
			throw new NotImplementedException();
		}
	}
}
