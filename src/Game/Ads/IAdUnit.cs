using System;

namespace Game.Ads
{
    /// <summary>
    /// Ad unit interface
    /// </summary>
    public interface IAdUnit
    {
        /// <summary>
        /// Type of ad unit
        /// </summary>
        AdType Type { get; }

        /// <summary>
        /// Key
        /// </summary>
        string Key { get; }

        /// <summary>
        /// State of ad unit
        /// </summary>
        AdState State { get; }

        /// <summary>
        /// Load Ad
        /// </summary>
        /// <returns>True if ok and loading is started</returns>
        bool Load();

        /// <summary>
        /// Show ad 
        /// </summary>
        /// <param name="onAdOpening">Action on ad opening</param>
        /// <param name="onAdClosed">Action on ad closed</param>
        /// <param name="onAdLeavingApplication">Action on application leaving</param>
        /// <returns>True if ok</returns>
        bool Show(Action onAdOpening = null, Action onAdClosed = null, Action onAdLeavingApplication = null);
    }
}
