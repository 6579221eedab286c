/*
 * Binds one shelf item to a Book and shows its cover, title and status badges, sending a tap
 * either to the player or to the buy window. Assigning bookData moves the download-progress
 * handlers (the book's and its trial version's) and the like handler from the old book to the new
 * one, and resets the view through Clear. Cover loading is lazy: PreLoad hooks the canvas observer
 * so that UpdateLabel and LoadData run when the item comes inside the canvas. The destroyed flag
 * means no cover is shown; it starts true, becomes false once a texture is set, and Clear puts it
 * back.
 */
using UnityEngine;
using BookStore.Structure;
using System;
using BookStore.UI;
using UnityEngine.UI;
using BookStore.EVMETOR;

namespace BookStore{
	public class BookM4 : MonoBehaviour {
		public event Action<BookM4> OnLikeChanged;
		public event Action<BookM4> OnChecked;
		
		private BookStore bookStore;
		
		#region Variables
        public BookGlow bookGlow;
        public RawImage coverImage;
		public Text titleText;
		public GameObject downloadProgressBar;
		public Image downloadProgress;
		public Toggle checkBox;
		public ObserverOnCanvas observerOnCanvas;
		public CanvasGroup coverGroup;
		public CanvasGroup itemsGroup;
        public GameObject bgGo;
		public GameObject lockGo;
        public GameObject allowDownloadGo;
        public GameObject newGoText;
        public GameObject updateGoText;
        [NonSerialized]
        public Structure.Category curentCategory = null;
        [NonSerialized]
        public int listingOrder;
		[NonSerialized] public bool isShelfBook = false;
		public GameObject presentAnimator;
		public AudioClip likeSound;
		public AudioClip freeSound;
        private bool destroyed = true;

        private Tween.Base tween;
		
		private Canvas itemsCanvas;
		
        private Book _bookData;
        public Book bookData
        {
            get
            {
                return _bookData;
            }
            set
            {
				// Null unhooks every handler from the old book, so its events stop calling this
				// view; OnDestroy relies on this.
				if(value == null){
					Clear();
					if(_bookData != null){
						_bookData.OnBookDownloadProgress -= UpdateDownloadProgress;
						if(_bookData.HasTrial){
							Book trialBook = _bookData.GetTrialVersion;
							if(trialBook != null){
								trialBook.OnBookDownloadProgress -= UpdateDownloadProgress;
							}
						}
						_bookData.onLikeChange -= UpdateLabel;
					}
					_bookData = null;
				}else{
					// Assigning a book with the same key as the current one does nothing: there is
					// no resubscribe and no reset.
					if(_bookData == null || _bookData.key != value.key){
						if(_bookData != null){
							_bookData.OnBookDownloadProgress -= UpdateDownloadProgress;
							if(_bookData.HasTrial){
								Book trialBook = _bookData.GetTrialVersion;
								if(trialBook != null){
									trialBook.OnBookDownloadProgress -= UpdateDownloadProgress;
								}
							}
							_bookData.onLikeChange -= UpdateLabel;
						}
						_bookData = value;
						// Clear runs after _bookData is replaced; it returns at once while no
						// cover is shown.
						Clear();
						
						_bookData.OnBookDownloadProgress += UpdateDownloadProgress;
						if(_bookData.HasTrial){
							Book trialBook = _bookData.GetTrialVersion;
							if(trialBook != null){
								trialBook.OnBookDownloadProgress += UpdateDownloadProgress;
							}
						}
						_bookData.onLikeChange += UpdateLabel;
						// Books not in the download queue pass 2, which is outside the (-1, 1)
						// range UpdateDownloadProgress shows, so the bar stays hidden.
						UpdateDownloadProgress(BooksDownloadManager.instance.InDownloadQueue(_bookData) ? _bookData.DownloadProgress : 2);
					}
				}
            }
        }
		
		private bool deleteMode = false;
		
		public bool DeleteMode{
			get{
                return deleteMode;
			}
			set{
				if(deleteMode != value){
                    // && binds tighter than ||, so the item has something to delete when it has
                    // downloaded content not shipped in streaming assets, or when it is queued for
                    // download; only then does the checkbox row appear in delete mode.
                    bool haveBook = AssetsManager.instance.HasDownloadedContent(bookData) && !AssetsManager.instance.HasBookStreamingAssetsData(bookData.key) || BooksDownloadManager.instance.InDownloadQueue(bookData);
					deleteMode = value;
                    checkBox.transform.parent.gameObject.SetActive(haveBook && value);
					UpdateLabel();
				}
			}
		}
		
