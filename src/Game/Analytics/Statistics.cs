/*
 * Collects analytics fields into one shared pending payload and sends named events to a single
 * provider at a time through an AnalyticsManager. Callers add fields with AddEventPayload before
 * calling Event or BiSdkEvent. Those methods add their own base fields, send the event and clear
 * the payload, so fields belong to the next send only. Economy helpers turn currency changes into
 * paired events, TrackRevenue updates persisted purchase counters and sends purchase events, and
 * Unity error logs are forwarded as error events. The singleton is created by Initialize.
 */
using System.Collections.Generic;
using System.Globalization;
using ObleNia.Chapters;
using ObleNia.PaymentSystem;
using ObleNia.Social;
using NLua;
using Telvatra.Analytics;
using Telvatra.Core;
using UnityEngine;
using Utils = ObleNia.Utils;

namespace Game.Analytics
{
    public class Statistics
    {
        public static Statistics Instance { get; private set; }
        
        /// <summary>
        /// Named field sets that AddUserDataToPayload copies into the pending payload. Outer keys
        /// ignore case, and so do inner keys in sets made by CreateUserData.
        /// </summary>
        private readonly IDictionary<string, IDictionary<string, string>> _userData =
            new Dictionary<string, IDictionary<string, string>>(System.StringComparer.OrdinalIgnoreCase);
        private readonly AnalyticsManager _analyticsManager;
        /// <summary>
        /// Pending fields shared by all send methods. Event and BiSdkEvent consume and clear them,
        /// while AdjustEvent leaves them for the next send.
        /// </summary>
        private readonly Dictionary<string, string> _eventPayload;
        /// <summary>
        /// Cleared while an error event is being sent, so that errors logged during that send are
        /// not forwarded again.
        /// </summary>
        private bool _enableLogError;

        /// <summary>
        /// Each send passes one of these names, so every call reaches only the provider it names.
        /// </summary>
        private static class ProviderNames
        {
            public const string Swrve = "swrve";
            public const string Adjust = "adjust";
            public const string GhAnalytics = "pellanoanalytics";
        }

        private Statistics()
        {
            _enableLogError = true;
            _eventPayload = new Dictionary<string, string>(32);
            // It's good to subscribe as soon as possible
            Application.logMessageReceived += UnityLogHandler;

            string[] providers = {ProviderNames.GhAnalytics, ProviderNames.Adjust, ProviderNames.Swrve};
            // Dereferences TelvatraManager.Instance, so that manager must exist before Initialize
            // is called.
            _analyticsManager = AnalyticsManager.Create(TelvatraManager.Instance.Config, providers);
			Debug.Log("Statistics: Included providers: " + string.Join(",", providers));
        }
        
        public static void Initialize()
        {
            // A second call logs an error and keeps the existing instance and its log
            // subscription.
            if (Instance != null)
            {
                Debug.LogError("Statistics: Already initialized.");
                return;
            }

            Instance = new Statistics();
        }

        public void Destroy()
        {
            // Only unsubscribes from Unity logs. Instance stays set, so a later Initialize call
            // would still be refused.
            Application.logMessageReceived -= UnityLogHandler;
        }

        public void ClearEventPayload()
        {
            _eventPayload.Clear();
        }

        public IDictionary<string, string> GetUserData(string userKey)
        {
            // On a missing key this logs an error and returns null. AddUserDataToPayload relies on
            // that null.
            if (!_userData.TryGetValue(userKey, out IDictionary<string, string> result))
            {
                Debug.LogErrorFormat("Can't get user data by key " + userKey);
            }
            return result;
        }
        
        public IDictionary<string, string> CreateUserData(string userKey)
        {
            // Deleting first means the lookup below never finds the key. Each call therefore
            // replaces any old set with a fresh, empty, case-insensitive one.
            DeleteUserData(userKey);

            if (!_userData.TryGetValue(userKey, out IDictionary<string, string> result))
            {
                result = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
                _userData.Add(userKey, result);
            }

            return result;
        }

