using UnityEngine;

namespace BookStore
{
	/// <summary>
	/// A rate-the-app item of the store scene.
	/// </summary>
	public class RateUs : MonoBehaviour
	{
	}
}
