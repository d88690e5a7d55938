/*
 * A static entry point that keeps one wrapper per key for each ad kind (interstitial, banner,
 * rewarded video), along with the placement ids those keys map to. Initialize must run first. It
 * creates the provider, hooks the SDK's initialization and availability events, starts a fetch of
 * remote ad settings, and fills the placement tables from the Lua app config. The Load methods
 * create a wrapper for a key unless one is already loading or loaded, and the TryToLoad methods
 * repeat those calls on a coroutine with a pause between attempts. The Show methods remove a
 * wrapper from its table unless it is still loading. The wrappers call PauseGame and UnPauseGame
 * around each displayed ad.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ObleNia;
using ObleNia.Web;
using NLua;
using Telvatra.Ads;
using Telvatra.Core;
using UnityEngine;

namespace Game.Ads
{
    public static class AdManager
    {
        /// <summary>
        /// Provider name passed to AdProvider.Create; Initialize returns false if it is empty.
        /// </summary>
        private const string Provider = "supersonic";

        private static AdProvider _adProvider;
        /// <summary>
        /// These flags are set only by SDK events, never by a Load call. LoadInterstitial and
        /// LoadRewardedVideo refuse to create wrappers until their flag is true; banners have no
        /// such flag.
        /// </summary>
        private static bool       _isInterstitialReady;
        private static bool       _isRewardedVideoReady;

        /// <summary>
        /// All six tables compare keys ignoring case, so "RewardedVideoOutOfTime" and
        /// "rewardedvideooutoftime" name the same entry.
        /// </summary>
        private static readonly Dictionary<string, string>            InterstitialAdsPlacementIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, string>            BannerAdsPlacementIds       = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, string>            RewardedVideoAdsPlacementIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// At most one wrapper per key; a new load replaces any entry that is neither loading nor
        /// loaded.
        /// </summary>
        private static readonly Dictionary<string, IAdInterstitial>   InterstitialAds             = new Dictionary<string, IAdInterstitial>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, IAdBanner>         BannerAds                   = new Dictionary<string, IAdBanner>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, IAdReward>         RewardedVideoAds            = new Dictionary<string, IAdReward>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Key names that callers use to look up entries in both the placement tables and the
        /// wrapper tables.
        /// </summary>
        public const string StartSceneInterstitialName       = "InterstitialStartScene";
        public const string FortuneWheelRewardedVideoName    = "RewardedVideoFortuneWheel";
        public const string OutOfEnergyRewardedVideoName     = "RewardedVideoOutOfEnergy";
        public const string OutOfTimeRewardedVideoName       = "RewardedVideoOutOfTime";

        /// <summary>
        /// Stored by Initialize. The rewarded callback is cleared after its first call; the
        /// interstitial one stays set, but its event is unhooked after firing.
        /// </summary>
        private static Action _onInterstitialInitSuccess;
        private static Action _onRewardedVideoInitSuccess;

        public static bool Initialize(Action onInterstitialInitSuccess = null, Action onRewardedVideoInitSuccess = null)
        {
            _onInterstitialInitSuccess = onInterstitialInitSuccess;
            _onRewardedVideoInitSuccess = onRewardedVideoInitSuccess;
            // The event hooks are added before the provider checks below, so they remain attached
            // even when Initialize returns false.
            SupersonicEvents.onInterstitialInitSuccessEvent += SupersonicEventsOnOnInterstitialInitSuccessEvent;
            SupersonicEvents.onVideoAvailabilityChangedEvent += SupersonicEventsOnOnVideoAvailabilityChangedEvent;
            SupersonicEvents.onInterstitialInitFailedEvent += error => Debug.LogErrorFormat("AdManager: Can't initialize interstitial ads! {0} - {1}", error.getErrorCode(), error.getDescription());
            SupersonicEvents.onRewardedVideoInitFailEvent += error => Debug.LogErrorFormat("AdManager: Can't initialize rewarded video ads! {0} - {1}", error.getErrorCode(), error.getDescription());

            if (string.IsNullOrEmpty(Provider))
                return false;

            _adProvider = AdProvider.Create(TelvatraManager.Instance.Config, Provider);

            if (_adProvider == null)
                return false;

            // The settings request runs on a coroutine and does not delay the return; HttpCallback
            // stores its result.
            if (!string.IsNullOrEmpty(ExtDataUpdater.AdSettingsUri))
            {
                var http = new HttpConnection(HttpCallback);
                CoroutineStarter.StartCoroutine(http.Request(ExtDataUpdater.AdSettingsUri, "GET"));
            }

            // The expected shape is a table keyed by ad kind (Interstitial, Banner or
            // RewardedVideo) whose values are tables mapping ad key to placement id; other kinds
            // are skipped. For example, Interstitial = { InterstitialStartScene = "p1" } maps that
            // key to p1 in InterstitialAdsPlacementIds.
            if (LuaAppConfig.TryGet("ad_placement_settings", out LuaTable adPlacements))
            {
                var typesEnumerator = adPlacements.GetEnumerator();

                while (typesEnumerator.MoveNext())
                {
                    Dictionary<string, string> adToPlacementsDictionary;

                    switch ((string)typesEnumerator.Key)
                    {
                        case "Interstitial":
                            adToPlacementsDictionary = InterstitialAdsPlacementIds;
                            break;
                        case "Banner":
                            adToPlacementsDictionary = BannerAdsPlacementIds;
                            break;
                        case "RewardedVideo":
                            adToPlacementsDictionary = RewardedVideoAdsPlacementIds;
                            break;
                        default: continue;
                    }

                    var adPlacementsEnumerator = ((LuaTable)typesEnumerator.Value).GetEnumerator();

                    while (adPlacementsEnumerator.MoveNext())
                    {
                        // Non-string keys are logged and skipped, and a repeated key overwrites
                        // the earlier placement id.
                        if (adPlacementsEnumerator.Key is string adId)
                        {
                            adToPlacementsDictionary[adId] = (string)adPlacementsEnumerator.Value;
                        }
                        else
                        {
                            Debug.LogError("AdManager: Can't get key from ad_placement_settings table!");
                        }
                    }

                    ((LuaTable)typesEnumerator.Value).Dispose();
                }

                adPlacements.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Runs once: after setting the ready flag and calling the stored callback, it unhooks
        /// itself.
        /// </summary>
        private static void SupersonicEventsOnOnInterstitialInitSuccessEvent()
        {
            _isInterstitialReady = true;
            _onInterstitialInitSuccess?.Invoke();
            SupersonicEvents.onInterstitialInitSuccessEvent -= SupersonicEventsOnOnInterstitialInitSuccessEvent;
        }

        /// <summary>
        /// Availability can change in both directions and the flag follows it, but the callback
        /// fires only the first time videos become available and is then cleared.
        /// </summary>
        private static void SupersonicEventsOnOnVideoAvailabilityChangedEvent(bool available)
        {
            _isRewardedVideoReady = available;

            if (!_isRewardedVideoReady)
                return;

            if (_onRewardedVideoInitSuccess == null)
                return;

            _onRewardedVideoInitSuccess();
            _onRewardedVideoInitSuccess = null;
        }

        /// <summary>
        /// Resolves the placement id: an explicit id wins, otherwise the configured id for the key
        /// is used; with neither, the load fails. For example, key InterstitialStartScene with no
        /// id uses its config entry.
        /// </summary>
        public static bool LoadInterstitial(string key, string placementId = null)
        {
            if (_adProvider == null || !_adProvider.SupportsInterstitials || !_isInterstitialReady)
                return false;

            if (string.IsNullOrEmpty(placementId) && !InterstitialAdsPlacementIds.TryGetValue(key, out placementId))
                return false;

            // An existing wrapper that is loading or loaded counts as success and is reused. One
            // in Error, Initialized or Shown is replaced.
            if (InterstitialAds.TryGetValue(key, out var adUnit) && (adUnit.State == AdState.Loaded || adUnit.State == AdState.Loading))
                return true;

            var adInterstitial = new AdInterstitial(_adProvider, key, placementId);
            InterstitialAds[key] = adInterstitial;

            // The result reflects only the immediate outcome; a later failure event moves the
            // wrapper to Error without reporting back here.
            return adInterstitial.Load();
        }

        /// <summary>
        /// Returns at once; the coroutine only logs the outcome.
        /// </summary>
        public static void TryToLoadInterstitial(int retryCount, float retryTime, string key, string placementId = null)
        {
            CoroutineStarter.StartCoroutine(LoadInterstitialEnumerator(retryCount, retryTime, key, placementId));
        }

        /// <summary>
        /// The name a retry loop logs: the placement id in use, or the key when none is known.
        /// </summary>
        private static string AdName(Dictionary<string, string> placementIds, string key, string placementId)
        {
            if (!string.IsNullOrEmpty(placementId))
                return placementId;
            string configuredId;
            return placementIds.TryGetValue(key, out configuredId) ? configuredId : key;
        }

        private static IEnumerator LoadInterstitialEnumerator(int retryCount, float retryTime, string key, string placementId)
        {
            var tryCount = 0;
            var ret = false;
            var adName = AdName(InterstitialAdsPlacementIds, key, placementId);

            // Tries at most retryCount times and stops as soon as a call returns true. With
            // retryCount 3 and three failures, it waits three times, including once after the last
            // try, before the final warning. With retryCount 0, it makes no attempt and logs the
            // failure.
            while (tryCount < retryCount && !(ret = LoadInterstitial(key, placementId)))
            {
                tryCount++;
                Debug.LogWarningFormat("AdManager: Can't load interstitial ad '{0}'. Retrying in {1} sec.", adName, retryTime);
                yield return new WaitForSeconds(retryTime);
            }

            // Success here means the load was started or an ad was already loading or loaded;
            // actual completion still comes from the wrapper's events.
            if (ret)
            {
                Debug.LogFormat("AdManager: Interstitial ad '{0}' was loaded successfully.", adName);
            }
            else
            {
                Debug.LogWarningFormat("AdManager: Can't load interstitial ad '{0}' after {1} attempts.", adName, retryCount);
            }
        }

        public static bool ShowInterstitial(string key, Action onAdOpening = null, Action onAdClosed = null, Action onAdLeavingApplication = null)
        {
            // Showing requires an existing wrapper for the key; with none there is nothing to
            // show.
            if (InterstitialAds.Count == 0)
                return false;

            InterstitialAds.TryGetValue(key, out var match);

            if (match == null)
                return false;

            // A wrapper that is still Loading stays in the table so it can be shown later. Any
            // other outcome removes it, so a failed or already shown ad must be loaded again.
            if (!match.Show(onAdOpening, onAdClosed, onAdLeavingApplication) && match.State == AdState.Loading)
                return false;

            InterstitialAds.Remove(key);
            // True only when this wrapper ended in Shown; a removed wrapper in Error or
            // Initialized gives false.
            return match.State == AdState.Shown;
        }

        public static bool IsInterstitialLoaded(string key)
        {
            if (InterstitialAds.Count == 0)
                return false;

            InterstitialAds.TryGetValue(key, out var match);
            return match != null && match.State == AdState.Loaded;
        }

        /// <summary>
        /// No readiness flag is checked here. Width, height and bottom only affect a newly created
        /// banner, so a reused banner keeps its original size and position.
        /// </summary>
        public static bool LoadBanner(string key, string placementId, int width, int height, bool bottom = true)
        {
            if (_adProvider == null || !_adProvider.SupportsBannerAds)
                return false;

            if (string.IsNullOrEmpty(placementId) && !BannerAdsPlacementIds.TryGetValue(key, out placementId))
                return false;

            if (BannerAds.TryGetValue(key, out var adUnit) && (adUnit.State == AdState.Loaded || adUnit.State == AdState.Loading))
                return true;

            var adBanner = new AdBanner(_adProvider, key, placementId, width, height, bottom);
            BannerAds[key] = adBanner;

            return adBanner.Load();
        }

        public static void TryToLoadBanner(int retryCount, float retryTime, string key, string placementId, int width, int height, bool bottom = true)
        {
            CoroutineStarter.StartCoroutine(LoadBannerEnumerator(retryCount, retryTime, key, placementId, width, height, bottom));
        }

        private static IEnumerator LoadBannerEnumerator(int retryCount, float retryTime, string key, string placementId, int width, int height, bool bottom)
        {
            var tryCount = 0;
            var ret = false;
            var adName = AdName(BannerAdsPlacementIds, key, placementId);

            while (tryCount < retryCount && !(ret = LoadBanner(key, placementId, width, height, bottom)))
            {
                tryCount++;
                Debug.LogWarningFormat("AdManager: Can't load banner ad '{0}'. Retrying in {1} sec.", adName, retryTime);
                yield return new WaitForSeconds(retryTime);
            }

            if (ret)
            {
                Debug.LogFormat("AdManager: Banner ad '{0}' was loaded successfully.", adName);
            }
            else
            {
                Debug.LogWarningFormat("AdManager: Can't load banner ad '{0}' after {1} attempts.", adName, retryCount);
            }
        }

        public static bool ShowBanner(string key, Action onAdOpening = null, Action onAdClosed = null, Action onAdLeavingApplication = null)
        {
            if (BannerAds.Count == 0)
                return false;

            BannerAds.TryGetValue(key, out var match);

            if (match == null)
                return false;

            if (!match.Show(onAdOpening, onAdClosed, onAdLeavingApplication) && match.State == AdState.Loading)
                return false;

            BannerAds.Remove(key);
            return match.State == AdState.Shown;
        }

        public static bool IsBannerLoaded(string key)
        {
            if (BannerAds.Count == 0)
                return false;

            BannerAds.TryGetValue(key, out var match);
            return match != null && match.State == AdState.Loaded;
        }

        public static bool LoadRewardedVideo(string key, string placementId = null)
        {
            if (_adProvider == null || !_adProvider.SupportsRewardedVideos || !_isRewardedVideoReady)
                return false;

            if (string.IsNullOrEmpty(placementId) && !RewardedVideoAdsPlacementIds.TryGetValue(key, out placementId))
                return false;

            if (RewardedVideoAds.TryGetValue(key, out var adUnit) && (adUnit.State == AdState.Loaded || adUnit.State == AdState.Loading))
                return true;

            var adReward = new AdReward(_adProvider, key, placementId);
            RewardedVideoAds[key] = adReward;

            return adReward.Load();
        }

        public static void TryToLoadRewardedVideo(int retryCount, float retryTime, string key, string placementId = null)
        {
            CoroutineStarter.StartCoroutine(LoadRewardedVideoEnumerator(retryCount, retryTime, key, placementId));
        }

        /// <summary>
        /// The delay applies once before the first attempt; after that, retries use retryTime.
        /// </summary>
        public static void TryToLoadRewardedVideoDelayed(int retryCount, float retryTime, float delayTime, string key, string placementId = null)
        {
            CoroutineStarter.StartCoroutine(InvokeWithDelay(LoadRewardedVideoEnumerator(retryCount, retryTime, key, placementId), delayTime));
        }

        private static IEnumerator LoadRewardedVideoEnumerator(int retryCount, float retryTime, string key, string placementId)
        {
            var tryCount = 0;
            var ret = false;
            var adName = AdName(RewardedVideoAdsPlacementIds, key, placementId);

            while (tryCount < retryCount && !(ret = LoadRewardedVideo(key, placementId)))
            {
                tryCount++;
                Debug.LogWarningFormat("AdManager: Can't load rewarded video ad '{0}'. Retrying in {1} sec.", adName, retryTime);
                yield return new WaitForSeconds(retryTime);
            }

            if (ret)
            {
                Debug.LogFormat("AdManager: Rewarded video ad '{0}' was loaded successfully.", adName);
            }
            else
            {
                Debug.LogWarningFormat("AdManager: Can't load rewarded video ad '{0}' after {1} attempts.", adName, retryCount);
            }
        }

        /// <summary>
        /// Unlike the other Show methods, the wrapper is removed before Show, so any wrapper not
        /// Loading is dropped whether or not it plays.
        /// </summary>
        public static bool ShowRewardedVideo(string key, Action onAdOpening, Action onAdClosed, Action onAdLeavingApplication, Action onAdRewarded)
        {
            if (RewardedVideoAds.Count == 0)
                return false;

            RewardedVideoAds.TryGetValue(key, out var match);

            if (match == null || match.State == AdState.Loading)
                return false;

            RewardedVideoAds.Remove(key);

            if (!match.Show(onAdOpening, onAdClosed, onAdLeavingApplication, onAdRewarded))
                return false;
            return match.State == AdState.Shown;
        }

        public static bool IsRewardedVideoLoaded(string key)
        {
            if (RewardedVideoAds.Count == 0)
                return false;

            RewardedVideoAds.TryGetValue(key, out var match);
            return match != null && match.State == AdState.Loaded;
        }

        /// <summary>
        /// Saves the user control state before disabling controls. UnPauseGame pops that saved
        /// state, so each pause needs exactly one unpause to keep the pushes and pops balanced.
        /// </summary>
        public static void PauseGame()
        {
            AppGlobal.UserControlsPushState();
            AppGlobal.UserControlsEnabled = false;
            AppGlobal.PauseAllAudio(true);
        }

        public static void UnPauseGame()
        {
            AppGlobal.UserControlsPopState();
            AppGlobal.PauseAllAudio(false);
        }

        /// <summary>
        /// Stores the response body, decoded as UTF-8, under the ad_server_settings global value;
        /// every other connection state is ignored.
        /// </summary>
        private static void HttpCallback(HttpConnection sender)
        {
            if (sender.State != HttpConnection.States.DataReceived)
                return;

            var data = Encoding.UTF8.GetString(sender.Data);
            DataAccess.Instance.GlobalValueSet("ad_server_settings", data);
        }

        /// <summary>
        /// Waits delay seconds, then runs the given coroutine and waits for it to finish.
        /// </summary>
        private static IEnumerator InvokeWithDelay(IEnumerator method, float delay)
        {
            yield return new WaitForSeconds(delay);
            yield return CoroutineStarter.StartCoroutine(method);
        }
    }
}
