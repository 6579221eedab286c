using System.Collections.Generic;
using UnityEngine;

namespace BookPlayer.UI
{
	/// <summary>
	/// Tells tracked texts when their font's texture has been rebuilt (FontTextureRebuilt, which
	/// Unity's Font.textureRebuilt event would call).
	/// </summary>
	public static class FontUpdateTracker
	{
		static readonly List<ITextTrack> texts = new List<ITextTrack>();

		public static void TrackText(ITextTrack text)
		{
			if (!texts.Contains(text))
			{
				texts.Add(text);
			}
		}

		public static void UntrackText(ITextTrack text)
		{
			texts.Remove(text);
		}

		public static void FontTextureRebuilt(Font font)
		{
			foreach (var text in texts.ToArray())
			{
				if (text.GetFont() == font)
				{
					text.FontTextureChanged();
				}
			}
		}
	}
}
