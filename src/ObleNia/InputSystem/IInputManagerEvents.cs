/*
 * One read-only event object per input kind: drag begin, drag and drag end, pointer down, press
 * and up, and pinch.
 */
namespace ObleNia.InputSystem
{
    public interface IInputManagerEvents
    {
        DragBeginEvent OnDragBeginEvent { get; }
        DragEvent OnDragEvent { get; }
        DragEndEvent OnDragEndEvent { get; }

        PointerDownEvent OnPointerDownEvent { get; }
        PointerPressedEvent OnPointerPressEvent { get; }
        PointerUpEvent OnPointerUpEvent { get; }
        ClickEvent OnClickEvent { get; }
        /// <summary>
        /// Click and UI click use the same ClickEvent type but are exposed as separate properties.
        /// </summary>
        ClickEvent OnUiClickEvent { get; }
        DoubleClickEvent OnDoubleClickEvent { get; }
        PinchEvent OnPinchEvent { get; }
    }
}
