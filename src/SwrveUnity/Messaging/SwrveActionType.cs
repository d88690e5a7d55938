/*
 * Message button action kinds: install, dismiss, or a custom action.
 */
namespace SwrveUnity.Messaging
{
    public enum SwrveActionType
    {
        Install,
        Dismiss,
        Custom
    }
}
