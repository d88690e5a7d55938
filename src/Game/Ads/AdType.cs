namespace Game.Ads
{
	/// <summary>
	/// Ad type 
	/// </summary>
	public enum AdType
	{
		/// <summary>
		/// Ad on the top of the screen
		/// </summary>
		TopBanner,

		/// <summary>
		/// Ad on the bottom of the screen
		/// </summary>
		BottomBanner,

		/// <summary>
		/// Interstitial ad
		/// </summary>
		Interstitial,
		
		/// <summary>
		/// Reward video
		/// </summary>
		RewardVideo
	}
}
