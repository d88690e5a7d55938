/*
 * Input manager that can be switched on or off, exposing pointer and screen positions, the current
 * event and an input reset.
 */
using UnityEngine;

namespace ObleNia.InputSystem
{
    public interface IInputManager
    {
        bool Enabled { get; set; }

        Vector2 PointerPosition { get; }
        Vector2 ScreenPosition { get; }

        ICurrentInputEvent CurrentEvent { get; }
        void ResetInput();

    }
}
