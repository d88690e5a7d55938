/*
 * Abstract base for a banner ad. Subclasses supply IsReady, Load, Show and Hide, and report ad
 * lifecycle changes by calling the protected Raise methods. Each Raise method checks for
 * subscribers on the calling thread. If there are any, it does not invoke them directly; it passes
 * the invocation to TelvatraManager.Instance.RunOrQueueActionOnMainThread. With no subscribers,
 * nothing is passed on.
 */
using Telvatra.Core;

namespace Telvatra.Ads
{
    public abstract class AdBannerView
    {
        /// <summary>
        /// One handler shape serves all five events, so a handler receives only the view that
        /// raised it and no error details or other payload.
        /// </summary>
        public delegate void BannerViewEventHandler(AdBannerView sender);

        public abstract bool IsReady { get; }

        public abstract void Load();

        public abstract void Show();

        public abstract void Hide();
        public event BannerViewEventHandler OnAdLoaded;

        public event BannerViewEventHandler OnAdFailedToLoad;

        public event BannerViewEventHandler OnAdOpening;

        public event BannerViewEventHandler OnAdClosed;

        public event BannerViewEventHandler OnAdLeavingApplication;

        /// <summary>
        /// The event field is read again inside the lambda, so the handlers invoked are those
        /// attached when the action runs, not those attached when this was called.
        /// </summary>
        protected void RaiseAdLoadedEvent(AdBannerView sender)
        {
            if (OnAdLoaded != null)
            {
                TelvatraManager.Instance.RunOrQueueActionOnMainThread(() =>
                {
                    OnAdLoaded(sender);

                });
            }
        }

        protected void RaiseAdFailedToLoadEvent(AdBannerView sender)
        {
            if (OnAdFailedToLoad != null)
            {
                TelvatraManager.Instance.RunOrQueueActionOnMainThread(() =>
                {
                    OnAdFailedToLoad(sender);
                });
            }
        }

        protected void RaiseAdOpeningEvent(AdBannerView sender)
        {
            if (OnAdOpening != null)
            {
                TelvatraManager.Instance.RunOrQueueActionOnMainThread(() =>
                {
                    OnAdOpening(sender);
                });
            }
        }
        protected void RaiseAdClosedEvent(AdBannerView sender)
        {
            if (OnAdClosed != null)
            {
                TelvatraManager.Instance.RunOrQueueActionOnMainThread(() =>
                {
                    OnAdClosed(sender);
                });
            }
        }
        /// <summary>
        /// This does the same hand-off as the other raisers, though its name has no Event suffix.
        /// </summary>
        protected void RaiseAdLeavingApplication(AdBannerView sender)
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
