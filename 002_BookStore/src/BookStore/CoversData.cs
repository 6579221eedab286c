using System;
using System.Collections.Generic;
using UnityEngine;

namespace BookStore
{
	/// <summary>
	/// The book covers, by path and images version. A cover is loaded once through
	/// AssetsManager.Load and kept while the store lives; callers that ask while it loads wait for
	/// the same load.
	/// </summary>
	public class CoversData : MonoBehaviour
	{
		private readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
		private readonly Dictionary<string, Action<Texture2D>> waiting = new Dictionary<string, Action<Texture2D>>();

		private static string Key(string path, int version)
		{
			return path + "#" + version;
		}

		/// <summary>
		/// The cover when it is already loaded, otherwise null.
		/// </summary>
		public Texture2D GetTexture2D(string path, int version)
		{
			Texture2D texture;
			textures.TryGetValue(Key(path, version), out texture);
			return texture != null ? texture : null;
		}

		/// <summary>
		/// onComplete gets the cover, or null when it could not be loaded.
		/// </summary>
		public void LoadImage(string path, int version, Action<Texture2D> onComplete)
		{
			Texture2D loaded = GetTexture2D(path, version);
			if (loaded != null)
			{
				onComplete(loaded);
				return;
			}
			string key = Key(path, version);
			if (waiting.ContainsKey(key))
			{
				waiting[key] += onComplete;
				return;
			}
			waiting[key] = onComplete;
			AssetsManager.instance.Load(path, version, (Texture2D texture) =>
			{
				Action<Texture2D> callbacks = waiting[key];
				waiting.Remove(key);
				if (texture != null)
					textures[key] = texture;
				callbacks(texture);
			});
		}

		void OnDestroy()
		{
			foreach (Texture2D texture in textures.Values)
				Destroy(texture);
			textures.Clear();
		}
	}
}
