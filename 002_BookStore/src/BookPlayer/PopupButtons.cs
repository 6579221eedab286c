using System;
using System.Collections.Generic;
using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// The HUD's marks for popup scenes, by popup scene id: enabled once the popup has been
	/// shown, passed once it was completed.
	/// </summary>
	public class PopupButtons : MonoBehaviour
	{
		public readonly HashSet<int> enabledIds = new HashSet<int>();
		public readonly HashSet<int> passedIds = new HashSet<int>();

		public void SetEnabled(int sceneId)
		{
			enabledIds.Add(sceneId);
		}

		public void SetPassed(int sceneId)
		{
			passedIds.Add(sceneId);
		}

		public void Clear()
		{
			enabledIds.Clear();
			passedIds.Clear();
		}
	}
}
