/*
 * Describes one rewarded-video load by placement id and optional targeting. The code that performs
 * the load calls RaiseOnLoaded with the RewardedVideo, or RaiseOnFailedToLoad with an error
 * message. Each call reaches its subscribers only through TelvatraManager's main-thread hand-off,
 * and only if at least one subscriber is attached.
 */
using Telvatra.Core;
using UnityEngine;

namespace Telvatra.Ads
{
	public class RewardedVideoLoadRequest
	{
        public delegate void RewaredVideoLoadedHandler(RewardedVideo request);
        public delegate void AdFailedToLoadHandler(string errorMessage);

        public string PlacementId;
        public AdLoadInfo LoadInfo;

        /// <summary>
        /// When loadInfo is omitted, LoadInfo stays null; no empty AdLoadInfo is created here.
        /// </summary>
        public RewardedVideoLoadRequest(string placementId, AdLoadInfo loadInfo = null)
        {
            PlacementId = placementId;
            LoadInfo = loadInfo;
        }

        public event RewaredVideoLoadedHandler OnLoaded;
        public void RaiseOnLoaded(RewardedVideo interstitial)
        {
            if (OnLoaded != null)
            {
                TelvatraManager.Instance.RunOrQueueActionOnMainThread(() =>
                {
                    OnLoaded(interstitial);
                });
            }
        }

        public event AdFailedToLoadHandler OnFailedToLoad;
        /// <summary>
        /// Failure carries only a message string; subscribers get neither the request nor the
        /// placement id.
        /// </summary>
        public void RaiseOnFailedToLoad(string errorMessage)
        {
            if (OnFailedToLoad != null)
            {
                TelvatraManager.Instance.RunOrQueueActionOnMainThread(() =>
                {
                    OnFailedToLoad(errorMessage);
                });
            }
        }
	}
}
