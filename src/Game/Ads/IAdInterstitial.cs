namespace Game.Ads
{
	/// <summary>
	/// Interface for interstitial ad
	/// </summary>
	public interface IAdInterstitial : IAdUnit
	{
	}
}
