/*
 * Serializable UnityEvent subclass whose listeners receive a Vector2.
 */
using UnityEngine.Events;
using System;
using UnityEngine;

namespace ObleNia.InputSystem
{
    [Serializable]
    public class PointerDownEvent : UnityEvent <Vector2>{ }
}
