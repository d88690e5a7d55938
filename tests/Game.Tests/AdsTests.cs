using Game.Ads;
using Xunit;

namespace Game.Tests
{
    public class AdsTests
    {
        [Fact]
        public void NoRewardedVideoForExtraTimeSoNothingIsShownOrGranted()
        {
            Isolated.Run(RewardedVideoBody);
        }

        private static void RewardedVideoBody()
        {
            var boot = Boot.Start();
            var key = AdManager.OutOfTimeRewardedVideoName;

            // Started by application.lua, AdManager holds the placement of app_config.lua; the
            // provider never reports a video available, so each attempt fails and the retries end.
            AdManager.TryToLoadRewardedVideo(2, 0.5f, key);
            boot.StepUntil(() => boot.Logged("AdManager: Can't load rewarded video ad 'RewardedVideoOutOfTime' after 2 attempts."));

            var rewarded = false;
            Assert.False(AdManager.IsRewardedVideoLoaded(key));
            Assert.False(AdManager.ShowRewardedVideo(key, null, null, null, () => rewarded = true));
            Assert.False(rewarded);
        }

        [Fact]
        public void ProviderWithoutAdsFailsEveryKindAndKeepsTheAdSettings()
        {
            var dataPath = Boot.NewFolder();
            Isolated.Run(SaveAdSettings, dataPath);
            Isolated.Run(NoAdsBody, dataPath);
        }

        private static void SaveAdSettings(string dataPath)
        {
            Boot.Start(dataPath);
            DataAccess.Instance.GlobalValueSet("ad_server_settings", "saved");
        }

        private static void NoAdsBody(string dataPath)
        {
            var boot = Boot.Start(dataPath);

            // A banner does not wait for the SDK: the provider answers that there is no ad.
            Assert.False(AdManager.LoadBanner("BannerMap", "map_banner", 320, 50));
            Assert.True(boot.Logged("AdBanner: Can't load ad 'BannerMap' with placement id 'map_banner'!"));
            Assert.False(AdManager.ShowBanner("BannerMap"));
            // Interstitials wait for the SDK's init, which never comes.
            Assert.False(AdManager.LoadInterstitial(AdManager.StartSceneInterstitialName));
            Assert.False(AdManager.ShowInterstitial(AdManager.StartSceneInterstitialName));

            // The ad settings request fails with no network and leaves the saved settings.
            boot.StepUntil(() => boot.Logged("HttpConnection Error"));
            Assert.Equal("saved", DataAccess.Instance.GlobalValueGet("ad_server_settings", ""));
        }
    }
}
