/*
 * Outcome holder: IsDone once Interstitial or Error is non-null. IsLoaded needs Interstitial, even
 * if Error is also set.
 */
using UnityEngine;

namespace Telvatra.Ads
{
    public class InterstitialLoadResult
	{
        public string Error;

        public Interstitial Interstitial;

        public bool IsDone { get { return Interstitial != null || Error != null; } }

        public bool IsLoaded { get { return Interstitial != null; } }
	}
}
