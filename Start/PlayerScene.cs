using BookPlayer;
using BookPlayer.Misc;
using BookPlayer.SceneSwitchEffects;
using BookStore;
using BookStore.Structure;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Start
{
	/// <summary>
	/// The player scene, "EVMETOR_Player", made in code: the Player with its binding to the store,
	/// HUD, popup canvas, fonts and switch effect, wired as the inspector would (the EventSystem
	/// is the boot scene's). Each book scene brings its own camera (SceneCamera). The 3D and AR
	/// prefabs are added in AddPrefabs (a partial method).
	/// </summary>
	public static partial class PlayerScene
	{
		public const string Name = "EVMETOR_Player";

		/// <summary>
		/// What one build of the scene made, for the parts that add to it.
		/// </summary>
		internal class Parts
		{
			public Player player;
			public PlayerStoreBinding binding;
		}

		static partial void AddPrefabs(Parts parts);

		internal static void Build()
		{
			var s = new Parts();

			var go = new GameObject("Player");
			var player = s.player = go.AddComponent<Player>();
			player.materialPool = go.AddComponent<MaterialPool>();
			player.defaultSceneSwitchEffect = go.AddComponent<ScreenFadeEffect>();
			player.fonts = new[] { new Font("Default") };
			player.clickSound = Clip("click");
			s.binding = player.playerStoreBinding = go.AddComponent<PlayerStoreBinding>();
			s.binding.player = player;

			player.hud = Child("HUD", go).AddComponent<HUD>();
			player.hud.popupButtons = player.hud.gameObject.AddComponent<PopupButtons>();
			player.hud.loadingIndicator = Child("LoadingIndicator", player.hud.gameObject);
			player.hud.loadingIndicator.SetActive(false);

			player.popupCanvas = Child("PopupCanvas", go).AddComponent<PopupCanvas>();
			player.popupCanvas.canvas = player.popupCanvas.gameObject.AddComponent<Canvas>();
			player.popupCanvas.fadeCanvas = Child("PopupFade", go).AddComponent<Canvas>();
			player.popupCanvas.gameObject.SetActive(false);
			player.popupCanvas.fadeCanvas.gameObject.SetActive(false);

			player.onDoneSceneChange += delegate
			{
				if (player.GetCurrentScene() != null) Debug.Log("player shows " + player.GetCurrentScene().data["name"]);
			};
			AddPrefabs(s);
			Debug.Log("player scene opened");
		}

		/// <summary>
		/// Opens a catalogue book as the store does (Program's --open): downloads it through
		/// BooksDownloadManager when it is not on disk, as the book popup's download button does (with
		/// Settings' choice of downloader), then ScenesManager.SwitchToPlayer, which the read button calls.
		/// </summary>
		public static void Open(string key)
		{
			ScenesManager scenes = ScenesManager.instance;
			Book book = System.Array.Find(scenes.data.CurrentLanguageData.books, b => b.key == key);
			if (global::BookStore.AssetsManager.instance.IsBookDownloaded(book))
			{
				scenes.SwitchToPlayer(book);
				return;
			}
			System.Action<Book> opened = null;
			opened = b =>
			{
				if (b != book) return;
				BooksDownloadManager.instance.OnBookDownloaded -= opened;
				scenes.SwitchToPlayer(b);
			};
			BooksDownloadManager.instance.OnBookDownloaded += opened;
			BooksDownloadManager.instance.DownloadBook(book);
		}

		static GameObject Child(string name, GameObject parent)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go;
		}
	}
}