        public void DeleteUserData(string userKey)
        {
            _userData.Remove(userKey);
        }
        
        public bool IsUserDataPayloadExist(string userDataKey)
        {       
            return _userData.ContainsKey(userDataKey);
        }

        private void UnityLogHandler(string logString, string stacktrace, LogType type)
        {
            if (_enableLogError)
            {
                // Only errors and exceptions are forwarded. Warnings and plain logs are ignored.
                if (type == LogType.Error || type == LogType.Exception)
                {
                    if (!string.IsNullOrEmpty(stacktrace))
                    {
                        logString += "\r\n" + stacktrace;
                    }

                    // Turned off while sending so an error logged during the send does not come
                    // back here and recurse. A caller's pending fields are set aside and put back.
                    _enableLogError = false;
                    var pendingPayload = new Dictionary<string, string>(_eventPayload);
                    ClearEventPayload();
                    AddEventPayload("Error", logString, false);
                    Event("hidden_artifacts.system.log_error");
                    foreach (var field in pendingPayload)
                        _eventPayload[field.Key] = field.Value;
                    _enableLogError = true;
                }
            }
        }
        
        public void Event(string eventName)
        {
            if (!ValidateEventName(eventName))
            {
                return;
            }

            // Serialized before the base fields are added, so the log line shows only the caller's
            // fields, or null when there are none.
            var jsonPayload = _eventPayload.Count > 0 ? fastJSON.JSON.ToJSON(_eventPayload) : null;

            // Base fields go into the same dictionary. A caller key with the same name is
            // overwritten, with a warning.
            AddBasePayloadForSwrveEvent();
            _analyticsManager.SendEvent(eventName, _eventPayload, new[] {ProviderNames.Swrve});
            Debug.LogFormat("Statistics: Event \"{0}\". {1}", eventName, jsonPayload);
            // Cleared after sending so that the next event starts empty.
            ClearEventPayload();
        }

        public void BiSdkEvent(string eventName, string se1, string se2, string se3)
        {
            if (!ValidateEventName(eventName))
            {
                return;
            }

            var jsonPayload = _eventPayload.Count > 0 ? fastJSON.JSON.ToJSON(_eventPayload) : null;

            AddBasePayloadForBiSdkEvent();
            // se1 to se3 are passed through positionally, and the pending payload goes along with
            // them.
            _analyticsManager.SendEvent(eventName, se1, se2, se3, _eventPayload, new[] {ProviderNames.GhAnalytics});
            Debug.LogFormat("Statistics: BiSdkEvent \"{0}\", \"{1}\",\"{2}\",\"{3}\". {4}", eventName, se1, se2, se3,
                        jsonPayload);
            ClearEventPayload();
        }

        public void AdjustEvent(string eventName)
        {
            if (!ValidateEventName(eventName))
            {
                return;
            }

            // Sends no payload and does not clear it, so any pending fields carry over to the next
            // Event or BiSdkEvent.
            _analyticsManager.SendEvent(eventName, new[] {ProviderNames.Adjust});
            Debug.LogFormat("Statistics: AdjustEvent \"{0}\".", eventName);
        }

        public void EconomyEvent(CurrencyType currency, double value, string eventSuffix)
        {
            // Converting down is for backward compatibility
            EconomyEvent(currency, (int) value, eventSuffix);
        }

        public void EconomyEvent(CurrencyType currency, int value, string eventSuffix)
        {
            if (string.IsNullOrEmpty(eventSuffix))
            {
                Debug.Log("Statistics: Null or empty economy event suffix.");
                return;
            }

            // The sign picks the event: zero and above count as a source, below zero as a sink.
            // Example: value -5 with suffix "shop" sends Event "economy.<code>.sink.shop", then
            // BiSdkEvent "currency_spend" with the code, "shop" and "5". The "Value" field goes
            // only with the first send, because Event clears the payload.
            string currencyCode = Constants.Currency[currency].LuaName;

            AddEventPayload("Value", value);
            Event("economy." + currencyCode + (value >= 0 ? ".source." : ".sink.") + eventSuffix);
            BiSdkEvent(value >= 0 ? "currency_add" : "currency_spend"
                , currencyCode
                , eventSuffix
                , Mathf.Abs(value).ToString());
        }

