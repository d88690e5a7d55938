/*
 * Read-only snapshot of one pinch step: the center on screen, its world point computed once
 * through CameraManager at construction, the distance, and a flag about where the gesture started.
 */
using ObleNia.CameraTools;
using UnityEngine;

namespace ObleNia.InputSystem
{
    public class PinchEventData
    {
        public PinchEventData(Vector2 centerScreenPosition, float distance, bool dragStaredOverScene)
        {
            this.CenterScreenPosition = centerScreenPosition;
            this.Center = CameraManager.ScreenToWorldPoint(centerScreenPosition);
            this.Distance = distance;
            // The third constructor argument is stored as DragStartedOverUi.
            this.DragStartedOverUi = dragStaredOverScene;
        }

        public Vector2 CenterScreenPosition { get; private set; }
        public Vector2 Center { get; private set; }

        public float Distance { get; private set; }

        public bool DragStartedOverUi { get; private set; }

        public override string ToString()
        {
            // Prints the world center, not the screen center.
            return string.Format("Center: {0} x {1} Distance: {2}", Center.x, Center.y, Distance);
        }
    }
}
