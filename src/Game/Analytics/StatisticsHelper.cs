/*
 * Key names for stored values. Statistics uses the iap keys as persisted purchase counters.
 */
namespace Game.Analytics
{
    public class StatisticsHelper 
    {
        public const string UserIapCount = "iap_count";
        public const string UserIapTotal = "iap_total";
        public const string UserIapLastTime = "iap_last_time";
        public const string UserPurchasesCountSuffix = "_purchases_count";
    }
}