        /// <summary>
        /// доходы и расходы
        /// </summary>
        /// <param name="table"></param>
        /// <param name="eventSuffix"></param>
        public void EconomyEvent(LuaTable table, string eventSuffix)
        {
            // Reads each known currency from the table by its LuaName. Missing entries are
            // skipped, and numbers are truncated, so 12.7 sends 12 and 0.5 becomes 0. Only
            // positive amounts are sent, which makes every event here a source event.
            foreach (Constants.CurrencyInfo currencyInfo in Constants.CurrencyByName.Values)
            {
                object tableValue = table[currencyInfo.LuaName];
                if (tableValue == null)
                {
                    continue;
                }
                
                if (tableValue is double || tableValue is long)
                {
                    int value = (int) System.Convert.ToDouble(tableValue);
                    if (value <= 0)
                    {
                        continue;
                    }
                    
                    SendEconomyEventByType(currencyInfo.Type, value, eventSuffix);
                }
                else // error
                {
                    Debug.LogErrorFormat("Statistics: wrong value type! '{0}' must be a double type.", currencyInfo.LuaName);
                }
            }
        }

        public void EconomyEvent(CurrencyOperations operations, string eventSuffix)
        {
            // Each operation is sent separately, so a negative value becomes a sink event.
            foreach (CurrencyOperation item in operations)
            {
                SendEconomyEventByType(item.type, item.value, eventSuffix);
            }
        }

        public void SendEconomyEventByType(CurrencyType currency, int value, string subject)
        {
            // Only these seven currencies are reported. Any other type throws
            // ArgumentOutOfRangeException with an empty parameter name.
            switch (currency)
            {
                case CurrencyType.Gold:
                case CurrencyType.Diamonds:
                case CurrencyType.Stars:
                case CurrencyType.Energy:
                case CurrencyType.XpPoints:
                case CurrencyType.Hints:
                case CurrencyType.MultiHints:
                    EconomyEvent(currency, value, subject);
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException(string.Empty, currency, null);
            }
        }
        
