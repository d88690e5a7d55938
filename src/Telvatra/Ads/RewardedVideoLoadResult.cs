/*
 * Outcome holder: IsDone once RewardedVideo or Error is non-null. IsLoaded needs RewardedVideo,
 * even if Error is also set.
 */
using UnityEngine;

namespace Telvatra.Ads
{
    public class RewardedVideoLoadResult
	{
        public string Error;

        public RewardedVideo RewardedVideo;

        public bool IsDone { get { return RewardedVideo != null || Error != null; } }

        public bool IsLoaded { get { return RewardedVideo != null; } }
	}
}
