/*
 * Locks the screen to the portrait pair or the landscape pair on request. Setting Orientation to a
 * new value restricts autorotation to that pair, forces a concrete orientation, raises
 * onOrientationChange and flags Update. Update waits until the screen reports the forced
 * orientation, then switches to AutoRotation so the device can turn within the allowed pair.
 */
using UnityEngine;
using System;

namespace BookPlayer
{
	public class ScreenOrientationManager : MonoBehaviour 
	{
		public enum ScreenOrientation
		{
			Unknown,
			Portrait,
			Landscape
		}

		private ScreenOrientation orientation;

		public event Action<ScreenOrientation> onOrientationChange;

		private UnityEngine.ScreenOrientation screenOrientation;
		private bool updateOrientation = false;

		public ScreenOrientation Orientation
		{
			get 
			{
				return orientation; 
			}
			set
			{
				if (orientation != value)
				{
					var deviceOrientation = Input.deviceOrientation;
					// A device lying flat borrows the screen's landscape orientation, if it has
					// one, so a landscape request keeps the current side.
					if (deviceOrientation == DeviceOrientation.FaceUp || deviceOrientation == DeviceOrientation.FaceDown)
					{
						if (UnityEngine.Screen.orientation == UnityEngine.ScreenOrientation.LandscapeLeft)
						{
							deviceOrientation = DeviceOrientation.LandscapeLeft;
						}
						else if (UnityEngine.Screen.orientation == UnityEngine.ScreenOrientation.LandscapeRight)
						{
							deviceOrientation = DeviceOrientation.LandscapeRight;
						}
					}

					orientation = value;
					// Any value other than Portrait, Unknown included, takes the landscape branch.
					if (orientation == ScreenOrientation.Portrait)
					{
						Screen.autorotateToPortrait = true;
						Screen.autorotateToPortraitUpsideDown = true;
						Screen.autorotateToLandscapeLeft = false;
						Screen.autorotateToLandscapeRight = false;

						// A device held in the pair decides the orientation; otherwise a screen
						// outside the pair is forced to Portrait, and one inside keeps its current
						// orientation. E.g. a flat device on a LandscapeLeft screen is forced to
						// Portrait.
						if (deviceOrientation == DeviceOrientation.PortraitUpsideDown)
						{
							Screen.orientation = screenOrientation = UnityEngine.ScreenOrientation.PortraitUpsideDown;
						}
						else if (deviceOrientation == DeviceOrientation.Portrait)
						{
							Screen.orientation = screenOrientation = UnityEngine.ScreenOrientation.Portrait;
						}
						else
						if (UnityEngine.Screen.orientation != UnityEngine.ScreenOrientation.Portrait && UnityEngine.Screen.orientation != UnityEngine.ScreenOrientation.PortraitUpsideDown)
						{
							Screen.orientation = screenOrientation = UnityEngine.ScreenOrientation.Portrait;
						}
						else
						{
							screenOrientation = UnityEngine.Screen.orientation;
						}
					}
					else
					{
						Screen.autorotateToLandscapeLeft = true;
						Screen.autorotateToLandscapeRight = true;
						Screen.autorotateToPortrait = false;
						Screen.autorotateToPortraitUpsideDown = false;

						// Landscape makes the same choice, with LandscapeRight as the forced
						// default.
						if (deviceOrientation == DeviceOrientation.LandscapeLeft)
						{
							Screen.orientation = screenOrientation = UnityEngine.ScreenOrientation.LandscapeLeft;
						}
						else if (deviceOrientation == DeviceOrientation.LandscapeRight)
						{
							Screen.orientation = screenOrientation = UnityEngine.ScreenOrientation.LandscapeRight;
						}
						else
						if (UnityEngine.Screen.orientation != UnityEngine.ScreenOrientation.LandscapeLeft && UnityEngine.Screen.orientation != UnityEngine.ScreenOrientation.LandscapeLeft && UnityEngine.Screen.orientation != UnityEngine.ScreenOrientation.LandscapeRight)
						{
							UnityEngine.Screen.orientation = screenOrientation = UnityEngine.ScreenOrientation.LandscapeRight;
						}
						else
						{
							screenOrientation = UnityEngine.Screen.orientation;
						}
					}
					
					if (this.onOrientationChange != null)
					{
						this.onOrientationChange(orientation);
					}

					updateOrientation = true;
				}
			}
		}

		private void Update()
		{
			if (updateOrientation)
			{
				// Screen.orientation stays fixed until the screen reports the forced orientation,
				// so that rotation is applied first.
				if (UnityEngine.Screen.orientation == screenOrientation)
				{
					UnityEngine.Screen.orientation = UnityEngine.ScreenOrientation.AutoRotation;
					updateOrientation = false;
				}
			}
		}
	}
}
