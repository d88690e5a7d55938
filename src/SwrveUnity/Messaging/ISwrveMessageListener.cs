namespace SwrveUnity.Messaging
{
    /// <summary>
    /// Contains events for the messages shown to the user.
    /// </summary>
    public interface ISwrveMessageListener
    {
        /// <summary>
        /// Just before the message is shown.
        /// </summary>
        void OnShow(SwrveMessageFormat format);

        /// <summary>
        /// Executed at the start of the show animation to give the in-app message a chance to update
        /// any dynamic content that the application provides.
        /// </summary>
        void OnShowing(SwrveMessageFormat format);

        /// <summary>
        /// After the message has been hidden.
        /// </summary>
        void OnDismiss(SwrveMessageFormat format);
    }
}
