using System;
using UnityEngine;

namespace BookStore
{
	/// <summary>
	/// The book covers, by path and images version.
	/// </summary>
	public class CoversData : MonoBehaviour
	{
		/// <summary>
		/// The cover when it is already loaded, otherwise null.
		/// </summary>
		public Texture2D GetTexture2D(string path, int version)
		{
			throw new NotImplementedException();
		}

		public void LoadImage(string path, int version, Action<Texture2D> onComplete)
		{
			throw new NotImplementedException();
		}
	}
}
