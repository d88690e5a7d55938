/*
 * Abstract base for a rewarded ad. Subclasses implement IsReady, Show and Destroy, and call the
 * public Raise methods, which pass events to TelvatraManager's main-thread hand-off only when
 * subscribers exist. OnAdRewarded is the one event that carries data beyond the sender: a Reward
 * object. Loaded instances reach callers through RewardedVideoLoadRequest.OnLoaded.
 */
using System;
using Telvatra.Core;
using UnityEngine;
namespace Telvatra.Ads
{
    public abstract class RewardedVideo
    {
        public delegate void RewardedVideoEventHandler(RewardedVideo sender);
        public delegate void AdRewardedEventHandler(RewardedVideo sender, Reward reward);

        public abstract bool IsReady { get; }

        public abstract void Show();

        public abstract void Destroy();

        public event RewardedVideoEventHandler OnAdOpening;

        public event RewardedVideoEventHandler OnAdClosed;

        public event AdRewardedEventHandler OnAdRewarded;

        public event RewardedVideoEventHandler OnAdLeavingApplication;


        /// <summary>
        /// The finalizer calls the subclass's Destroy, so cleanup also runs when the garbage
        /// collector reclaims an instance. That run happens on the finalizer thread.
        /// </summary>
        ~RewardedVideo()
        {
            Destroy();
        }

        public void RaiseAdOpeningEvent(RewardedVideo sender)
        {
            if (OnAdOpening != null)
            {
                TelvatraManager.Instance.RunOrQueueActionOnMainThread(() =>
                {
                    OnAdOpening(sender);
                });
            }
        }
        public void RaiseAdClosedEvent(RewardedVideo sender)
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
        /// The reward object is passed to handlers as received, with no check on its type or
        /// amount.
        /// </summary>
        public void RaiseAdRewarded(RewardedVideo sender, Reward reward)
        {
            if (OnAdRewarded != null)
            {
                TelvatraManager.Instance.RunOrQueueActionOnMainThread(() =>
                {
                    OnAdRewarded(sender, reward);
                });
            }
        }
        public void RaiseAdLeavingApplication(RewardedVideo sender)
        {
            if (OnAdLeavingApplication != null)
            {
                TelvatraManager.Instance.RunOrQueueActionOnMainThread(() =>
                {
                    OnAdLeavingApplication(sender);
                });
            }
        }

        /// <summary>
        /// A plain pair of a reward type and amount. Amount is a double, so fractional values such
        /// as 2.5 can be represented, and nothing here rejects zero or negative amounts.
        /// </summary>
        public class Reward
        {
            public string Type;

            public double Amount;
        }
    }
}
