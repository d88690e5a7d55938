/*
 * Wraps a single interstitial load through the ad provider and tracks it through Initialized,
 * Loading, Loaded or Error, and Shown. The constructor builds a load request and subscribes to its
 * outcome. Load submits the request once, and the loaded event hands back the Interstitial object
 * that Show later displays. After a successful load, one-shot handlers on that interstitial pause
 * the game on opening and resume it on closing. They also forward each event to the callbacks that
 * Show stored.
 */
using System;
using Telvatra.Ads;
using UnityEngine;

namespace Game.Ads
{
    public class AdInterstitial : IAdInterstitial
    {
        private readonly AdProvider _adProvider;
        private readonly InterstitialLoadRequest _adRequest;
        /// <summary>
        /// Null until the loaded event supplies it and set back to null right after Show, so each
        /// instance shows its ad once.
        /// </summary>
        private Interstitial _interstitial;

        private Action _onAdLeavingApplication;
        private Action _onAdOpening;
        private Action _onAdClosed;

        public AdInterstitial(AdProvider adProvider, string key, string placementId)
        {
            _adProvider = adProvider;
            // One request per instance; its events drive the move out of Loading.
            _adRequest = new InterstitialLoadRequest(placementId);
            _adRequest.OnLoaded += InternalOnAdLoaded;
            _adRequest.OnFailedToLoad += InternalOnAdFailedToLoad;
            Type = AdType.Interstitial;
            Key = key;
            PlacementId = placementId;
            State = AdState.Initialized;
        }

        #region IAdInterstitial implementation

        public AdType Type { get; private set; }

        public string Key { get; private set; }

        public string PlacementId { get; private set; }

        public AdState State { get; private set; }

        public bool Load()
        {
            if (State != AdState.Initialized)
                return false;

            var loadResult = _adProvider.LoadInterstitial(_adRequest);

            // A non-empty Error means the provider rejected the request at once, so the state goes
            // straight to Error without waiting for an event.
            if (!string.IsNullOrEmpty(loadResult.Error))
            {
                Debug.LogError(loadResult.Error);
                State = AdState.Error;
            }
            else if (State == AdState.Initialized)
            {
                // Moves to Loading only if no load event has already changed the state during the
                // provider call.
                State = AdState.Loading;
            }

            // True for a pending or loaded ad, false only when the provider returned an error.
            return State != AdState.Error;
        }

        public bool Show(Action onAdOpening = null, Action onAdClosed = null, Action onAdLeavingApplication = null)
        {
            if (State != AdState.Loaded)
                return false;

            State = AdState.Shown;
            _onAdOpening = onAdOpening;
            _onAdClosed = onAdClosed;
            _onAdLeavingApplication = onAdLeavingApplication;
            _interstitial.Show();
            // Clearing the reference means this wrapper cannot show again; AdManager drops it from
            // its table and builds a new one on the next load.
            _interstitial = null;

            return true;
        }
        #endregion

        #region AdInterstitial event handlers

        private void InternalOnAdLoaded(Interstitial sender)
        {
            _adRequest.OnLoaded -= InternalOnAdLoaded;
            _adRequest.OnFailedToLoad -= InternalOnAdFailedToLoad;
            sender.OnAdLeavingApplication += InternalOnAdLeavingApplication;
            sender.OnAdOpening += InternalOnAdOpening;
            sender.OnAdClosed += InternalOnAdClosed;
            // The sender is kept as the interstitial to show, and the lifecycle handlers above are
            // attached to it rather than to the request.
            _interstitial = sender;
            State = AdState.Loaded;
        }

        private void InternalOnAdFailedToLoad(string errorMessage)
        {
            Debug.LogErrorFormat("AdInterstitial: Can't load ad '{0}' with placement id '{1}': {2}", Key, PlacementId, errorMessage);
            _adRequest.OnLoaded -= InternalOnAdLoaded;
            _adRequest.OnFailedToLoad -= InternalOnAdFailedToLoad;
            State = AdState.Error;
        }

        private void InternalOnAdOpening(Interstitial sender)
        {
            // This pause is matched by UnPauseGame in the closed handler.
            AdManager.PauseGame();
            sender.OnAdOpening -= InternalOnAdOpening;
            _onAdOpening?.Invoke();
        }

        private void InternalOnAdClosed(Interstitial sender)
        {
            AdManager.UnPauseGame();
            sender.OnAdClosed -= InternalOnAdClosed;
            _onAdClosed?.Invoke();
        }

        private void InternalOnAdLeavingApplication(Interstitial sender)
        {
            sender.OnAdLeavingApplication -= InternalOnAdLeavingApplication;
            _onAdLeavingApplication?.Invoke();
        }
        #endregion
    }
}
