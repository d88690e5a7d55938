/*
 * Wraps one banner view from the ad provider in a small state machine that moves from Initialized
 * to Loading, then to Loaded or Error, then to Shown. The constructor creates the view and
 * subscribes to its load outcome events. Load works once, and Show works only after the loaded
 * event has set the state to Loaded. The load handlers drop both load subscriptions. On success
 * they attach one-shot handlers for opening, closing and leaving the application, which pause or
 * resume the game through AdManager and then call the callbacks that Show stored.
 */
using System;
using Telvatra.Ads;
using UnityEngine;

namespace Game.Ads
{
    public class AdBanner : IAdBanner
    {
        /// <summary>
        /// Created once in the constructor; every later state change in this class comes from this
        /// view's events.
        /// </summary>
        private readonly AdBannerView _bannerView;

        /// <summary>
        /// Caller callbacks stored by Show. Each forwarding handler unsubscribes itself before
        /// invoking, so each callback fires at most once.
        /// </summary>
        private Action _onAdLeavingApplication;
        private Action _onAdOpening;
        private Action _onAdClosed;

        public AdBanner(AdProvider adProvider, string key, string placementId, int width, int height, bool bottom)
        {
            // The bottom flag decides both the screen position here and the Type below, so a
            // bottom banner reports AdType.BottomBanner.
            _bannerView = adProvider.CreateBannerView(placementId, width, height, bottom ? AdPosition.Bottom : AdPosition.Top);
            _bannerView.OnAdLoaded += InternalOnAdLoaded;
            _bannerView.OnAdFailedToLoad += InternalOnAdFailedToLoad;
            Type = bottom ? AdType.BottomBanner : AdType.TopBanner;
            Key = key;
            PlacementId = placementId;
            State = AdState.Initialized;
        }

        #region IAdBanner implementation

        public AdType Type { get; private set; }

        public string Key { get; private set; }

        public string PlacementId { get; private set; }

        public AdState State { get; private set; }

        public bool Load()
        {
            // Only an Initialized banner may load; a second call, or a call after Loaded or Error,
            // returns false without touching the view.
            if (State != AdState.Initialized)
                return false;

            _bannerView.Load();

            // The view may raise its loaded or failed event during Load itself; this check keeps
            // that result instead of overwriting it with Loading.
            if (State == AdState.Initialized)
                State = AdState.Loading;

            // True while the load is pending or has already succeeded; false only if it failed
            // during the call.
            return State != AdState.Error;
        }

        public bool Show(Action onAdOpening = null, Action onAdClosed = null, Action onAdLeavingApplication = null)
        {
            if (State != AdState.Loaded)
                return false;

            // The state and callbacks are set before the view is shown, so events raised during
            // Show find them in place.
            State = AdState.Shown;
            _onAdOpening = onAdOpening;
            _onAdClosed = onAdClosed;
            _onAdLeavingApplication = onAdLeavingApplication;
            _bannerView.Show();

            return true;
        }

        #endregion

        #region AdBannerView event handlers

        private void InternalOnAdLoaded(AdBannerView sender)
        {
            // Removing both load subscriptions stops a later load outcome from changing the state
            // again.
            _bannerView.OnAdLoaded -= InternalOnAdLoaded;
            _bannerView.OnAdFailedToLoad -= InternalOnAdFailedToLoad;
            sender.OnAdLeavingApplication += InternalOnAdLeavingApplication;
            sender.OnAdOpening += InternalOnAdOpening;
            sender.OnAdClosed += InternalOnAdClosed;
            State = AdState.Loaded;
        }

        private void InternalOnAdFailedToLoad(AdBannerView sender)
        {
            Debug.LogErrorFormat("AdBanner: Can't load ad '{0}' with placement id '{1}'!", Key, PlacementId);
            _bannerView.OnAdLoaded -= InternalOnAdLoaded;
            _bannerView.OnAdFailedToLoad -= InternalOnAdFailedToLoad;
            State = AdState.Error;
        }

        private void InternalOnAdOpening(AdBannerView sender)
        {
            // This pause is matched by UnPauseGame in the closed handler.
            AdManager.PauseGame();
            sender.OnAdOpening -= InternalOnAdOpening;
            _onAdOpening?.Invoke();
        }

        private void InternalOnAdClosed(AdBannerView sender)
        {
            AdManager.UnPauseGame();
            sender.OnAdClosed -= InternalOnAdClosed;
            _onAdClosed?.Invoke();
        }

        private void InternalOnAdLeavingApplication(AdBannerView sender)
        {
            sender.OnAdLeavingApplication -= InternalOnAdLeavingApplication;
            _onAdLeavingApplication?.Invoke();
        }
        #endregion
    }
}
