using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BookStore.EVMETOR;
using BookStore.Structure;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace BookStore.Tests
{
    /// <summary>A test that opens the store scene built by the start and uses it as a user would.</summary>
    public abstract class StoreTest : AppTest
    {
        protected static WindowsController Windows { get { return WindowsController.instance; } }

        /// <summary>Boots to the store and waits until the shelves hold their covers.</summary>
        protected BooksM4 OpenStore()
        {
            BootToStore();
            Assert.True(EngineLoop.StepUntil(() => Covers().Length > 0, 10));
            return BookStore.instance.booksM4View;
        }

        protected static BookM4[] Covers()
        {
            return BookStore.instance == null ? new BookM4[0] : BookStore.instance.booksM4View.contentContainer.GetComponentsInChildren<BookM4>(true);
        }

        protected static BookM4 Cover(string key)
        {
            return Covers().First(c => c.bookData.key == key);
        }

        /// <summary>Clicks the object called name under root (it must be shown).</summary>
        protected static void Click(Component root, string name)
        {
            Assert.NotNull(PointerInput.Click(root.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject));
        }

        /// <summary>Taps a cover and waits for the book popup.</summary>
        protected static BuyBookPopupM4 OpenPopup(string key)
        {
            Assert.NotNull(PointerInput.Click(Cover(key).gameObject));
            Assert.True(EngineLoop.StepUntil(() => Windows.buyBookWindow.gameObject.activeSelf, 3));
            return Windows.buyBookWindow;
        }

        /// <summary>Answers the parental gate's question, rightly or not.</summary>
        protected static void AnswerGate(bool right)
        {
            ParentGate gate = Windows.parentGate;
            Assert.True(gate.gameObject.activeSelf);
            int[] n = Regex.Matches(gate.questionText.text, @"\d+").Select(m => int.Parse(m.Value)).ToArray();
            gate.answerField.text = (n[0] * n[1] + (right ? 0 : 1)).ToString();
            Click(gate, "BtnOk");
        }
    }

    public class StoreTests : StoreTest
    {
        [Fact]
        public void ShelvesShowTheCatalogueAndSearchFilters()
        {
            BooksM4 books = OpenStore();
            Language ru = ScenesManager.instance.data.CurrentLanguageData;
            var categories = books.contentContainer.GetComponentsInChildren<Category>();
            Assert.Equal(ru.categories.Length + 1, categories.Length);
            for (int i = 0; i < ru.categories.Length; i++)
                Assert.Equal(ru.categories[i].books.Select(b => b.key), categories[i + 1].booksGridLayout.GetComponentsInChildren<BookM4>().Select(c => c.bookData.key));
            Assert.Equal(ru.categories[1].title, categories[2].categoryLabel.text);
            Assert.True(EngineLoop.StepUntil(() => Covers().All(c => c.coverImage.texture != null), 5));
            Assert.Equal(64, Covers()[0].coverImage.texture.width);

            books.searchField.text = "КОСМ";
            Assert.All(Covers(), c => Assert.Equal(c.bookData.title.Contains("косм"), c.gameObject.activeSelf));
            Assert.Equal(4, Covers().Count(c => c.gameObject.activeSelf));
            books.searchField.text = "";
            Assert.All(Covers(), c => Assert.True(c.gameObject.activeSelf));
        }
    }
}
