// Stand-in for the Telvatra analytics plugins that AnalyticsManager creates by type name
// (Telvatra.Plugins.SwrveAnalytics, AdjustAnalytics, PellaNoAnalytics). Not a rebuild: there is no
// analytics service here. Each provider logs every event it is given with Debug.Log and sends
// nothing.
using System.Collections.Generic;
using System.Linq;
using Telvatra.Analytics;
using Telvatra.Core;
using UnityEngine;

namespace Telvatra.Plugins
{
    /// <summary>
    /// Each send method formats its arguments into one line tagged with ProviderName and passes it
    /// to Debug.Log. The three providers differ only in that name and ignore their Config. A null
    /// customData or rewardedItems becomes empty text, and a null receipt prints an empty
    /// transaction.
    /// </summary>
    public abstract class LoggingAnalytics : IAnalytics
    {
        public abstract string ProviderName { get; }

        public void SendEvent(string eventName, string paramA, string paramB, string paramC, Dictionary<string, string> customData)
        {
            var data = customData == null ? string.Empty : string.Join(", ", customData.Select(x => x.Key + "=" + x.Value));
            Log("event '{0}' ({1}, {2}, {3}) {{{4}}}", eventName, paramA, paramB, paramC, data);
        }

        public void SendVirtualEconomyEvent(string itemName, string currency, int cost, int quantity)
        {
            Log("virtual economy: {0} x{1} for {2} {3}", itemName, quantity, cost, currency);
        }

        public void SendCurrencyGivenEvent(string currency, int amount)
        {
            Log("currency given: {0} {1}", amount, currency);
        }

        public void SendInAppPurchaseEvent(int quantity, string productId, float cost, string localCurrency,
            RewardedItems rewardedItems, PurchaseReceiptInfo receiptInfo)
        {
            var items = rewardedItems == null ? string.Empty : string.Join(", ", rewardedItems.Items.Select(x => x.Type + "=" + x.Amount));
            Log("in-app purchase: {0} x{1} for {2} {3}, rewards {{{4}}}, transaction '{5}'", productId, quantity, cost,
                localCurrency, items, receiptInfo == null ? null : receiptInfo.TransactionId);
        }

        private void Log(string format, params object[] args)
        {
            Debug.Log("Analytics [" + ProviderName + "] (stand-in, not sent): " + string.Format(format, args));
        }
    }

    public class SwrveAnalytics : LoggingAnalytics
    {
        public SwrveAnalytics(Config config)
        {
        }

        public override string ProviderName
        {
            get { return "swrve"; }
        }
    }

    public class AdjustAnalytics : LoggingAnalytics
    {
        public AdjustAnalytics(Config config)
        {
        }

        public override string ProviderName
        {
            get { return "adjust"; }
        }
    }

    public class PellaNoAnalytics : LoggingAnalytics
    {
        public PellaNoAnalytics(Config config)
        {
        }

        public override string ProviderName
        {
            get { return "pellanoanalytics"; }
        }
    }
}