		/// <summary>
		/// More items are placeholders with no book background; setting More also clears any cover.
		/// </summary>
		private BookItemType bookItemType = BookItemType.Book;
		
		public BookItemType ItemType{
			get{
				return bookItemType;
			}

			set{
				bookItemType = value;
                bgGo.SetActive(bookItemType == BookItemType.Book);
                if(bookItemType == BookItemType.More)
                {
                    Clear();
                }
			}
		}



		public bool EnableObserver{
			get{
				return observerOnCanvas.enabled;
			}
			set{
				observerOnCanvas.enabled = value;
			}
		}
		
		public bool IsOpen{
			get{
				if(bookData == null){
					return false;
				}
				return bookData.IsOpen;
			}
		}
		#endregion
		
		
		#region Unity methodes
		
		/// <summary>
		/// bookData is set before parenting; PreLoad reads BookStore.instance, so the store must
		/// exist by then.
		/// </summary>
		public static BookM4 CreateBook(BookM4 bookPrefab,Book book,Transform parent){
			BookM4 newBook = Instantiate(bookPrefab);
			newBook.bookData = book;
            newBook.transform.SetParent(parent);
            newBook.transform.localScale = Vector3.one;
            newBook.transform.localPosition = Vector3.zero;
            newBook.PreLoad();
			return newBook;
		}

        public void PreLoad()
        {
            observerOnCanvas.canvas = BookStore.instance.canvas;
            // Loads run only on entering the canvas, and only when no cover is shown yet, so
            // scrolling back in does not reload.
            observerOnCanvas.onStatusChange = (ObserverOnCanvas.Status status) =>
            {
				if(ItemType == BookItemType.More) return;
                if (status == ObserverOnCanvas.Status.Inside)
                {
                    if (!destroyed || coverImage.texture != null)
                    {
                        return;
					}
                    UpdateLabel();
                    LoadData();
                }
            };

        }
		
		private void Awake(){
			bookStore = BookStore.instance;
        }
		
		/// <summary>
		/// Clearing bookData unhooks this view from the Book's events before it goes away.
		/// </summary>
		private void OnDestroy() {
			bookData = null;
		}
		
		#endregion
		
		public void Clear(){
			// Already cleared views return at once, so repeat calls do nothing.
			if(destroyed) return;
			if (tween != null)
			{
				tween.Stop();
				tween = null;
			}
            destroyed = true;
            coverImage.texture = null;
			coverGroup.gameObject.SetActive(false);
			itemsGroup.alpha = 0;
			coverGroup.alpha = 0;
			// All OnChecked and OnLikeChanged subscribers are dropped, so whoever reuses the item
			// must subscribe again.
			OnChecked = null;
			OnLikeChanged = null;
		}
		
		public  void OpenBook(){
            // Read before bookGlow.StopAll runs, since the present state decides whether the gift
            // animation plays.
            bool presentShown = bookGlow.presentImage.gameObject.activeSelf;
            bookData.IsClicked = true;
            bookGlow.StopAll();
            bookData.IsNew = false;
			UpdateLabel();
            // In delete mode the tap still marks the book clicked and not new, but opens nothing
            // and sends no metric.
            if (DeleteMode) return;
            UserPreferences.instance.metricEvents.BookClick(bookData);
            if (presentShown)
            {
                this.PlaySound(freeSound);
                presentAnimator.SetActive(true);
                // The present animation gets 1.2 seconds before the book actually opens.
                Tween.Delay(1.2f, () =>
                {
                    presentAnimator.SetActive(false);
                    OpenBookRun();
				}).Target(this).Start();
            }
            else
            {
                OpenBookRun();
            }
		}

        private void OpenBookRun()
        {
            bool open = IsOpen;
            bool needToDownloadBook = open && (!AssetsManager.instance.IsBookDownloaded(bookData) || AssetsManager.instance.IsPartiallyDownloaded(bookData));
            bool needToUpdateBook = !needToDownloadBook && AssetsManager.instance.IsBookNeedToUpdate(bookData);
            
            // Only an open, fully downloaded, up-to-date, non-coloring book goes straight to the
            // player; the update, download, locked and coloring cases all show the buy window.
            if (!needToUpdateBook && !needToDownloadBook && open && !bookData.isColoring)
            {
                ScenesManager.instance.SwitchToPlayer(bookData);
            } 
            else if (needToUpdateBook)
            {
                WindowsController.instance.buyBookWindow.Show(bookData);
            }
            else if (needToDownloadBook)
            {
				WindowsController.instance.buyBookWindow.Show(bookData);
            }
            else
            {

				WindowsController.instance.buyBookWindow.Show(bookData);
            }
        }

