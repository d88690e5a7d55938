using System;
using System.Collections.Generic;
using Telvatra.Core;
using UnityEngine;

namespace Telvatra.Ads
{
    /// <summary>
    /// Base of an ad network plugin. Create loads the plugin type by provider name, as
    /// AnalyticsManager does, through its constructor taking a Config.
    /// </summary>
    public abstract class AdProvider
    {
        private static readonly Dictionary<string, string> Providers = new Dictionary<string, string>
        {
            { "supersonic", "Telvatra.Plugins.SupersonicAdProvider" }
        };

        /// <summary>
        /// Returns null, and logs, when the provider is unknown or its plugin is not loaded.
        /// </summary>
        public static AdProvider Create(Config config, string providerName)
        {
            string typeName;
            Type providerType = Providers.TryGetValue(providerName, out typeName) ? Type.GetType(typeName) : null;
            if (providerType == null)
            {
                Debug.LogErrorFormat("AdProvider: Unknown ad provider '{0}'!", providerName);
                return null;
            }

            return (AdProvider)Activator.CreateInstance(providerType, new object[] { config });
        }

        public abstract bool SupportsBannerAds { get; }

        public abstract bool SupportsInterstitials { get; }

        public abstract bool SupportsRewardedVideos { get; }

        public abstract AdBannerView CreateBannerView(string placementId, int width, int height, AdPosition position);

        /// <summary>
        /// Starts loading; the request reports the loaded ad or the failure, unless the result
        /// already carries an Error.
        /// </summary>
        public abstract InterstitialLoadResult LoadInterstitial(InterstitialLoadRequest request);

        public abstract RewardedVideoLoadResult LoadRewardedVideo(RewardedVideoLoadRequest request);
    }
}
