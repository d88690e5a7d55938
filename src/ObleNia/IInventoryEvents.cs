/*
 * Unity events that carry an item name; the removal event also carries an integer.
 */
using UnityEngine.Events;

namespace ObleNia
{
    public interface IInventoryEvents
    {
        UnityEvent<string> OnAddItem { get; }

        UnityEvent<string, int> OnRemoveItem { get; }
    }
}
