/*
 * Kinds of input event; None is listed first, so it is the enum's default value of 0.
 */
namespace ObleNia.InputSystem
{
    public enum InputManagerEvent
    {
        None,
        DragBeginEvent,
        DragEvent,
        DragEndEvent,
        ClickEvent,
        UiClickEvent,
        DoubleClickEvent,
        PointerDownEvent,
        PointerPressedEvent,
        PointerUpEvent,
        PinchEvent,
    }
}
