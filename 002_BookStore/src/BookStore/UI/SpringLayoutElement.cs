using System;
using UnityEngine;

namespace BookStore.UI
{
	/// <summary>
	/// A layout element that places itself again as its scroll view moves.
	/// </summary>
	public class SpringLayoutElement : MonoBehaviour
	{
		public virtual void UpdatePosition()
		{
			throw new NotImplementedException();
		}
	}
}
