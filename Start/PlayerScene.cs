using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
	/// <summary>
	/// The player scene, "EVMETOR_Player": a placeholder until the player's issue builds it.
	/// </summary>
	public static class PlayerScene
	{
		public static void Register()
		{
			SceneManager.Register("EVMETOR_Player", delegate { new GameObject("PlayerScene"); });
		}
	}
}
