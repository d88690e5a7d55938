namespace Game.Ads
{
	/// <summary>
	/// Interface for banner ad
	/// </summary>
	public interface IAdBanner : IAdUnit
	{
	}
}
