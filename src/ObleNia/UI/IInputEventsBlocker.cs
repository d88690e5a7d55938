/*
 * A single read-write flag for whether input events are enabled.
 */
namespace ObleNia.UI
{
    public interface IInputEventsBlocker
    {
        bool EventsEnabled { get; set; }
    }
}
