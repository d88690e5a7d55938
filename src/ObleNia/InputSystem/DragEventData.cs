/*
 * Read-only snapshot of one drag step: the screen point, the world point computed once from it
 * through CameraManager at construction, the movement delta, and a flag about where the drag
 * started.
 */
using ObleNia.CameraTools;
using UnityEngine;

namespace ObleNia.InputSystem
{
    public class DragEventData 
    {
        public DragEventData(Vector2 screenPosition, Vector2 delta, bool dragStaredOverScene)
        {
            this.ScreenPosition = screenPosition;
            this.Position = CameraManager.ScreenToWorldPoint(screenPosition);
            this.Delta = delta;
            // The third constructor argument is stored as DragStartedOverUi.
            this.DragStartedOverUi = dragStaredOverScene;
        }

        public Vector2 ScreenPosition { get; private set; }

        public Vector2 Position { get; private set; }

        public Vector2 Delta { get; private set; }

        public bool DragStartedOverUi { get; private set; }

        public override string ToString()
        {
            // Prints the world position, not the screen position.
            return string.Format("Position: {0} x {1} Delta: {2} x {3}", Position.x, Position.y, Delta.x, Delta.y);
        }
    }
}
