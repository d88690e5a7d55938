namespace SwrveUnity.Messaging
{
    /// <summary>
    /// Listener for custom actions triggered by in-app message events.
    /// </summary>
	public interface ISwrveCustomButtonListener
	{
		/// <summary>
		/// Receives the custom action string of the pressed button.
		/// </summary>
		void OnAction(string customAction);
	}
}
