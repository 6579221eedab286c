using UnityEngine;

namespace BookPlayer.UI
{
	/// <summary>
	/// A text that FontUpdateTracker rebuilds when its font's texture changes.
	/// </summary>
	public interface ITextTrack
	{
		Font GetFont();
		void FontTextureChanged();
	}
}
