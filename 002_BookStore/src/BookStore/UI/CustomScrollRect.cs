namespace UnityEngine.UI
{
	/// <summary>
	/// The project's scroll view, with scrolling to a position. It is the project's own class,
	/// kept in the namespace its callers name. normalizedPosition runs from 0 (start: top or
	/// left) to 1 (end) along the scroll direction.
	/// </summary>
	public class CustomScrollRect : MonoBehaviour
	{
		public float normalizedPosition;

		/// <summary>
		/// Moves to position at once, or over time seconds after delay.
		/// </summary>
		public void ScrollTo(float position, float time = 0f, float delay = 0f)
		{
			Tween.Stop(this, "scroll-to");
			position = Mathf.Clamp01(position);
			if (time <= 0f && delay <= 0f)
			{
				normalizedPosition = position;
				return;
			}
			Tween.Value(time, delay).From(normalizedPosition).To(position).OnUpdate((f) => { normalizedPosition = f; }).Target(this).Tags("scroll-to").Start();
		}
	}
}
