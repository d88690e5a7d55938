// Stand-in for the Telvatra ads plugin over the Supersonic ads SDK, which AdProvider.Create loads
// by type name for the provider "supersonic". Not a rebuild: there is no ad network here, so every
// banner, interstitial and rewarded video load reports that no ad is available.
using Telvatra.Ads;
using Telvatra.Core;

namespace Telvatra.Plugins
{
    public class SupersonicAdProvider : AdProvider
    {
        private const string NoAd = "Supersonic (stand-in): no ad available";

        public SupersonicAdProvider(Config config)
        {
        }

        public override bool SupportsBannerAds { get { return true; } }

        public override bool SupportsInterstitials { get { return true; } }

        public override bool SupportsRewardedVideos { get { return true; } }

        public override AdBannerView CreateBannerView(string placementId, int width, int height, AdPosition position)
        {
            return new SupersonicBannerView();
        }

        public override InterstitialLoadResult LoadInterstitial(InterstitialLoadRequest request)
        {
            request.RaiseOnFailedToLoad(NoAd);
            return new InterstitialLoadResult();
        }

        public override RewardedVideoLoadResult LoadRewardedVideo(RewardedVideoLoadRequest request)
        {
            request.RaiseOnFailedToLoad(NoAd);
            return new RewardedVideoLoadResult();
        }

        private class SupersonicBannerView : AdBannerView
        {
            public override bool IsReady { get { return false; } }

            public override void Load()
            {
                RaiseAdFailedToLoadEvent(this);
            }

            public override void Show()
            {
            }

            public override void Hide()
            {
            }
        }
    }
}
