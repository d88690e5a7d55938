/*
 * Describes one interstitial load by placement id and optional targeting. The code that performs
 * the load reports its outcome by calling RaiseOnLoaded with the Interstitial or
 * RaiseOnFailedToLoad with a message. Each of these forwards to its subscribers through
 * TelvatraManager's main-thread hand-off, and only when a subscriber is attached.
 */
using Telvatra.Core;
using UnityEngine;

namespace Telvatra.Ads
{
	public class InterstitialLoadRequest
	{
        public delegate void AdLoadedHandler(Interstitial request);
        public delegate void AdFailedToLoadHandler(string errorMessage);

        public string PlacementId;
        public AdLoadInfo LoadInfo;

        /// <summary>
        /// When loadInfo is omitted, LoadInfo stays null; no empty AdLoadInfo is created here.
        /// </summary>
        public InterstitialLoadRequest(string placementId, AdLoadInfo loadInfo = null)
        {
            PlacementId = placementId;
            LoadInfo = loadInfo;
        }

        public event AdLoadedHandler OnLoaded;
        public void RaiseOnLoaded(Interstitial interstitial)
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
        /// Failure carries only a message string, with no Interstitial and no sender.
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
