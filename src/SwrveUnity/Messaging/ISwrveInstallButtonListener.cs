namespace SwrveUnity.Messaging
{
    /// <summary>
    /// Listener for install click events triggered by in-app message events.
    /// </summary>
    public interface ISwrveInstallButtonListener
	{
        /// <summary>
        /// Returns a bool, unlike the custom button listener.
        /// </summary>
        bool OnAction(string appStoreUrl);
    }
}
