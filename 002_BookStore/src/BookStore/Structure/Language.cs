/*
 * One locale's catalog built from a Hashtable. Books are parsed first, into an array and into
 * booksCache by key, because trial pairs, collections and categories refer to books by key and are
 * resolved against that cache. In the first session every book is marked as not new. Temporarily
 * free books are gathered so they can be pulled to the front of the first category. FAQ entries
 * and banners are parsed last and do not depend on books.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BookStore.Structure
{
	public class Language
	{
		public global::BookStore.Structure.Book[] books;
		public global::BookStore.Structure.Collection[] collections;
		public global::BookStore.Structure.Category[] categories;
		public global::BookStore.Structure.Banner[] banners;
		public Dictionary<string, global::BookStore.Structure.Book> booksCache;
		public Dictionary<string, string> trialBooks;
		public global::BookStore.Structure.Help[] helps;

		public Language(Hashtable data)
		{
			var tempFreeBooks = new List<string>();
			// Session values 0 and 1 both count as the first session.
			var isFirstSession = global::BookStore.UserPreferences.instance.Session < 2;

			booksCache = new Dictionary<string, global::BookStore.Structure.Book>();
			var booksList = data.Get<ArrayList>("books", null);

			if (booksList != null && booksList.Count > 0)
			{
				books = new global::BookStore.Structure.Book[booksList.Count];

				for (int i = 0; i < books.Length; i++)
				{
					books[i] = new global::BookStore.Structure.Book(booksList[i] as Hashtable);
					books[i].language = this;
					// Dictionary.Add throws if two books share a key, which aborts building the
					// whole language.
					booksCache.Add(books[i].key, books[i]);

					if (isFirstSession)
					{
						books[i].IsNew = false;
					}

					if (books[i].IsTempFree)
					{
						tempFreeBooks.Add(books[i].key);
					}

				}
			}

			trialBooks = new Dictionary<string, string>();
			var trialList = data["trialbooks"] as Hashtable;
			if (trialList != null)
			{
				foreach (DictionaryEntry p in trialList)
				{
					// A trial pair is kept only when both keys name loaded books; a pair with an
					// unknown book is dropped without notice.
					if (booksCache.ContainsKey(p.Key as string) &&
						booksCache.ContainsKey(p.Value as string))
					{
						trialBooks.Add(p.Key as string, p.Value as string);
					}
				}
			}

			var collectionsList = data.Get<ArrayList>("collections", null);

			if (collectionsList != null)
			{
				collections = new global::BookStore.Structure.Collection[collectionsList.Count];

				for (int i = 0; i < collectionsList.Count; i++)
				{
					collections[i] = new global::BookStore.Structure.Collection(collectionsList[i] as Hashtable);
					FillCollection(collections[i]);
				}
			}

			var categoriesList = data.Get<ArrayList>("categories", null);

			if (categoriesList != null)
			{
				categories = new global::BookStore.Structure.Category[categoriesList.Count];

				for (int i = 0; i < categoriesList.Count; i++)
				{
					categories[i] = new global::BookStore.Structure.Category(categoriesList[i] as Hashtable);

					// Новые в ТОПе
					if (i == 0 && categories[i].booksID != null)
					{
						var list = categories[i].booksID.ToList();
						// Each temp-free book is removed and reinserted at index 2 + j, capped at
						// the end of the list. Example: [a,b,c] with x then y gives [a,b,x,c],
						// then [a,b,x,y,c]. A book that was not in the list is still inserted.
						for (int j = 0; j < tempFreeBooks.Count; j++)
						{
							list.Remove(tempFreeBooks[j]);

							try
							{
								list.Insert(Math.Min(2 + j, list.Count), tempFreeBooks[j]);
							}
							catch (Exception e)
							{
								NDebug.LogException(e);
							}
						}

						categories[i].booksID = list.ToArray();
					}

					// Filled after the reordering, so the books array follows the final key order.
					FillCategory(categories[i]);
				}
			}

			var helpsList = data.Get<ArrayList>("faq", null);
			if (helpsList != null)
			{
				helps = new global::BookStore.Structure.Help[helpsList.Count];

				for (int i = 0; i < helps.Length; i++)
				{
					helps[i] = new global::BookStore.Structure.Help(helpsList[i] as Hashtable);
				}
			}

			var bannersList = data.Get<ArrayList>("banners", null);
			if (bannersList != null)
			{
				banners = new global::BookStore.Structure.Banner[bannersList.Count];

				for (int i = 0; i < banners.Length; i++)
				{
					banners[i] = new global::BookStore.Structure.Banner(bannersList[i] as Hashtable);
				}
			}
		}

		/// <summary>
		/// Keys are resolved through booksCache in order; null keys and keys without a cached book
		/// are dropped, so books can be shorter than booksID. A null or empty key list leaves books
		/// untouched, which can keep an earlier array.
		/// </summary>
		public void FillCategory(global::BookStore.Structure.Category category)
		{
			if (category.booksID == null || category.booksID.Length < 1)
			{
				return;
			}

			category.books = Array.ConvertAll(category.booksID,
                                		key =>
                                		{
                                			global::BookStore.Structure.Book result = null;
                                			if (key != null) booksCache.TryGetValue(key, out result);
                                			return result;
                                		}).
                                 Where(b => b != null).
                                 ToArray();
		}

		/// <summary>
		/// Same resolution as FillCategory, applied to a collection's key list.
		/// </summary>
		public void FillCollection(global::BookStore.Structure.Collection collection)
		{
			if (collection.booksID == null || collection.booksID.Length < 1)
			{
				return;
			}

			collection.books = Array.ConvertAll(collection.booksID,
                                		key =>
                                		{
                                            global::BookStore.Structure.Book result = null;
                                            if (key != null) booksCache.TryGetValue(key, out result);
                                			return result;
                                		}).
                                 Where(b => b != null).
                                 ToArray();
		}

	}
}
