using System;
using UnityEngine;
using BookPlayer;

namespace FlipBook
{
	/// <summary>
	/// The 3D book that 3D books are shown in. It follows the player's scene changes: the cover is
	/// closed while the scene is not a page (the main menu), opens on the first page shown and
	/// closes when the reader leaves the pages; from page to page one page turns over, right to
	/// left going forward and left to right going back. While it moves, processing is set, so the
	/// player starts no other switch. The open pages carry their scene's LeftPage and RightPage
	/// materials. The camera looks at a 3D page from the front, where the reader may turn it by
	/// hand, and at any other scene from the top.
	/// </summary>
	public class Book : MonoBehaviour
	{
		[NonSerialized]
		public Player player;
		[NonSerialized]
		public bool processing;
		public CameraControl cameraControl;
		public float flipTime = 1f;

		private Scene shown;

		void Start()
		{
			cameraControl.cover.progress = 1;
			player.onDoneSceneChange += OnDoneSceneChange;
			// The first switch of a load may have ended before this book started.
			OnDoneSceneChange();
		}

		void OnDestroy()
		{
			Tween.Stop(this);
			if (player != null)
			{
				player.onDoneSceneChange -= OnDoneSceneChange;
			}
		}

		private void OnDoneSceneChange()
		{
			Scene from = shown;
			Scene to = player.GetCurrentScene();
			if (to == from)
			{
				return;
			}
			shown = to;

			cameraControl.cameraView = to != null && to.type == Scene.Type.Scene3D ? CameraView.Front : CameraView.Top;

			Cover cover = cameraControl.cover;
			int fromIndex = from == null ? -1 : Array.IndexOf(player.project.pages, from);
			int toIndex = to == null ? -1 : Array.IndexOf(player.project.pages, to);
			if (fromIndex < 0 && toIndex < 0)
			{
				return;
			}

			float startBook = cover.bookProgress;
			float endBook = toIndex < 0 ? startBook : toIndex / (float)Mathf.Max(1, player.project.pages.Length - 1);
			bool flip = fromIndex >= 0 && toIndex >= 0;
			bool forward = toIndex > fromIndex;
			// The cover opens from 1 (closed) to 0, or closes from 0 to 1.
			float startCover = fromIndex < 0 ? 1 : 0;
			float endCover = toIndex < 0 ? 1 : 0;

			if (flip)
			{
				cover.flipSide = forward ? Cover.FlipSide.right2left : Cover.FlipSide.left2right;
				// The turning page shows the page it leaves on its front and the one it brings on
				// its back; underneath lie the page that stays and the one being uncovered.
				SetPages(cover, forward ? from.LeftPage : to.LeftPage, forward ? to.RightPage : from.RightPage);
				cover.flippingPageMaterialsInstance[0] = forward ? from.RightPage : from.LeftPage;
				cover.flippingPageMaterialsInstance[1] = forward ? to.LeftPage : to.RightPage;
				cover.activateFlippingPages = true;
			}
			else if (toIndex >= 0)
			{
				SetPages(cover, to.LeftPage, to.RightPage);
			}

			processing = true;
			Tween.Value(flipTime, 0f).OnUpdate((f) =>
			{
				cover.bookProgress = Mathf.Lerp(startBook, endBook, f);
				if (flip)
				{
					cover.pagesProgress = f;
				}
				else
				{
					cover.progress = Mathf.Lerp(startCover, endCover, f);
				}
			}).Target(this).OnComplete(() =>
			{
				if (flip)
				{
					SetPages(cover, to.LeftPage, to.RightPage);
					cover.pagesProgress = 0;
				}
				processing = false;
			}).Start();
		}

		// The last two page materials are the left and the right page.
		private static void SetPages(Cover cover, Material left, Material right)
		{
			Material[] pages = cover.pagesMaterialsInstance;
			pages[pages.Length - 2] = left;
			pages[pages.Length - 1] = right;
			cover.materialsChanged = true;
		}
	}
}
