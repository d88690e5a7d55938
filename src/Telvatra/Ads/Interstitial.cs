/*
 * Abstract base for a full-screen ad that has no Load method of its own; InterstitialLoadRequest
 * hands a loaded instance to its OnLoaded subscribers. Subclasses implement IsReady, Show and
 * Destroy. The public Raise methods pass events to TelvatraManager's main-thread hand-off, and
 * only when subscribers exist.
 */
using Telvatra.Core;
using UnityEngine;
namespace Telvatra.Ads
{
    public abstract class Interstitial
	{
		public delegate void InterstitialEventHandler(Interstitial sender);

        public abstract bool IsReady { get; }

        public abstract void Destroy();

        public abstract void Show();

        public event InterstitialEventHandler OnAdOpening;

        public event InterstitialEventHandler OnAdClosed;

        public event InterstitialEventHandler OnAdLeavingApplication;

        /// <summary>
        /// The finalizer calls the subclass's Destroy, so cleanup also runs when the garbage
        /// collector reclaims an instance that was never destroyed by its owner. That run happens
        /// on the finalizer thread.
        /// </summary>
        ~Interstitial()
        {
            Destroy();
        }

        /// <summary>
        /// Unlike AdBannerView, these raisers are public, so code outside a subclass can fire them
        /// too.
        /// </summary>
        public void RaiseAdOpeningEvent(Interstitial sender)
        {
            if (OnAdOpening != null)
            {
                TelvatraManager.Instance.RunOrQueueActionOnMainThread(() =>
                {
                    OnAdOpening(sender);
                });
            }
        }
        public void RaiseAdClosedEvent(Interstitial sender)
        {
            if (OnAdClosed != null)
            {
                TelvatraManager.Instance.RunOrQueueActionOnMainThread(() =>
                {
                    OnAdClosed(sender);
                });
            }
        }

        public void RaiseAdLeavingApplication(Interstitial sender)
        {
            if (OnAdLeavingApplication != null)
            {
                TelvatraManager.Instance.RunOrQueueActionOnMainThread(() =>
                {
                    OnAdLeavingApplication(sender);
                });
            }
        }
	}
}
