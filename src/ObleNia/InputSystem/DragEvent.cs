/*
 * Serializable UnityEvent subclass whose listeners receive a DragEventData.
 */
using UnityEngine.Events;
using System;

namespace ObleNia.InputSystem
{
    [Serializable]
    public class DragEvent : UnityEvent <DragEventData>{ }
}
