using System;
using UnityEngine;

namespace Store.Profile
{
	/// <summary>
	/// The error line of a sign-in view.
	/// </summary>
	public class AlertError : MonoBehaviour
	{
		public void ShowError(string text)
		{
			throw new NotImplementedException();
		}

		public void HideError()
		{
			throw new NotImplementedException();
		}

		public void HideErrorFast()
		{
			throw new NotImplementedException();
		}
	}
}
