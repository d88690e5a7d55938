using System;

namespace Game.Ads
{
	/// <summary>
	/// Interface for reward ad
	/// </summary>
	public interface IAdReward : IAdUnit
	{
		/// <summary>
		/// Show
		/// </summary>
		/// <param name="onAdOpening">Action on ad opening</param>
		/// <param name="onAdClosed">Action on ad closed</param>
		/// <param name="onAdLeavingApplication">Action on application leaving</param>
		/// <param name="onAdRewarded">Action on user get reward</param>
		/// <returns>True if ok</returns>
		bool Show(Action onAdOpening, Action onAdClosed, Action onAdLeavingApplication, Action onAdRewarded);
	}
}
