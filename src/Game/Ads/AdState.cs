namespace Game.Ads
{
    /// <summary>
    /// Ad states
    /// </summary>
    public enum AdState
    {
        /// <summary>
        /// State is not set
        /// </summary>
        None = 0,

        /// <summary>
        /// Ad is in error state
        /// </summary>
        Error,

        /// <summary>
        /// Initialized ad unit state
        /// </summary>
        Initialized,

        /// <summary>
        /// Loading from ad source
        /// </summary>
        Loading,

        /// <summary>
        /// Loaded ad state
        /// </summary>
        Loaded,

        /// <summary>
        /// Ad is showing state
        /// </summary>
        Shown
    }
}
