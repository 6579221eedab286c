/*
 * Static store of the user's ID, coin count, spent coins and free or pre-open book lists.
 * LoadCoinsBooks removes two sync keys, initializes the shared BooksManager and reads the ID and
 * coin values from BookStorePrefs. It then collects the product IDs of free or pre-open books and
 * maps those found in booksDict to their paired IDs.
 */
using System.Collections.Generic;
using Dorvitia.XmlParser;
using I2.Loc;
using UnityEngine;
using gaia_api;
using Vuforia;
using System.Security;
using BookStore;
using BookStore.EVMETOR;
using M4.ServerApi;
using Store.Profile;
using BookStore.UI;
using Store.Purchase;
using BookStore.Assets;

namespace M4
{
    public class UserDataM4
    {
        public static BooksManager booksManager;
        /// <summary>
        /// Only product IDs listed here get an entry in listBooksWithNewID; others are skipped.
        /// </summary>
        static Dictionary<string, string> booksDict = new Dictionary<string, string>()
        {
            {"com.dorvitia.bookstorenew.three_pigs", "376"},
            {"com.dorvitia.bookstorenew.seven_goats", "380"},
            {"com.dorvitia.bookstorenew.mother_hulda", "381"},
            {"com.dorvitia.bookstorenew.cinderella", "382"},
            {"com.dorvitia.bookstorenew.the_turnip", "377"},
            {"com.dorvitia.bookstorenew.the_princess", "378"},
            {"com.dorvitia.bookstorenew.mansion", "383"},
            {"com.dorvitia.bookstorenew.three_bears", "375"},
            {"com.dorvitia.bookstorenew.three_spinners", "379"}
        };
        static int userID = -1;
        static int userCoins = 0;
        static int spentCoins = 0;
        public static List<string> listBooks = new List<string>();
        public static List<string> listBooksWithNewID = new List<string>();

        public UserDataM4()
        {

        }

        static UserDataM4()
        {
            // Created once, before any static member is first used, so loadData can call
            // Initialize on it.
            booksManager = new BooksManager();
        }

        public static int UserID
        {
            get { return UserDataM4.userID; }
        }

        public static int UserCoins
        {
            get { return UserDataM4.userCoins; }
        }

        public static int SpentCoins
        {
            get { return spentCoins; }
        }

        public static void LoadCoinsBooks()
        {
            BookStorePrefs.Instance.DeleteKey("SyncWithOldBookstore");
            BookStorePrefs.Instance.DeleteKey("SyncWithOldBookDescr");
            loadData();

            // A null CurrentBooks leaves listBooks unchanged.
            if (booksManager.CurrentBooks != null)
            {
                foreach (var book in booksManager.CurrentBooks)
                {
                    if (book.isFree || book.isPreOpen)
                    {
                        listBooks.Add(book.productId);
                    }
                }
            }

            // Both lists are only added to here, so calling LoadCoinsBooks twice adds every entry
            // again.
            foreach (var book in listBooks)
            {
                if (booksDict.ContainsKey(book))
                {
                    listBooksWithNewID.Add(booksDict[book]);
                }
            }
        }

        static void loadData()
        {
            booksManager.Initialize();

            UserDataM4.userID = BookStorePrefs.Instance.GetInt("userIntId");

            // Coins and spent coins are read only when their keys exist; otherwise they keep their
            // current values, which are 0 before any load.
            if (BookStorePrefs.Instance.HasKey("userCoins"))
                UserDataM4.userCoins = BookStorePrefs.Instance.GetInt("userCoins");

            if (BookStorePrefs.Instance.HasKey("spent_coins"))
                spentCoins = BookStorePrefs.Instance.GetInt("spent_coins");

        }
    }
}
