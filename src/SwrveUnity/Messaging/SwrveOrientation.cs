namespace SwrveUnity.Messaging
{
    /// <summary>
    /// Preferred Orientation for this message (usually listed in Campaign Settings).
    /// </summary>
    public enum SwrveOrientation
    {
        Portrait,
        Landscape,
        /// <summary>
        /// Both is for messages that can be shown in either orientation.
        /// </summary>
        Both
    }
}
