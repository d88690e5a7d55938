/*
 * Wraps one rewarded video load through the ad provider, using the same state flow as the other ad
 * wrappers: Initialized, Loading, Loaded or Error, then Shown. Load submits a request created in
 * the constructor. The loaded event stores the RewardedVideo that Show later plays, while a
 * failure event or an immediate provider error moves the state to Error. Besides opening, closing
 * and leaving the application, the video raises a reward event. That event is forwarded to a
 * fourth callback, supplied through the longer Show overload.
 */
using System;
using Telvatra.Ads;
using UnityEngine;

namespace Game.Ads
{
    public class AdReward : IAdReward
    {
        private readonly AdProvider _adProvider;
        private readonly RewardedVideoLoadRequest _adRequest;
        /// <summary>
        /// Set by the loaded event and cleared after Show, so each instance plays its video once.
        /// </summary>
        private RewardedVideo _rewardVideo;

        private Action _onAdLeavingApplication;
        private Action _onAdOpening;
        private Action _onAdClosed;
        /// <summary>
        /// Null when the three-callback Show is used, so no reward callback runs in that case.
        /// </summary>
        private Action _onAdRewarded;

        public AdReward(AdProvider adProvider, string key, string placementId)
        {
            _adProvider = adProvider;
            _adRequest = new RewardedVideoLoadRequest(placementId);
            _adRequest.OnLoaded += InternalOnAdLoaded;
            _adRequest.OnFailedToLoad += InternalOnAdFailedToLoad;
            Type = AdType.RewardVideo;
            Key = key;
            PlacementId = placementId;
            State = AdState.Initialized;
        }

        #region IAdReward implementation

        public AdType Type { get; private set; }

        public string Key { get; private set; }

        public string PlacementId { get; private set; }

        public AdState State { get; private set; }

        public bool Load()
        {
            if (State != AdState.Initialized)
                return false;

            // A non-empty Error means the provider refused the request at once and no later event
            // will follow.
            var loadResult = _adProvider.LoadRewardedVideo(_adRequest);

            if (!string.IsNullOrEmpty(loadResult.Error))
            {
                Debug.LogError(loadResult.Error);
                State = AdState.Error;
            }
            else if (State == AdState.Initialized)
            {
                // Keeps Loaded or Error if a load event already fired during the provider call.
                State = AdState.Loading;
            }

            return State != AdState.Error;
        }

        public bool Show(Action onAdOpening = null, Action onAdClosed = null, Action onAdLeavingApplication = null)
        {
            // Interface overload; it calls the full overload with no reward callback.
            return Show(onAdOpening, onAdClosed, onAdLeavingApplication, null);
        }

        public bool Show(Action onAdOpening, Action onAdClosed, Action onAdLeavingApplication, Action onAdRewarded)
        {
            if (State != AdState.Loaded)
                return false;

            // The state and callbacks are set before the video plays, so events raised during Show
            // find them in place.
            State = AdState.Shown;
            _onAdOpening = onAdOpening;
            _onAdClosed = onAdClosed;
            _onAdLeavingApplication = onAdLeavingApplication;
            _onAdRewarded = onAdRewarded;
            _rewardVideo.Show();
            _rewardVideo = null;

            return true;
        }
        #endregion

        #region AdReward event handlers
        private void InternalOnAdLoaded(RewardedVideo sender)
        {
            _adRequest.OnLoaded -= InternalOnAdLoaded;
            _adRequest.OnFailedToLoad -= InternalOnAdFailedToLoad;
            sender.OnAdLeavingApplication += InternalOnAdLeavingApplication;
            sender.OnAdOpening += InternalOnAdOpening;
            sender.OnAdClosed += InternalOnAdClosed;
            // The reward handler is attached with the others, on the video object rather than on
            // the request.
            sender.OnAdRewarded += InternalOnAdRewarded;
            _rewardVideo = sender;
            State = AdState.Loaded;
        }

        private void InternalOnAdFailedToLoad(string errorMessage)
        {
            Debug.LogErrorFormat("AdReward: Can't load ad '{0}' with placement id '{1}': {2}", Key, PlacementId, errorMessage);
            _adRequest.OnLoaded -= InternalOnAdLoaded;
            _adRequest.OnFailedToLoad -= InternalOnAdFailedToLoad;
            State = AdState.Error;
        }

        private void InternalOnAdOpening(RewardedVideo sender)
        {
            // This pause is matched by UnPauseGame in the closed handler, which restores the
            // control state pushed here.
            AdManager.PauseGame();
            _onAdOpening?.Invoke();
            sender.OnAdOpening -= InternalOnAdOpening;
        }

        private void InternalOnAdClosed(RewardedVideo sender)
        {
            AdManager.UnPauseGame();
            _onAdClosed?.Invoke();
            sender.OnAdClosed -= InternalOnAdClosed;
        }

        private void InternalOnAdLeavingApplication(RewardedVideo sender)
        {
            _onAdLeavingApplication?.Invoke();
            sender.OnAdLeavingApplication -= InternalOnAdLeavingApplication;
        }

        private void InternalOnAdRewarded(RewardedVideo sender, RewardedVideo.Reward reward)
        {
            // The reward argument is not passed on; callers only learn that a reward event
            // happened.
            _onAdRewarded?.Invoke();
            sender.OnAdRewarded -= InternalOnAdRewarded;
        }
        #endregion
    }
}
