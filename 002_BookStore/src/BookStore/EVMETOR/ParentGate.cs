using System;
using UnityEngine;

namespace BookStore.EVMETOR
{
	/// <summary>
	/// The gate that asks for a grown-up before a guarded action.
	/// </summary>
	public class ParentGate : MonoBehaviour
	{
		/// <summary>
		/// result gets true when the gate is passed.
		/// </summary>
		public void Show(Action<bool> result)
		{
			throw new NotImplementedException();
		}
	}
}
