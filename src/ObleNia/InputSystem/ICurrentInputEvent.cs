/*
 * Current input event view: its kind, a screen position, a separate position, and drag and pinch
 * data.
 */
using UnityEngine;

namespace ObleNia.InputSystem
{
    public interface ICurrentInputEvent
    {
        InputManagerEvent Type { get; }
        Vector2 ScreenPosition { get; }
        Vector2 Position { get; }
        DragEventData DragEventData { get; }
        PinchEventData PinchEventData { get; }
    }
}
