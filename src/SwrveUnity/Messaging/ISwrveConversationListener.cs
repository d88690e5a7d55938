namespace SwrveUnity.Messaging
{
    /// <summary>
    /// Contains events for the messages shown to the user.
    /// </summary>
    public interface ISwrveConversationListener
    {
        /// <summary>
        /// No arguments, unlike ISwrveMessageListener, which passes the message format.
        /// </summary>
        void OnShow();
        void OnDismiss();
    }
}
