/*
 * Supplies concrete UnityEvent subclasses and a container holding one add event, which carries the
 * item name, and one remove event, which carries the name and its former list index.
 */
using UnityEngine.Events;

namespace ObleNia
{

    public class EventInventoryItem : UnityEvent<string>
    {
    }

    public class EventInventoryRemoveItem : UnityEvent<string, int>
    {
    }

    public class InventoryEvents : IInventoryEvents
    {
        public InventoryEvents()
        {
            OnAddItem = new EventInventoryItem();
            OnRemoveItem = new EventInventoryRemoveItem();
        }

        public UnityEvent<string> OnAddItem { get; private set; }
        public UnityEvent<string, int> OnRemoveItem { get; private set; }
    }
}
