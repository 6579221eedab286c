using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace BookStore.Tests
{
    public class AccountTests : AppTest
    {
        [Fact]
        public void EventReachesServiceAndLeavesQueueOnceAcknowledged()
        {
            BootToStore();
            UserPreferences prefs = UserPreferences.instance;
            var queued = new HashSet<string>(prefs.prefsToSync.GetData().Keys.Cast<string>());
            prefs.SetEvent("test/event", "1001");
            string guid = prefs.prefsToSync.GetData().Keys.Cast<string>().Single(k => !queued.Contains(k));
            Assert.False(Account().Events.ContainsKey(guid));

            // The events are sent every 30 s of game time.
            Assert.True(EngineLoop.StepUntil(() => !prefs.prefsToSync.HasKey(guid), 40));
            lock (service.State)
            {
                Assert.Equal("test/event", (string)Account().Events[guid]["event"]);
                Assert.Equal("1001", (string)Account().Events[guid]["book"]);
            }
        }

        bool? Buy(string product)
        {
            bool? paid = null;
            Billing.instance.Purchase(product, () => paid = true, () => paid = false, () => paid = false);
            Assert.True(EngineLoop.StepUntil(() => paid != null, 10));
            return paid;
        }

        [Fact]
        public void CoinPackPaysOnlyWhenTheStoreDeliversAndTheReceiptIsChecked()
        {
            ScenesManager scenes = BootToStore();
            int pack = scenes.data.inApps["coins_100"].coins;
            int coins = Account().Coins;

            Assert.False(Buy("coins_100"));
            Assert.Equal(coins, Account().Coins);
            Assert.Equal(coins, UserPreferences.instance.Coins);
            Assert.Empty(StandInStore.Confirmed);

            StandInStore.PayNext("coins_100");
            Assert.True(Buy("coins_100"));
            Assert.Equal(coins + pack, Account().Coins);
            Assert.Equal(coins + pack, UserPreferences.instance.Coins);
            Assert.Single(StandInStore.Confirmed);
            Assert.Single(service.State.Receipts);
        }

        [Fact]
        public void ErrorsReachCallersAsRegistrationMatchesThem()
        {
            BootToStore();
            string text = null;
            bool success = true;
            UserPreferences.instance.userKey = "unknown";
            AccountManager.instance.SignIn("reader@example.org", "secret", (result, ok) => { text = result; success = ok; });
            Assert.True(EngineLoop.StepUntil(() => text != null, 5));
            Assert.False(success);
            Assert.Contains("-32005", text);

            StopService();
            text = null;
            AccountManager.instance.SignIn("reader@example.org", "secret", (result, ok) => { text = result; success = ok; });
            Assert.True(EngineLoop.StepUntil(() => text != null, 5));
            Assert.False(success);
            Assert.Contains("connection_error", text);
        }
    }
}