        public void TrackRevenue(string gameResourceType, string productId, string shortProductId, int configUsdPrice,
            float storePrice, string currencyCode, PaymentReceipt receiptInfo, RewardedItems rewardedItems)
        {
            // The counters are stored as doubles and cast back to int. Example: a stored count of
            // 2 means this is not the first purchase, and 3 is written back.
            int purchaseCount = (int) (double) DataAccess.Instance.GlobalValueGet(StatisticsHelper.UserIapCount, 0d);
            bool isFirstPurchase = purchaseCount == 0;
            DataAccess.Instance.GlobalValueSet(StatisticsHelper.UserIapCount, (double) (purchaseCount + 1));

            int iapTotal = (int) (double) DataAccess.Instance.GlobalValueGet(StatisticsHelper.UserIapTotal, 0d);
            // The running total adds the configured USD price, not the store price.
            DataAccess.Instance.GlobalValueSet(StatisticsHelper.UserIapTotal, (double) (iapTotal + configUsdPrice));
            
            DataAccess.Instance.GlobalValueSet(StatisticsHelper.UserIapLastTime, Utils.UtcUnixTime());

            var receiptData = new PurchaseReceiptInfo
            {
                Receipt = receiptInfo.Receipt,
                ReceiptSignature = receiptInfo.ReceiptSignature,
                TransactionId = receiptInfo.TransactionId,
            };

            AddEventPayload("Value", configUsdPrice);
            AddEventPayload("TransactionID", receiptInfo.TransactionId, false);

            // This Event carries Value, TransactionID and the base fields to ProviderNames.Swrve,
            // then clears them before the purchase send that follows.
            Event((isFirstPurchase ? "iap.first_purchase." : "iap.purchase.") + shortProductId);
            _analyticsManager.SendInAppPurchaseEvent(1, productId, storePrice, currencyCode, rewardedItems, receiptData, new[] {ProviderNames.Swrve});

            if (isFirstPurchase)
            {
                // The first-purchase Adjust event is sent only when the stored count was 0, and
                // before the Adjust purchase event.
                AdjustEvent("slpi56");
            }
            _analyticsManager.SendInAppPurchaseEvent(1, productId, storePrice, currencyCode, rewardedItems, receiptData, new[] {ProviderNames.Adjust});
			
            // BI fields are built after the Swrve Event has cleared the payload, so they do not
            // mix with its fields.
            AddBasePayloadForBiSdkEvent();
            Constants.CurrencyInfo currencyInfo = Constants.Currency[CurrencyType.Diamonds];
            string diamondsName = currencyInfo.LuaName;

            AddEventPayload("first_purchase", isFirstPurchase ? "1" : "0", false);
            // Prefers the rewarded item whose Type matches the diamonds LuaName, ignoring case,
            // and falls back to the first item.
            var item = rewardedItems.Items.Find(x => string.Equals(x.Type, diamondsName, System.StringComparison.OrdinalIgnoreCase))
                       ?? rewardedItems.Items.First();
            if (item != null)
            {
                AddEventPayload("product_type", item.Type, false);
                AddEventPayload("product_qty", item.Amount);
            }

            // The price is formatted with the invariant culture, so the decimal separator is
            // always a dot.
            _analyticsManager.SendEvent("purchase", productId,
                storePrice.ToString(CultureInfo.InvariantCulture), currencyCode, _eventPayload, new[] {ProviderNames.GhAnalytics});

            List<RewardedItems.Item> rewardedItemsList = rewardedItems.Items;
            // Used only for the log line. Dictionary.Add throws on a repeated Type, so rewarded
            // item types must be unique here.
            var itemsData = new Dictionary<string, string>(rewardedItemsList.Count);
            foreach(RewardedItems.Item item1 in rewardedItemsList)
            {
                itemsData.Add(item1.Type, item1.Amount.ToString());
            }
            Debug.LogFormat("Statistics: Iap event > PID: {0} Price: {1} {2}. {3}", productId, storePrice, currencyCode, fastJSON.JSON.ToJSON(itemsData));
        }

        public void AddUserDataToPayload(string userDataKey)
        {
            // A missing key logs an error inside GetUserData and adds nothing.
            IDictionary<string, string> userData = GetUserData(userDataKey);
            if (userData != null)
            {
                foreach (KeyValuePair<string, string> pair in userData)
                {
                    // Entries are added as required values, so an empty value in the set is
                    // rejected with an error.
                    AddEventPayload(pair.Key, pair.Value, false);
                }                 
            }
        }

        public void AddEventPayload(string key, int value)
        {
            AddEventPayload(key, value.ToString(), false);
        }

        public void AddEventPayload(string key, double value)
        {
            // Invariant culture keeps the dot as the decimal separator whatever the device locale.
            AddEventPayload(key, value.ToString(CultureInfo.InvariantCulture), false);
        }

        public void AddEventPayload(string key, string value, bool optional = false)
        {
            // An empty key is always rejected. An empty value is rejected unless optional is true,
            // in which case it is stored as given.
            if (string.IsNullOrEmpty(key))
            {
                Debug.LogError("Statistics.AddEventPayload: Key is null or empty.");
                return;
            }

            if (!optional && string.IsNullOrEmpty(value))
            {
                Debug.LogErrorFormat("Statistics.AddEventPayload: Value for key \"{0}\" is null or empty. ", key);
                return;
            }

            if (_eventPayload.ContainsKey(key))
            {
                Debug.LogWarningFormat("Statistics.AddEventPayload: Key '{0}' exists in dictionary. Overwrite value {1}.", key, value);
            }

            _eventPayload[key] = value;
        }

