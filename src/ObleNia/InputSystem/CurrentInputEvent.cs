/*
 * Mutable struct describing a single input event: Initialize fills in the event type, its screen
 * point, the matching world point from CameraManager and optional drag or pinch data, and Reset
 * returns it to InputManagerEvent.None. Because it is a struct, these methods change only the
 * instance they are called on, not copies of it.
 */
using ObleNia.CameraTools;
using UnityEngine;

namespace ObleNia.InputSystem
{
    public struct CurrentInputEvent : ICurrentInputEvent
    {
        public InputManagerEvent Type { get; private set; }

        public Vector2 ScreenPosition { get; private set; }

        public Vector2 Position { get; private set; }

        public DragEventData DragEventData { get; private set; }

        public PinchEventData PinchEventData { get; private set; }

        #region Public methods

        public void Initialize(
            InputManagerEvent id, 
            Vector2 screenPosition,
            DragEventData dragEvent = null,
            PinchEventData pinchEvent = null
        )
        {
            this.Type = id;
            this.ScreenPosition = screenPosition;
            this.Position = CameraManager.ScreenToWorldPoint(screenPosition);
            this.DragEventData = dragEvent;
            this.PinchEventData = pinchEvent;
        }

        public void Reset()
        {
            // Does nothing when the event is already None; ScreenPosition is left unchanged by a
            // reset.
            if (Type == InputManagerEvent.None) { return; }

            this.Type = InputManagerEvent.None;
            this.Position = Utils.vector2Zero;
            this.DragEventData = null;
            this.PinchEventData = null;
        }

        #endregion Public methods
    }
}
