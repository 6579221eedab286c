using UnityEngine;

namespace BookStore.EVMETOR
{
	/// <summary>
	/// The modal loading window; Show(Action) and Hide(Action) come from WindowBase. Its spinner
	/// turns while it is shown.
	/// </summary>
	public class Loading : WindowBase
	{
		public Transform spinner;

		public float turnsPerSecond = 1f;

		void Update()
		{
			if (spinner != null)
				spinner.localEulerAngles = new Vector3(0, 0, -360f * turnsPerSecond * Time.time);
		}
	}
}
