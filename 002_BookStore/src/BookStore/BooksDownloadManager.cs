/*
 * Queues book downloads and runs at most one at a time. Book statuses are kept in a dictionary
 * keyed by book key, and the pause, resume, delete and purge methods all edit it. DownloadBook
 * either starts a book or just queues an unpaused entry when another book already holds the slot.
 * Starting means fetching the book's link from AccountManager and handing it to AssetsManager.
 * Every end of a running download goes through a finalize step that drops or pauses the entry,
 * frees the slot and starts the first unpaused entry left. The lookup, resume, pause and delete
 * methods treat a book's trial version as the same book.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BookStore.Structure;
using UnityEngine;
using Book = BookStore.Structure.Book;

/// <summary>
/// Manager with book downloading queque
/// </summary>
namespace BookStore
{
	public class BooksDownloadManager : MonoBehaviour
	{
		/// <summary>
		/// One queue entry. PauseDownload swaps in a fresh instance rather than editing this one,
		/// so finalize can tell by reference whether the entry it started is still in place.
		/// </summary>
		public class DownloadingStatus
		{
			/// <summary>
			/// Cancel action handed back by AssetsManager for a running download, and null for
			/// entries that are only queued or paused. The pause, remove and delete methods call it
			/// when it is set.
			/// </summary>
			public Action callBack;
			public Book bookData;
			/// <summary>
			/// Paused entries are skipped when finalize picks the next book to start.
			/// </summary>
			public bool isPaused;
			public float progress;
			
			public DownloadingStatus(Book data, bool paused, Action callbackAction)
			{
				isPaused = paused;
				bookData = data;
				callBack = callbackAction;
			}
		}
		
		/// <summary>
		/// Set in Awake, so the last instance to wake is the one other code reaches.
		/// </summary>
		public static BooksDownloadManager instance;
		public AudioClip completeSound;
		public event Action<Book> OnBookDownloaded;
		public event Action<Book> onStartDownload;
		/// <summary>
		/// Fed by AssetsManager on each progress report, before the book's DownloadProgress is
		/// updated.
		/// </summary>
		public Action<Book, float> onProgress;
		public Action onUpdateButtons;
		
		/// <summary>
		/// The book holding the download slot, from the moment DownloadBook starts it until
		/// finalize clears it. Null means the next DownloadBook call starts at once.
		/// </summary>
		Book currentDownloadingBook = null;
		Dictionary<string, DownloadingStatus> downloadingBooks = new Dictionary<string, DownloadingStatus>();
		
		void Awake()
		{
			instance = this;
		}
		
		public Book DownloadingBook
		{
			get { return currentDownloadingBook; }
		}		
		
		/// <summary>
		/// True for the book itself or its trial while either holds the slot, which includes the
		/// wait for its link and not only the transfer.
		/// </summary>
		public bool IsDownloadingBook(Book book)
		{
			if(currentDownloadingBook == null)
			{
				return false;
			}
			return book.key == currentDownloadingBook.key || (book.HasTrial && book.GetTrialVersion.key == currentDownloadingBook.key);
		}
		
		/// <summary>
		/// Reports whether the book or its trial is in the download queue and whether it is paused.
		/// </summary>
		/// <param name="data">Book.</param>
		/// <param name="inQueue"><c>true</c>, if the book is in the download queue.</param>
		/// <param name="isPaused"><c>true</c>, if its download is paused.</param>
		public void BookDownloadingStatus(Book data, out bool inQueue, out bool isPaused)
		{		
			inQueue = false;
			isPaused = false;
			
			if (downloadingBooks.ContainsKey(data.key)) 
			{
				inQueue = true;
				isPaused = downloadingBooks[data.key].isPaused;
			}
			
			if(!inQueue && data.HasTrial && downloadingBooks.ContainsKey(data.GetTrialVersion.key))
			{
				inQueue = true;
				isPaused = downloadingBooks[data.GetTrialVersion.key].isPaused;
			}		
		}
		
		/// <summary>
		/// Resume goes back through DownloadBook. If another book holds the slot, the entry is only
		/// replaced by an unpaused one and waits its turn. The full book is tried before its trial.
		/// </summary>
		public void ResumeDownloading(Book book)
		{
			if(downloadingBooks.ContainsKey(book.key))
				DownloadBook(book);
			else
				if(book.HasTrial && downloadingBooks.ContainsKey(book.GetTrialVersion.key))
					DownloadBook(book.GetTrialVersion);
			
		}
		
		/// <summary>
		/// Null gives false; paused entries and a queued trial both count as the book being queued.
		/// </summary>
		public bool InDownloadQueue(Book book)
		{
			if(book == null)
				return false;
			bool queued = downloadingBooks.ContainsKey(book.key);
			if(book.HasTrial)
			{
				queued |= downloadingBooks.ContainsKey(book.GetTrialVersion.key);
			}
			return queued;
		}
		
		/// <summary>
		/// Starts downloading the book, or adds it to the queue if another book is downloading now.
		/// </summary>
		/// <param name="data">Book.</param>
		public void DownloadBook(Book data)
		{	
			Action cancelCallback = null;
			// Nothing holds the slot, so it is claimed here, before the link request, so that a
			// second call in the meantime is queued rather than started alongside.
			if(currentDownloadingBook == null)
			{		
				currentDownloadingBook = data;
				// Queued at once, so a pause or delete before the link arrives finds the entry.
				DownloadingStatus status = new DownloadingStatus(data, false, null);
				downloadingBooks[data.key] = status;
				// complete is only true on success and canceled only on cancel; any non-cancel
				// end, failure too, removes the entry, while a canceled entry stays so a pause
				// keeps it queued. An entry that no pause replaced (the downloader canceled on
				// its own, short of space) is paused, so it does not start again below.
				Action<Book, bool, bool> finalize = (d, complete, canceled) => {
					if(complete || !canceled)
					{
						downloadingBooks.Remove(d.key);
						d.DownloadProgress = 2;
					}
					else if(downloadingBooks.ContainsKey(d.key) && downloadingBooks[d.key] == status)
					{
						status.isPaused = true;
					}

					// Freeing the slot first lets the DownloadBook call below start the next book
					// instead of queueing it again.
					currentDownloadingBook = null;
					// Picks the first unpaused entry in dictionary enumeration order. The break
					// keeps one active download and stops enumerating once DownloadBook has
					// written to the dictionary.
					foreach (KeyValuePair<string, DownloadingStatus> pair in downloadingBooks)
					{
						if(!pair.Value.isPaused)
						{
							DownloadBook(pair.Value.bookData);
							break;
						}
					}
					if(global::BookStore.EVMETOR.WindowsController.instance != null)
					{
						global::BookStore.EVMETOR.WindowsController.instance.buyBookWindow.UpdateButtons();
					}
				};

				// The rest of the start-up runs in this callback, where TryGetValue rebinds status
				// to whatever entry the dictionary holds by then. Finalize captures the same
				// variable, so its reference check compares against that rebound entry.
				AccountManager.instance.GetBookLink(data.key, (result, success) => {
					string link = string.Empty;
					// Paused or deleted while the link was on the way.
					if(!downloadingBooks.TryGetValue(data.key, out status) || status.isPaused)
					{
						finalize(data, false, true);
						return;
					}

					if(success)
					{
						Hashtable answer = (Hashtable)JSON.JsonDecode(result);
						link = answer.Get<string>("link", string.Empty);
					}

					// A failed request or an empty link shows an error built from the raw reply
					// through TranslateError. It then drops the entry through finalize, which
					// starts the next unpaused book.
					if(!success || string.IsNullOrEmpty(link))
					{
						global::BookStore.EVMETOR.WindowsController.ShowConnectionError2(I2.Loc.LocalizationManager.GetTermTranslation("error_no_internet_connection_popup_btn"), global::BookStore.EVMETOR.WindowsController.instance.TranslateError(result));
						finalize(data, false, false);
						return;
					}

					UserPreferences.instance.SetEvent("book/download", data.key, null, null, new Hashtable().AddValues("status", "start"));
					// Every callback except progress ends in finalize. The progress callback only
					// mirrors the fraction into onProgress and the book's DownloadProgress.
					AssetsManager.instance.DownloadBook(data, link, (d, f) => {
										if (onProgress != null)
										{
											onProgress(d, f);
										}
										d.DownloadProgress = f;
									}, (d) => {
										UserPreferences.instance.SetEvent("book/download", d.key, null, null, new Hashtable().AddValues("status", "complete"));
										finalize(d, true, false);
										if (OnBookDownloaded != null)
										{
											OnBookDownloaded(d);
										}
										// Set after finalize, so a completed book ends at 1.1
										// while a failed one keeps finalize's 2.
										d.DownloadProgress = 1.1f;
										// The completion sound plays only while ScenesManager has
										// no player.
										if (ScenesManager.instance.player == null)
										{
											this.PlaySound(completeSound);
										}
									}, (d, e) => {
										global::BookStore.EVMETOR.WindowsController.ShowConnectionError(null, null);
										UserPreferences.instance.SetEvent("book/download", d.key, null, null, new Hashtable().AddValues("status", "failed"));
										finalize(d, false, false);
									}, (d) => {
										UserPreferences.instance.SetEvent("book/download", d.key, null, null, new Hashtable().AddValues("status", "canceled"));
										finalize(d, false, true);
									}, out cancelCallback);
					// Stored after AssetsManager hands back the cancel action, on the entry queued
					// above, so a download canceled at once stays paused.
					status.callBack = cancelCallback;
					if (onStartDownload != null)
					{
						onStartDownload(data);
					}
				});
			}
			else
			{
				// Another book holds the slot, so this one is queued unpaused, replacing any older
				// entry for the key, and finalize starts it later.
				downloadingBooks[data.key] = new DownloadingStatus(data, false, null);
				data.DownloadedVersion = data.version;
				// Raises the -1 that DeleteBook sets to 0, while a partial value such as 0.4 is
				// kept.
				data.DownloadProgress = Mathf.Max(data.DownloadProgress,0);
				if(onStartDownload != null)
				{
					onStartDownload(data);
				}
			}
		}

		/// <summary>
		/// The trial is paused first, then the book, and either may be absent from the queue. Any
		/// cancel action runs before the entry is replaced by a new paused one with no callback.
		/// That new object fails finalize's reference check, so finalize leaves it alone.
		/// </summary>
		public void PauseDownload(Book bookData)
		{
			if (bookData.HasTrial)
			{
				PauseDownload(bookData.GetTrialVersion);
			}
			if(!downloadingBooks.ContainsKey(bookData.key))
			{
				return;
			}			
			if(downloadingBooks[bookData.key].callBack != null)
			{
				downloadingBooks[bookData.key].callBack();
			}			
			downloadingBooks[bookData.key] = new DownloadingStatus(bookData,true, null);
			
			UpdateButtons();
		}
		
		/// <summary>
		/// With deleteBook, the book and its trial go through DeleteBook, which also has
		/// AssetsManager delete them. Otherwise only this key's download is canceled and its entry
		/// dropped, and the trial is left alone.
		/// </summary>
		public void RemoveFromDownloadQueue(Book bookData, bool deleteBook = true)
		{
			if(deleteBook)
			{
				DeleteBook(bookData);
			}
			else
			{
				if (downloadingBooks.ContainsKey(bookData.key))
				{
					if(downloadingBooks[bookData.key].callBack != null)
					{
						downloadingBooks[bookData.key].callBack();
					}
					downloadingBooks.Remove(bookData.key);
				}
			}
			UpdateButtons();
		}
		
		/// <summary>
		/// Handles the trial first, then the book. Each has any entry canceled and dropped, its
		/// DownloadProgress set to -1, and AssetsManager delete it.
		/// </summary>
		public void DeleteBook(Book book)
		{

			if (book.HasTrial)
			{
				DeleteBook(book.GetTrialVersion);
			}

			if(downloadingBooks != null)
			{
				if(downloadingBooks.ContainsKey(book.key))
				{
					if(downloadingBooks[book.key].callBack != null)
					{
						downloadingBooks[book.key].callBack();
					}
					downloadingBooks.Remove(book.key);
				}

				book.DownloadProgress = -1;
			}
			AssetsManager.instance.DeleteBook(book);
		}
		
		/// <summary>
		/// Drops every queued book that is not free, not purchased, and not temp-free with a
		/// signed-in user. Matches are collected first because DeleteBook removes entries, and the
		/// dictionary must not change while it is enumerated.
		/// </summary>
		public void RemoveFromQueuePaidBooks()
		{
			List<Book> toDelete = new List<Book>();
			
			foreach (KeyValuePair<string, DownloadingStatus> pair in downloadingBooks)
			{
				if(pair.Value==null || pair.Value.bookData == null)
					continue;
				Book book = pair.Value.bookData;
				if(book.IsFree || book.IsPurchased || (book.IsTempFree && UserPreferences.instance.isSignedIn))
					continue;
				toDelete.Add(book);
			}
			for (int i = 0; i < toDelete.Count; i++)
			{
				DeleteBook(toDelete[i]);
			}
			
			
		}

		void UpdateButtons()
		{
			if(onUpdateButtons != null)
			{
				onUpdateButtons();
			}
		}
		
		/// <summary>
		/// Marks every entry paused before cancelling any, so if a cancel ends in finalize it finds
		/// no unpaused entry to start next. The books are then paused, or with removeQueue deleted
		/// through RemoveFromDownloadQueue.
		/// </summary>
		public void PauseAll(bool removeQueue = false)
		{
			List<Book> toPause = new List<Book>();
			foreach (KeyValuePair<string, DownloadingStatus> pair in downloadingBooks)
            {
				if(pair.Value == null || pair.Value.bookData == null)
					continue;
				pair.Value.isPaused = true;
				toPause.Add(pair.Value.bookData);                
			}
			for (int i = 0; i < toPause.Count; i++)
			{
				if(removeQueue)
				{
					RemoveFromDownloadQueue(toPause[i]);
				}
				else
				{
					PauseDownload(toPause[i]);
				}
				
			}
			UpdateButtons();
		}
	}
}
