using System;
using BookStore;
using BookStore.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Start.StoreScene;

namespace Start
{
	/// <summary>
	/// The store's prefabs (a cover, the three kinds of category, shelves, the gift, the owl and
	/// the filler), made once per engine run: prefab assets outlive the scene, and
	/// EngineLoop.Reset destroys them, so they are made again after it.
	/// </summary>
	static partial class Prefabs
	{
		static BookM4 book;
		static Category category, coloringCategory, arCategory;
		static GameObject shelf, shelfTop, coloringShelfTop, owl, owlEmpty;
		static Gift gift;

		/// <summary>
		/// Another part adds to the prefabs here, once, when they are made.
		/// </summary>
		static partial void AddParts();

		public static void Set(BooksM4 books)
		{
			if (book == null)
			{
				book = Make(Book());
				category = Make(Category("Category", 5));
				coloringCategory = Make(Category("ColoringCategory", 3));
				arCategory = Make(Category("ArCategory", 5));
				shelf = Make(Add<LayoutElement>("Shelf", null)).gameObject;
				shelfTop = Make(Add<LayoutElement>("ShelfTop", null)).gameObject;
				coloringShelfTop = Make(Add<LayoutElement>("ColoringShelfTop", null)).gameObject;
				owl = Make(Add<Image>("Owl", null)).gameObject;
				owlEmpty = Make(Add<Image>("Empty", null)).gameObject;
				gift = Make(Gift());
				AddParts();
			}
			books.bookPrefab = book;
			books.categoryPrefab = category;
			books.categoryColoringPrefab = coloringCategory;
			books.categoryArPrefab = arCategory;
			books.shelfPrefab = shelf;
			books.shelfPrefabTop = shelfTop;
			books.shelfColoringPrefabTop = coloringShelfTop;
			books.prefabOwl = owl;
			books.owlEmptyGo = owlEmpty;
			books.giftPrefab = gift;
		}

		static T Make<T>(T root) where T : Component
		{
			EngineLoop.MakePrefab(root.gameObject);
			return root;
		}

		/// <summary>
		/// A cover: its button opens the book; the checkbox shows in delete mode.
		/// </summary>
		static BookM4 Book()
		{
			var b = Add<BookM4>("Book", null);
			Click(b, "OpenBook");
			b.observerOnCanvas = b.gameObject.AddComponent<ObserverOnCanvas>();
			b.observerOnCanvas.rect = b.GetComponent<RectTransform>();
			b.coverGroup = Add<CanvasGroup>("Cover", b.transform);
			b.coverImage = Add<RawImage>("Image", b.coverGroup.transform);
			b.itemsGroup = Add<CanvasGroup>("Items", b.transform);
			Transform items = b.itemsGroup.transform;
			b.titleText = Label("Title", items);
			b.lockGo = Node("Lock", items);
			b.allowDownloadGo = Node("Download", items);
			b.newGoText = Node("New", items);
			b.updateGoText = Node("Update", items);
			b.downloadProgressBar = Node("Progress", items);
			b.downloadProgress = Add<Image>("Fill", b.downloadProgressBar.transform);
			b.checkBox = Add<Toggle>("CheckBox", Hidden(Node("Check", b.transform)).transform);
			b.bookGlow = Glow(b.transform);
			b.bookGlow.presentImage = Hidden(Add<Image>("Present", b.bookGlow.transform));
			b.presentAnimator = Hidden(Node("PresentAnimation", b.transform));
			return b;
		}

		static Category Category(string name, int perRow)
		{
			var c = Add<Category>(name, null);
			c.gameObject.AddComponent<VerticalLayoutGroup>();
			c.categoryNameTarget = Add<LayoutElement>("Name", c.transform);
			c.categoryNameTarget.minHeight = 120;
			c.categoryLabel = Label("Label", c.categoryNameTarget.transform);
			c.shelfContainer = Add<VerticalLayoutGroup>("Shelves", c.transform);
			c.shelfTopContainer = Add<VerticalLayoutGroup>("TopShelves", c.transform);
			c.booksGridLayout = Add<AnimatedGridLayoutGroup>("Books", c.transform);
			c.booksGridLayout.constraintCount = perRow;
			return c;
		}

		/// <summary>
		/// The daily gift: its button opens the present; blank sprites for closed and open.
		/// </summary>
		static Gift Gift()
		{
			var g = Add<Gift>("Gift", null);
			Click(g, "OpenPresent");
			g.image = g.gameObject.AddComponent<Image>();
			g.normalSprite = new Sprite();
			g.openSprite = new Sprite();
			g.particles = new ParticleSystem[0];
			g.canvasGroup = Hidden(Add<CanvasGroup>("Coins", g.transform));
			g.coinsText = Label("Text", g.canvasGroup.transform);
			return g;
		}

		/// <summary>
		/// A button on target's object whose click calls target's method, kept by copies.
		/// </summary>
		internal static void Click(MonoBehaviour target, string method)
		{
			target.gameObject.AddComponent<Button>();
			var call = target.gameObject.AddComponent<ClickCall>();
			call.target = target;
			call.method = method;
		}
	}

	/// <summary>
	/// Stands in for a button's On Click entry set in a prefab: Instantiate copies target (remapped
	/// to the copy) and method, and each copy's Button calls the method on its own target.
	/// </summary>
	public class ClickCall : MonoBehaviour
	{
		public MonoBehaviour target;
		public string method;

		void Awake()
		{
			GetComponent<Button>().onClick.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, method));
		}
	}
}
