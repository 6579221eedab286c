/*
 * Store category parsed from a Hashtable: a title, a book type mapped from the book_type string,
 * and the ordered book keys. The books array stays unset until Language.FillCategory resolves
 * those keys.
 */
using System.Collections;

namespace BookStore.Structure
{
	public class Category
	{

		public string title;
		public global::BookStore.Structure.Book.Type type;
		public string[] booksID;
		public global::BookStore.Structure.Book[] books;

		public Category(Hashtable data)
		{
			title = data.Get<string>("title");

			// A missing or unlisted book_type, including a null one, falls to Undefined.
			switch(data["book_type"] as string)
			{
			case "2d_book":
				type = global::BookStore.Structure.Book.Type.Book2D;
				break;
			case "3d_book":
				type = global::BookStore.Structure.Book.Type.Book3D;
				break;
			case "audiobook":
				type = global::BookStore.Structure.Book.Type.AudioBook;
				break;
			case "interactive_cartoon":
				type = global::BookStore.Structure.Book.Type.InteractiveСartoon;
				break;
			case "3d_ar_coloring":
        type = global::BookStore.Structure.Book.Type.Coloring3D;
				break;
			case "2d_ar_coloring":
				type = global::BookStore.Structure.Book.Type.Coloring2D;
				break;
			case "ar":
					type = global::BookStore.Structure.Book.Type.BookAr;
					break;
			case "game":
					type = global::BookStore.Structure.Book.Type.GameBook;
					break;
			case "all":
				type = global::BookStore.Structure.Book.Type.AllBooks;
				break;
			default:
				type = global::BookStore.Structure.Book.Type.Undefined;
				break;
			}

			// Without a books list, booksID stays null, which FillCategory treats as nothing to
			// fill; non-string entries become null keys that FillCategory drops.
			var booksList = data.Get<ArrayList>("books", null);

			if (booksList != null)
			{
				booksID = new string[booksList.Count];

				for (int i = 0; i < booksList.Count; i++)
				{
					booksID[i] = booksList[i] as string;
				}
			}
		}

		/// <summary>
		/// Leaves every field at its default value.
		/// </summary>
		public Category()
		{
		}
	}
}
