using System;

namespace UnityEngine.UI
{
	/// <summary>
	/// The project's scroll view, with scrolling to a position. It is the project's own class,
	/// kept in the namespace its callers name.
	/// </summary>
	public class CustomScrollRect : MonoBehaviour
	{
		public void ScrollTo(float position, float time = 0f, float delay = 0f)
		{
			throw new NotImplementedException();
		}
	}
}
