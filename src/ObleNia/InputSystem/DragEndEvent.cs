/*
 * Serializable UnityEvent subclass whose listeners receive a Vector2, not DragEventData.
 */
using UnityEngine.Events;
using System;
using UnityEngine;

namespace ObleNia.InputSystem
{
    [Serializable]
    public class DragEndEvent : UnityEvent<Vector2> { }
}
