/*
 * Builds the bookstore shelf screen from the current language data and keeps its controls in step.
 * CreateBooks destroys whatever it built before, then adds an AR category first, one category per
 * data category with its BookM4 items, an optional daily-bonus Gift, a filler item, bottom and top
 * shelf rows, and an owl on the last shelf; a language change repeats this. DeleteMode shows the
 * delete menu and pushes the flag to every BookM4 in listBooks, and DeleteBooks removes the ticked
 * ones. Preload caches BookStore.instance, which CreateBooks reads, before the first build.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BookStore.Structure;
using BookStore.UI;
using BookStore.EVMETOR;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace BookStore{
	public class BooksM4 : MonoBehaviour {
		public BookM4 bookPrefab;

        public Category categoryPrefab;
        public Category categoryColoringPrefab;
        public Category categoryArPrefab;

		public GameObject shelfPrefab;
        public GameObject shelfPrefabTop;
        public GameObject shelfColoringPrefabTop;
        public Transform contentContainer;
		
		public InputField searchField;
		
		public TopMenu deleteMenu;
		public TopMenu topMenu;
		public TopMenu topSettings;
		public SettingsView settingsView;
		public Button buttonBuyAll;
		public Text lblBuyAll;
		public Text lblBuyAllDiscount;
		public Text coinsText;
		public Text languageText;
		public Text deleteText;

        public Gift giftPrefab;
        
        public Banner bonusBanner;
        public GameObject prefabOwl;
        public CustomScrollRect booksScrool;
		
		
		/// <summary>
		/// Every BookM4 from the last build; delete mode, search and relabeling iterate over it.
		/// </summary>
		private List<BookM4> listBooks = new List<BookM4>();
        /// <summary>
        /// Holds the AR category at index 0 after each build with language data, then one entry per
        /// data category that has a book array.
        /// </summary>
        private List<Category> listCategories = new List<Category>();
        private Banner banner;
        private Gift gift;
		
		private BookStore bookStore;
        private bool deleteMode;
        public GameObject owlEmptyGo;

        public bool DeleteMode
        {
            get
            {
                return deleteMode;
            }
            set
            {
                if (deleteMode != value)
                {
                    deleteMode = value;

                    // Entering delete mode hides the top menu, settings bar and settings view;
                    // leaving it shows the top menu again but leaves settings hidden.
                    if (deleteMode)
                    {
                        deleteMenu.Show(null);
                        topMenu.Hide(null);
                        topSettings.Hide(null);
                        settingsView.Hide(null);
                        listBooks.ForEach((book) =>
                        {
                            book.DeleteMode = true;
                        });
                    }
                    else
                    {
                        topMenu.Show(null);
                        deleteMenu.Hide(null);
                        listBooks.ForEach((book) =>
                        {
                            book.DeleteMode = false;
                        });
                    }
                    deleteText.gameObject.SetActive(deleteMode);
                    if (listCategories.Count > 0)
                    {
                        // Only the first category, the AR one, is shifted, by the same offset for
                        // both values, and the offset returns to 0 on leaving delete mode.
                        listCategories[0].SetTopOffset(deleteMode ? 190 : 0, deleteMode ? 190 : 0);
                    }
                }

            }
        }

        public void Preload()
        {
            if (bookStore == null)
            {
                bookStore = BookStore.instance;
            }
            CreateBooks();
            RefreshCoins(true);
            RefreshBuyAll();
        }

        void Awake()
        {
            languageText.text = UserPreferences.instance.Language;
            UserPreferences.instance.onLanguageChange += LanguageChange;
            buttonBuyAll.onClick.AddListener(() =>
            {
                // Buying everything is behind the parent gate; BuyAll runs only when the gate is
                // passed.
                WindowsController.ShowParenGate((bool res) =>
                {
                    if (res)
                    {
                        BuyAll();
                    }
                });
            });
        }

        void OnDestroy()
        {
            UserPreferences.instance.onLanguageChange -= LanguageChange;
        }

        public void RefreshCoins(bool requestToServer = false, Action onComplete = null){
			NDebug.Log("RefreshCoins");
			// The cached count is shown at once; a server refresh, when asked for, overwrites it.
			coinsText.text = string.Format("{0}",BookStore.instance.data.coinsManager.CurentCoins);
            if (requestToServer)
            {
				BookStore.instance.data.coinsManager.RefreshCoinsCount((bool res) => 
                {
                    // The label is updated only on success and while the view and store still
                    // exist, but onComplete is called in every case, which Gift depends on to
                    // release its tap lock.
                    if (coinsText != null && BookStore.instance != null && res)
                    {
                        coinsText.text = string.Format("{0}", BookStore.instance.data.coinsManager.CurentCoins);
                    }
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                });
            }
        }
        public void RefreshBuyAll()
        {
        }

        public void RefreshBooks() {
			if(listBooks != null){
				listBooks.ForEach((book) =>
				{
					book.UpdateLabel();
				});
			}
            // Once the daily bonus is no longer available, the gift is removed from the shelf.
            BookStore.instance.data.bonusManager.GetAllBonuses((bool res) =>
            {
                if (!bookStore.data.bonusManager.CheckAvailable(BonusManager.BonusType.DailyBonus))
                {
                    if (gift != null)
                    {
                        Destroy(gift.gameObject);
                        gift = null;
                    }
                }
            });
            RefreshBuyAll();
		}
        private void AddArCategory()
        {
            Category arCategory = Instantiate(categoryArPrefab, contentContainer);
            arCategory.transform.localScale = Vector3.one;
            arCategory.transform.localPosition = Vector3.zero;
            // The AR category has no title and no books.
            arCategory.SetCategoryName(null);
            listCategories.Add(arCategory);
        }
		private void CreateBooks(){
            foreach (var b in listBooks)
            {
                Destroy(b.gameObject);
            }
            listBooks.Clear();
            foreach (var c in listCategories)
            {
                Destroy(c.gameObject);
            }
            listCategories.Clear();
            gift = null;
            // Without language data the screen is left empty after the teardown above.
            if (bookStore.data.CurrentLanguageData == null) return;
            AddArCategory();
			Structure.Category[] categories = bookStore.data.CurrentLanguageData.categories; 
			bool hasGift = false;
			int lastCategoryIndex = categories.Length - 1;
			for(int ci = 0; ci < categories.Length; ci++){
				var category = categories[ci];
				// Categories without a book array get neither a category object nor shelves.
				if(category.books == null) continue;

				var type = category.type;
				Category pref = categoryPrefab;
				var topPref = shelfPrefabTop;
				float oneLineCount = 5f;
				// Cartoon and coloring categories use their own prefabs and three items per shelf
				// row; all others take five.
				if (type == Structure.Book.Type.InteractiveСartoon || type == Structure.Book.Type.Coloring2D || type == Structure.Book.Type.Coloring3D)
                {
                    pref = categoryColoringPrefab;
                    oneLineCount = 3;
                    topPref = shelfColoringPrefabTop;
                }
                Category ctg = Instantiate(pref, contentContainer);
				ctg.transform.localScale = Vector3.one;
                ctg.transform.localPosition = Vector3.zero;
				// The first data category is shown without a title.
				ctg.SetCategoryName(ci == 0 ? null : category.title);
				listCategories.Add(ctg);
				Book[] bookList = category.books;
                foreach(var book in bookList){
					BookM4 newBook = BookM4.CreateBook(bookPrefab,book, ctg.booksGridLayout.transform);
                    newBook.LoadData();
					newBook.UpdateLabel();
					// Items here load their cover immediately, so the observer is turned off.
					newBook.EnableObserver = false;
					listBooks.Add(newBook);
				}
                ctg.isAnimatable(false);
                bool haveGift = false;
                // Only one gift per build: it goes into the first five-per-row category reached
                // while the daily bonus is available.
                if (oneLineCount == 5 && !hasGift)
				{
					if (bookStore.data.bonusManager.CheckAvailable(BonusManager.BonusType.DailyBonus))
                    {
                        var coins = bookStore.data.bonusManager.GetCoins(BonusManager.BonusType.DailyBonus);
                        // The gift shows the daily bonus coin amount and joins this category's
                        // book grid.
                        gift = Gift.Create(giftPrefab, coins);
                        gift.transform.SetParent(ctg.booksGridLayout.transform);
                        gift.transform.localPosition = Vector3.zero;
                        gift.transform.localScale = Vector3.one;
                        // Random.Range with ints excludes the max. The sibling index is counted in
                        // the grid's children, as is this category's book count.
                        gift.transform.SetSiblingIndex(UnityEngine.Random.Range(1, bookList.Length));
                        hasGift = true;
                        haveGift = true;
					}
                    // isAnimatable(true) is set for every five-per-row category reached while no
                    // gift has been placed, whether or not the bonus was available.
                    ctg.isAnimatable(true);
				}
                // The filler is added before counting, so it takes up a grid slot.
                CreateEmpty(ctg.booksGridLayout.transform);
                Transform owlParent = null;
				// Rows are the grid's children (books, gift, filler) divided by items per row and
				// rounded up, with one extra slot in the last category. Example: 8 books, a gift
				// and a filler make 10 children, so 2 rows at five per row, or ceil(11 / 5) = 3 in
				// the last category.
				int shelfCount = Mathf.CeilToInt((((float)ctg.booksGridLayout.transform.childCount + (ci == lastCategoryIndex ? 1 : 0)) /oneLineCount));
                for (int i = 0; i < shelfCount; i++)
                {
                    // Each row gets a bottom shelf and a top shelf, both sized to the category's
                    // minimum shelf height.
                    GameObject shelf = Instantiate(shelfPrefab);
                    shelf.transform.SetParent(ctg.shelfContainer.transform);
                    shelf.transform.localPosition = Vector3.zero;
                    shelf.transform.localScale = Vector3.one;
                    LayoutElement shelfLayout = shelf.GetComponent<LayoutElement>();
                    shelfLayout.minHeight = ctg.shelfMinHeight;

                    GameObject topShelf = Instantiate(topPref);
                    topShelf.transform.SetParent(ctg.shelfTopContainer.transform);
                    topShelf.transform.localPosition = Vector3.zero;
                    topShelf.transform.localScale = Vector3.one;
                    LayoutElement topShelfLayout = topShelf.GetComponent<LayoutElement>();
                    topShelfLayout.minHeight = ctg.shelfMinHeight;
                    // The owl sits on the top shelf of the very last row of the last category.
                    if (i == shelfCount - 1 && ci == lastCategoryIndex)
                    {
                        owlParent = topShelf.transform;
                    }
                }
                if(owlParent != null)
                {
                    GameObject owl = Instantiate(prefabOwl);
                    owl.transform.SetParent(owlParent);
                    owl.transform.localPosition = new Vector3(1000, 20, 0);
                    owl.transform.localScale = Vector3.one; 
                }
			}
            if (listBooks.Count > 0)
            {
                // The first book belongs to the first data category, since the AR category holds
                // none; it is the only one offered a glow.
                listBooks[0].CheckGlow();
            }
		}

        public void ShowLanguageWindow()
        {
            WindowsController.instance.languagesPopup.Show();
        }
		
		public void ShowBuyCoinsWindow(){
			// The coin shop opens only online; offline, a localized error is shown instead.
			if(EVMETOR.Misc.InternetAvailable()){
				UserPreferences.instance.SetEvent("store/plus_clicked");
				WindowsController.instance.buyCoinsPopup.Show();
			}else{
				WindowsController.ShowConnectionError2(LocalizationManager.GetTermTranslation("alert_btn_okay"),LocalizationManager.GetTermTranslation("offline_error_need_internet"),null,LocalizationManager.GetTermTranslation("alert_title_message"));
			}
		}

        public void ShowSettings(bool useParentGate = true)
        {
            // With useParentGate false the settings open without the gate.
            if (useParentGate)
            {
                WindowsController.instance.parentGate.Show(delegate (bool res)
                {
                    if (res)
                    {
                        topMenu.Hide(null);
                        topSettings.Show(null);
                        settingsView.Show(null);
                    }
                });
            }
            else
            {
                topMenu.Hide(null);
                topSettings.Show(null);
                settingsView.Show(null);
            }
        }

        public void HideSettings()
        {
            topSettings.Hide(null);
            topMenu.Show(null);
            settingsView.Hide(()=>
            {
                     
            });
        }

        public void SetDeleteMode(bool value)
        {
            // The settings view is hidden before delete mode changes.
            settingsView.Hide(null);
            DeleteMode = value;
        }

        public void DeleteBooks(){
			// Each BookM4 deletes itself only if its checkbox is visible and ticked.
			listBooks.ForEach((book) =>
			{
				book.DeleteBook();
			});

			DeleteMode = false;
		}

		public void Search(){
			if(listBooks == null || searchField == null) return;
			// The search is trimmed and case-insensitive; an empty query matches every title, so
			// all books show again. Only BookM4 items are filtered; the gift and filler stay
			// visible.
			string text = searchField.text.Trim().ToLower();
			
			foreach(var book in listBooks){
				book.gameObject.SetActive(book.bookData.title.ToLower().Contains(text));
			}
		}

		private void LanguageChange(){
			languageText.text = UserPreferences.instance.Language;
			// A language change rebuilds all categories and books from scratch.
			CreateBooks();
		}

        public void BuyAll()
        {
			NDebug.Log("BuyAll");
			// Offline, an error is shown and no purchase starts.
			if(!EVMETOR.Misc.InternetAvailable()){
                WindowsController.ShowConnectionError(() => 
                {
                }, () => 
                {
                });
			    return;
            }
			// The product id is a fixed prefix plus the user's A/B test value, and the same id is
			// sent with the click event.
			var inapID = "com.alsanix.allbooks." + UserPreferences.instance.InAppAbTest;
            Hashtable data = new Hashtable();
			data.AddValue("inapID",inapID);
			UserPreferences.instance.SetEvent("buy_all/clicked",null,null,null,data);
            // Only success changes state; failure and cancel just log.
            Billing.instance.Purchase(inapID, () => 
            {
                NDebug.Log("inapp: SUCCESS");
                UserPreferences.instance.metricEvents.BuyCoins(inapID);
                RefreshBooks();
				UserPreferences.instance.BuyAllUsed = true;
            }, () => {
                NDebug.Log("inapp: FAILED");
            }, () => { 
                NDebug.Log("inapp: CANCELED");
            });
        }

        public void CreateEmpty(Transform parent = null)
        {
            // Without a parent, the filler goes into the first category's grid.
            if (parent == null)
            {
                parent = listCategories[0].booksGridLayout.transform;
            }
            // The filler is added only when the grid already holds more than three children, and
            // always as the last one.
            if (parent.childCount > 3)
            {
                GameObject owlEmpty = Instantiate(owlEmptyGo);
                owlEmpty.transform.SetParent(parent);
                owlEmpty.transform.SetAsLastSibling();
            }
        }
	}
}
