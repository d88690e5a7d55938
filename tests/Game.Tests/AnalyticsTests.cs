/*
 * Each test body is a static method. Isolated.Run reloads it with fresh statics, the body boots
 * the game with Boot.Start, and then it calls Statistics and checks which analytics providers
 * logged each event. Providers scans the log that Boot collects for provider lines that begin with
 * a given event text. It returns the provider tags, one per sent event, so one assert covers both
 * which providers were reached and how often.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Game.Analytics;
using ObleNia.PaymentSystem;
using Xunit;

namespace Game.Tests
{
    public class AnalyticsTests
    {
        /// <summary>
        /// The purchase test buys this product twice and expects each buy to add 99 to the user's
        /// purchase total.
        /// </summary>
        private const string Diamonds1 = "com.landetia.haa.diamonds1";

        [Fact]
        public void StatisticsEventsReachOnlyTheProvidersTheyName()
        {
            // The body is passed as a method, and the copy of it in a new load context is the one
            // invoked, so the Statistics and DataAccess singletons start empty.
            Isolated.Run(RoutingBody);
        }

        private static void RoutingBody()
        {
            // Boot's log handler is attached before the start scene is built, so Log also holds
            // every line from startup.
            var boot = Boot.Start();
            Statistics.Instance.Event("test.story");
            Statistics.Instance.BiSdkEvent("test.bi", "a", "b", "c");
            Statistics.Instance.AdjustEvent("test.token");
            // A one-element list means exactly one provider logged the event once; a second
            // provider or a repeat send would lengthen it.
            Assert.Equal(new[] { "swrve" }, Providers(boot, "event 'test.story'"));
            Assert.Equal(new[] { "pellanoanalytics" }, Providers(boot, "event 'test.bi' (a, b, c)"));
            Assert.Equal(new[] { "adjust" }, Providers(boot, "event 'test.token'"));

            // Only errors are sent as log_error, and one logged between a caller's fields and its
            // event leaves those fields to that event.
            var count = boot.Log.Count;
            // Neither of these lines may be forwarded as an event; only the error from the null
            // value below becomes log_error.
            UnityEngine.Debug.Log("t1 info");
            UnityEngine.Debug.LogWarning("t1 warning");
            Statistics.Instance.AddEventPayload("Chapter", "c1");
            // A null value is what triggers the logged error, and Room is then missing from the
            // event's fields.
            Statistics.Instance.AddEventPayload("Room", null);
            Statistics.Instance.Event("test.pending");
            // Skip(count) restricts the check to lines written after the routing checks, keeping
            // only the Statistics event lines.
            var sent = boot.Log.Skip(count).Where(line => line.StartsWith("Log: Statistics: Event")).ToList();
            Assert.DoesNotContain(sent, line => line.Contains("t1 "));
            // The escaped quotes match the error text as it appears inside the JSON field list,
            // where Room is written as \"Room\".
            Assert.Contains(sent, line => line.Contains("log_error\". {\"Error\":\"Statistics.AddEventPayload: Value for key \\\"Room\\\""));
            Assert.Contains("Log: Statistics: Event \"test.pending\". {\"Chapter\":\"c1\"}", sent);
        }

        [Fact]
        public void APurchaseIsTrackedAndOnlyTheFirstCountsAsFirst()
        {
            Isolated.Run(PurchaseBody);
        }

        private static void PurchaseBody()
        {
            var boot = Boot.Start();
            // Purchases are attempted only after BankManager reports it is initialized.
            boot.StepUntil(() => BankManager.Initialized);
            for (var i = 0; i < 2; i++)
            {
                AndroidInAppPurchaseManager.SetProductPaid(Diamonds1);
                Assert.True(BankManager.PurchaseDonatePack(Diamonds1));
                // Each transaction must end, within 60 seconds of stepped frames, before the next
                // purchase starts.
                boot.StepUntil(() => !BankManager.IsTransactionInProgress, 60);
            }
            // Two buys still give a single first-purchase event, while the purchase-tracking line
            // appears twice for each of two providers below.
            Assert.Equal(new[] { "swrve" }, Providers(boot, "event 'iap.first_purchase.diamonds1'"));
            Assert.Equal(new[] { "swrve" }, Providers(boot, "event 'iap.purchase.diamonds1'"));
            Assert.Equal(new[] { "adjust" }, Providers(boot, "event 'slpi56'"));
            // Sorted because the order between providers is not fixed.
            Assert.Equal(new[] { "adjust", "adjust", "swrve", "swrve" }, Providers(boot, "in-app purchase: " + Diamonds1).OrderBy(x => x));
            Assert.Equal(new[] { "pellanoanalytics", "pellanoanalytics" }, Providers(boot, "event 'purchase' (" + Diamonds1));
            Assert.Equal(2.0, DataAccess.Instance.GlobalValueGet(StatisticsHelper.UserIapCount, 0d));
            // After two buys the count is 2 and the total is 2 × 99 = 198.
            Assert.Equal(2 * 99.0, DataAccess.Instance.GlobalValueGet(StatisticsHelper.UserIapTotal, 0d));
        }

        [Fact]
        public void EconomyEventsNameSourceOrSinkAndNamelessEventsAreDropped()
        {
            Isolated.Run(EconomyBody);
        }

        private static void EconomyBody()
        {
            var boot = Boot.Start();
            // A negative amount is named a sink and sent as currency_spend with its magnitude, 50;
            // a zero amount below counts as a source.
            Statistics.Instance.EconomyEvent(CurrencyType.Gold, -50, "shop");
            Statistics.Instance.EconomyEvent(CurrencyType.Diamonds, 0, "gift");
            Assert.Equal(new[] { "swrve" }, Providers(boot, "event 'economy.gold.sink.shop'"));
            Assert.Equal(new[] { "pellanoanalytics" }, Providers(boot, "event 'currency_spend' (gold, shop, 50)"));
            Assert.Equal(new[] { "swrve" }, Providers(boot, "event 'economy.diamonds.source.gift'"));
            Assert.Equal(new[] { "pellanoanalytics" }, Providers(boot, "event 'currency_add' (diamonds, gift, 0)"));

            var count = boot.Log.Count;
            // An empty name is logged as an error and reaches no provider.
            Statistics.Instance.Event("");
            Assert.Contains("Error: Statistics: Empty or null event name.", boot.Log.Skip(count));
            Assert.Empty(Providers(boot, "event ''"));
            // Unknown has no economy event, so SendEconomyEventByType throws rather than sending.
            Assert.Throws<System.ArgumentOutOfRangeException>(() =>
                Statistics.Instance.SendEconomyEventByType(CurrencyType.Unknown, 1, "x"));
        }

        /// <summary>The providers that logged the event as theirs, one entry per event sent.</summary>
        private static List<string> Providers(Boot boot, string eventText)
        {
            // Regex.Escape makes the dots, quotes and parentheses literal, and the pattern matches
            // only a prefix. A partial text such as "event 'purchase' (" plus the product id
            // therefore matches whatever arguments follow. Group 1 is the provider tag.
            var pattern = new Regex(@"^Log: Analytics \[(\w+)\] \(stand-in, not sent\): " + Regex.Escape(eventText));
            return boot.Log.Select(line => pattern.Match(line)).Where(m => m.Success)
                .Select(m => m.Groups[1].Value).ToList();
        }
    }
}
