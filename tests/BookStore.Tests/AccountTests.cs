/*
 * Checks that opening book 1002's popup queues a book/click event in prefsToSync that the service
 * lacks at first, and that after the periodic send the entry leaves the queue and the account's
 * event under that key names the book.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

namespace BookStore.Tests
{
    public class AccountTests : StoreTest
    {
        [Fact]
        public void ATapsEventReachesTheServiceAndLeavesTheQueueOnceAcknowledged()
        {
            OpenStore();
            Hashtable queue = UserPreferences.instance.prefsToSync.GetData();
            // Keys queued before the popup are set aside so that only the new entry is found.
            var queued = queue.Keys.Cast<string>().ToArray();
            OpenPopup("1002");
            string guid = queue.Keys.Cast<string>().Single(k => !queued.Contains(k) && (string)((Hashtable)queue[k])["event"] == "book/click");
            Assert.False(Account().Events.ContainsKey(guid));

            // The events are sent every 30 s of game time.
            Assert.True(EngineLoop.StepUntil(() => !queue.ContainsKey(guid), 40));
            lock (service.State)
            {
                Assert.Equal("book/click", (string)Account().Events[guid]["event"]);
                Assert.Equal("1002", (string)Account().Events[guid]["book"]);
            }
        }
    }
}