        private void AddBasePayloadForSwrveEvent()
        {
            ChaptersManager chaptersManager = ChaptersManager.Instance;
            ScenesManager scenesManager = ScenesManager.Instance;
            bool chapterExist = chaptersManager != null && chaptersManager.CurChapter != null
                                                        && !string.IsNullOrEmpty(chaptersManager.CurChapterName);
            if (chapterExist)
            {
                // Case_ID and Task_ID are added only when a chapter is loaded. Task_ID is the name
                // of the last task in the list.
                AddEventPayload("Case_ID", chaptersManager.CurChapterName, false);

                Game.ChapterTasks.ChapterTaskManager taskManager = chaptersManager.CurChapter.TaskManager;
                if(taskManager != null)
                {
                    Game.ChapterTasks.Task lastTask = taskManager.GetTasksList().Last();
                    if(lastTask != null)
                    {
                        AddEventPayload("Task_ID", lastTask.name, false);    
                    }
                }
            }

            AddEventPayload("DiamondsBalance", Player.Diamonds);
            AddEventPayload("EnergyBalance", Player.Energy);
            AddEventPayload("GoldBalance", Player.Gold);
            AddEventPayload("HintsBalance", Player.Hints);
            AddEventPayload("Level", Player.LevelInt);
            AddEventPayload("MaxEnergy", Player.EnergyCap);
            AddEventPayload("MultiHintsBalance", Player.MultiHints);
            
            // Scene needs both a loaded chapter and a scenes manager.
            if (chapterExist && scenesManager != null)
            {
                AddEventPayload("Scene", scenesManager.CurSceneName, false);
            }
            
            AddEventPayload("UserUUID", Player.Id, false);

            IProfile profile = ObleNia.Social.Facebook.Profile;
            // social_id is added only for a profile with a non-empty user id.
            if (profile != null && !string.IsNullOrEmpty(profile.UserId))
            {
                AddEventPayload("social_id", profile.UserId, false);    
            }
        }

        private void AddBasePayloadForBiSdkEvent()
        {
            ChaptersManager chaptersManager = ChaptersManager.Instance;
            bool chapterExist = chaptersManager != null && chaptersManager.CurChapter != null
                                                        && !string.IsNullOrEmpty(chaptersManager.CurChapterName);
            // case_played, star_balance and case_progression are sent only while a chapter is
            // loaded.
            if (chapterExist)
            {
                string chapterName = chaptersManager.CurChapterName;
                AddEventPayload("case_played", chaptersManager.CurChapterName, false);
                AddEventPayload("star_balance", Player.Stars);
                // Progress is stored per chapter as a double and truncated to a whole percent.
                int progress = (int)(double) DataAccess.Instance.ChapterValueGet(chapterName, "case_progress", 0d);
                AddEventPayload("case_progression", progress);// in %
            }

            AddEventPayload("diamond_balance", Player.Diamonds);
            AddEventPayload("energy_balance", Player.Energy);
            AddEventPayload("gold_balance", Player.Gold);
            AddEventPayload("hints_balance", Player.Hints);
            AddEventPayload("user_level", Player.LevelInt);

            // Get last valid available case.
            int maxCaseCompleted = (int) (double) DataAccess.Instance.GlobalValueGet("unlocked_cases_number", 0.0) - 1;//unlocked_cases_number
            AddEventPayload("max_case_completed", maxCaseCompleted);
            AddEventPayload("multihints_balance", Player.MultiHints);
            AddEventPayload("player_id", Player.Id, false);
        }

        /// <summary>
        /// On failure the pending payload is cleared, so a rejected event's fields are not sent
        /// with the next one.
        /// </summary>
        private bool ValidateEventName(string eventName)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                Debug.LogErrorFormat("Statistics: Empty or null event name.");
                ClearEventPayload();
                return false;
            }

            return true;
        }
    }
}
