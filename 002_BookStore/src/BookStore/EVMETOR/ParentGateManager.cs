/*
 * Forwards a parent-gate request, with its boolean result callback, to the assigned ParentGate.
 */
using System;
using UnityEngine;

namespace BookStore.EVMETOR
{
	public class ParentGateManager : MonoBehaviour
	{
		public ParentGate parentGate;

		public void Show(Action<bool> result)
		{
			parentGate.Show(result);
		}
	}
}
