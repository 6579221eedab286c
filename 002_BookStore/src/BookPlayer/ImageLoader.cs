using System;
using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// Loads images that WWW does not decode (.webp) into textures, with a cache.
	/// </summary>
	public class ImageLoader : MonoBehaviour
	{
		public Texture Get(string key, string path, TextureFormat format)
		{
			throw new NotImplementedException();
		}

		public void ClearCache()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// One image being loaded.
		/// </summary>
		public class Texture
		{
			public void Load()
			{
				throw new NotImplementedException();
			}

			public bool IsReady()
			{
				throw new NotImplementedException();
			}

			public Texture2D GetTexture()
			{
				throw new NotImplementedException();
			}

			public void Unload()
			{
				throw new NotImplementedException();
			}
		}
	}
}
