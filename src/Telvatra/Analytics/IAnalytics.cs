/*
 * Analytics provider contract: a named provider sends generic events with three string params and
 * custom data, virtual economy spends, currency grants, and in-app purchases with rewards and
 * receipt info.
 */
using System.Collections.Generic;

namespace Telvatra.Analytics
{
    public interface IAnalytics
    {
        string ProviderName { get; }

        void SendEvent(string eventName, string paramA, string paramB, string paramC, Dictionary<string, string> customData);

        void SendVirtualEconomyEvent(string itemName, string currency, int cost, int quantity);

        void SendCurrencyGivenEvent(string currency, int amount);

        void SendInAppPurchaseEvent(int quantity, string productId, float cost, string localCurrency,
            RewardedItems rewardedItems, PurchaseReceiptInfo receiptInfo);
    }
}
