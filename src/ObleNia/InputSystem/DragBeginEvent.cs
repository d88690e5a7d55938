/*
 * Serializable UnityEvent subclass whose listeners receive a DragEventData.
 */
using System;
using UnityEngine.Events;

namespace ObleNia.InputSystem
{
    [Serializable]
    public class DragBeginEvent : UnityEvent<DragEventData> {}
}
