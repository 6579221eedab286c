using Start;
using UnityEngine;
using Xunit;
using static BookStore.Tests.BookPages;

namespace BookStore.Tests
{
    /// <summary>The console's phone screen: covers chosen by their titles, book taps where a finger lands.</summary>
    public class PhoneTests : PlayerFromStoreTest
    {
        [Fact]
        public void TwoCoversAreChosenByTheirTitles()
        {
            OpenStore();
            foreach (string key in new[] { "1001", "1003" })
            {
                string title = Cover(key).bookData.title;
                Type("tap " + title);
                Assert.True(EngineLoop.StepUntil(() => Windows.buyBookWindow.gameObject.activeSelf, 3));
                Assert.Equal(title, Windows.buyBookWindow.titleText.text);
                Type("tap BtnClose");
                Assert.True(EngineLoop.StepUntil(() => !Windows.buyBookWindow.gameObject.activeSelf, 3));
            }
        }

        [Fact]
        public void BookTapsGoToWhatIsDrawnUnderTheFinger()
        {
            Download("1001");
            Assert.True(EngineLoop.StepUntil(() => Player != null && Player.Loaded && Idle() && Current() == "main_menu", 30));

            // While the parental gate of the rate button shows, the book takes no tap.
            Type("tap c-rate");
            Assert.True(Windows.parentGate.gameObject.activeSelf);
            EngineLoop.StepSeconds(1);
            Assert.Equal("tap read: nothing to tap", Phone.Type("tap read"));
            AnswerGate(false);
            Assert.True(EngineLoop.StepUntil(() => !Windows.parentGate.gameObject.activeSelf, 3));

            // The HUD is not drawn over the main menu: its next button takes no tap.
            Assert.Equal("tap next: nothing to tap", Phone.Type("tap next"));
            Type("tap read");
            StepIdle();
            Assert.Equal("page1", Current());

            // The hint popup takes every tap while it shows: the HUD's next and the page's hint under it get none.
            Type("tap hint");
            Assert.True(EngineLoop.StepUntil(() => Player.GetCurrentPopup() != null && Idle(), 5));
            Assert.Equal("tap next: nothing to tap", Phone.Type("tap next"));
            Assert.Equal("tap hint: nothing to tap", Phone.Type("tap hint"));
            StepIdle();
            Assert.Equal("page1", Current());
            Type("tap ok");
            StepIdle();
            Assert.Null(Player.GetCurrentPopup());
            Type("tap next");
            StepIdle();
            Assert.Equal("page2", Current());
        }
    }
}
