namespace SwrveUnity.Messaging
{
    /// <summary>
    /// Pairs a trigger callback with a dismiss request, so the app handles both showing and hiding
    /// the message.
    /// </summary>
    public interface ISwrveTriggeredMessageListener
    {
        /// <summary>
        /// Callback function when a message is being triggered. You can then handle the visuals yourself.
        /// Once the message is no longer visible, you must call SwrveHelper.TriggeredMessageWasShown... methods
        /// to inform the helper that the message has been displayed and/or what action the user has taken.
        /// If you want to show the built in html message view, call message.showMessageInBrowser()
        /// </summary>
        void OnMessageTriggered(SwrveMessage message);


        /// <summary>
        /// Call back for application to dismiss the message
        /// </summary>
        void DismissCurrentMessage();
    }
}
