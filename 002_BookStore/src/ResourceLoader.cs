/*
 * Loads textures from Resources into RawImages and can release them again. Each image first tries
 * its path with the scene manager's retina suffix added and falls back to the plain path. Loading
 * can run automatically on enable and unloading on disable, each controlled by its own flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BookStore;

public class ResourceLoader : MonoBehaviour
{
	[Serializable]
	public class LoadImage
	{
		public RawImage rawImage;

		public string path;

		[NonSerialized]
		private Texture2D texture;

		public void Load()
		{
			// The suffixed path is tried first, so a plain image is used only when no retina
			// variant exists.
			texture = Resources.Load<Texture2D>(path + BookStore.ScenesManager.instance.retinaSuffix);
			if (texture == null)
			{
				NDebug.Log("not found retina image at path:", path);
				texture = Resources.Load<Texture2D>(path);
			}
			rawImage.texture = texture;
		}

		public void Unload()
		{
			// The RawImage's reference is cleared before the asset is unloaded.
			rawImage.texture = null;
			Resources.UnloadAsset(texture);
		}
	}

	public LoadImage[] images;

	public bool onEnableLoad;

	public bool onDisableUnload;

	public void LoadImages()
	{
		if (images != null)
		{
			foreach (LoadImage loadImage in images)
			{
				loadImage.Load();
			}
		}
	}

	public void UnloadImages()
	{
		if (images != null)
		{
			foreach (LoadImage loadImage in images)
			{
				loadImage.Unload();
			}
		}
	}

	public void OnEnable()
	{
		if (onEnableLoad)
		{
			LoadImages();
		}
	}

	public void OnDisable()
	{
		if (onDisableUnload)
		{
			UnloadImages();
		}
	}
}