		public void DeleteBook(){
			// Acts only when the checkbox is visible and ticked, then leaves delete mode for this
			// item.
			if(checkBox.gameObject.activeSelf && checkBox.isOn){
				BooksDownloadManager.instance.DeleteBook(bookData);
				UserPreferences.instance.SetEvent("book/delete", bookData.key);
				DeleteMode = false;
			}
		}
        private void UpdateDownloadProgress(float progress) {
            // The fill runs opposite to progress: 0.3 gives a 0.7 fill, and the bar hides at 1 or
            // more.
            downloadProgressBar.SetActive(progress < 1 && progress > -1);
            downloadProgress.fillAmount = 1 - progress;
            UpdateLabel();
        }
		
		public void UpdateLabel(){
			if(bookData == null){
				return;
			}

            titleText.text = bookData.title;
			bool open = IsOpen;
            // A book needs downloading only if it is open and either missing or partial; the
            // update badge is considered only when no download is needed, so the two never show
            // together.
            bool needToDownloadBook = open && (!AssetsManager.instance.IsBookDownloaded(bookData) || AssetsManager.instance.IsPartiallyDownloaded(bookData));
            bool needToUpdateBook = !needToDownloadBook && AssetsManager.instance.IsBookNeedToUpdate(bookData);
			bool haveNew = bookData.IsNew;
			// All badges are hidden in delete mode; the lock shows for books that are not open.
			lockGo.SetActive(!open && !DeleteMode);
            allowDownloadGo.SetActive(needToDownloadBook && !DeleteMode);
            updateGoText.SetActive(needToUpdateBook && !DeleteMode);
            newGoText.SetActive(haveNew && !DeleteMode);
		}
		
		public void RefreshImage(){
			if(bookData == null){
				return;
			}
            if (!destroyed || coverImage.texture != null)
            {
                return;
            }
			UpdateLabel();
			
			// Takes the texture synchronously from the covers cache; on null the view stays empty
			// and destroyed stays true, so LoadData can still fetch it later.
			Texture2D texture = bookStore.coversData.GetTexture2D(bookData.CoverPath,bookData.imagesVersion);
			if(texture != null){
				destroyed = false;
				coverImage.texture = texture;
				// Unlike LoadData, a cached cover appears at full alpha with no fade.
				coverGroup.alpha = 1;
				itemsGroup.alpha = 1;
				coverGroup.gameObject.SetActive(true);
				itemsGroup.gameObject.SetActive(true);
			}
		}
		
		public void LoadData(){
            if (!destroyed || coverImage.texture != null)
            {
                return;
            }
			coverGroup.alpha = 0;
			itemsGroup.alpha = 0;
			// The callback is dropped when a cover has been set meanwhile or the texture is null.
			bookStore.coversData.LoadImage(bookData.CoverPath,bookData.imagesVersion, (Texture2D texture) => {
                if (!destroyed || texture == null || coverImage.texture != null)
                {
                    return;
				}
				coverImage.texture = texture;
				destroyed = false;
				CoverAnimate();
				// Once the cover is shown the observer is switched off, so it triggers no further
				// loads.
				observerOnCanvas.enabled = false;
			});
		}
		
		void CoverAnimate(){
			coverGroup.alpha = 0;
			itemsGroup.alpha = 0;
            coverGroup.gameObject.SetActive(true);
			itemsGroup.gameObject.SetActive(true);
			// Kept in tween so Clear can stop the 0.25 second fade if the item is reset
			// mid-animation.
			tween = Tween.Value(tweenTime: 0.25f).From(0f).To(1f).OnUpdate((f) =>
			{
				coverGroup.alpha = f;
				itemsGroup.alpha = f;

			}).Start();
		}

        public void CheckGlow()
        {
            if (bookData == null)
            {
                return;
            }
            // Only books never clicked get the glow.
            if (bookData.IsClicked)
            {
                return;
            }
            bookGlow.SetGlowColor(EVMETOR.Misc.HexToColor("1CC6FFFF"));
            bookGlow.StartAll();
        }

        public enum BookItemType
        {
            Book = 0,
            More = 1,
        }
    }
}
