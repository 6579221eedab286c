using System;
using System.Collections.Generic;
using UnityEngine;

namespace BookPlayer
{
	/// <summary>
	/// Loads images that WWW does not decode (.webp) into textures of a given format and the
	/// image's size, one per key, with a cache.
	/// </summary>
	public class ImageLoader : MonoBehaviour
	{
		readonly Dictionary<string, Texture> cache = new Dictionary<string, Texture>();

		public Texture Get(string key, string path, TextureFormat format)
		{
			Texture texture;
			if (!cache.TryGetValue(key, out texture))
			{
				cache[key] = texture = new Texture { path = path, format = format };
			}
			return texture;
		}

		public void ClearCache()
		{
			foreach (var texture in cache.Values)
			{
				texture.Unload();
			}
			cache.Clear();
		}

		/// <summary>
		/// One image being loaded. A failed load is ready with no texture; an unloaded one loads
		/// again on the next Load.
		/// </summary>
		public class Texture
		{
			internal string path;
			internal TextureFormat format;
			WWW www;
			Texture2D texture;
			bool ready;

			public void Load()
			{
				if (www == null && !ready)
				{
					www = new WWW(path[0] == '/' || path[1] == ':' ? "file://" + path : path);
				}
			}

			public bool IsReady()
			{
				if (!ready && www != null && www.isDone)
				{
					// The image gives the size; the texture keeps the format asked for.
					var image = new Texture2D(2, 2);
					if (www.error == null && image.LoadImage(www.bytes))
					{
						texture = new Texture2D(image.width, image.height, format, false);
					}
					UnityEngine.Object.Destroy(image);
					www.Dispose();
					www = null;
					ready = true;
				}
				return ready;
			}

			public Texture2D GetTexture()
			{
				return texture;
			}

			public void Unload()
			{
				if (www != null)
				{
					www.Dispose();
					www = null;
				}
				if (texture != null)
				{
					UnityEngine.Object.Destroy(texture);
					texture = null;
				}
				ready = false;
			}
		}
	}
}
