/*
 * Serializable UnityEvent subclass whose listeners receive a PinchEventData.
 */
using System;
using UnityEngine.Events;

namespace ObleNia.InputSystem
{
    [Serializable]
    public class PinchEvent : UnityEvent<PinchEventData> { }
}
