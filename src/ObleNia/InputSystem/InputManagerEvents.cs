/*
 * Container for the UnityEvent objects that input handling raises. The constructor creates every
 * event up front, so listeners can be added immediately and no property is ever null, and the
 * private setters keep each instance fixed for the object's lifetime.
 */
namespace ObleNia.InputSystem
{
    public class InputManagerEvents : IInputManagerEvents
    {
        public InputManagerEvents()
        {
            OnDragBeginEvent = new DragBeginEvent();
            OnDragEvent = new DragEvent();
            OnDragEndEvent = new DragEndEvent();            
            OnPointerDownEvent = new PointerDownEvent();
            OnPointerPressEvent = new PointerPressedEvent();
            OnPointerUpEvent = new PointerUpEvent();
            OnClickEvent = new ClickEvent();
            // OnClickEvent and OnUiClickEvent share a type but are separate instances, so
            // listeners of one never receive the other's invocations.
            OnUiClickEvent = new ClickEvent();
            OnDoubleClickEvent = new DoubleClickEvent();
            OnPinchEvent = new PinchEvent();
        }

        public DragBeginEvent OnDragBeginEvent { get; private set; }

        public DragEvent OnDragEvent { get; private set; }

        public DragEndEvent OnDragEndEvent { get; private set; }

        public PointerDownEvent OnPointerDownEvent { get; private set; }

        public PointerPressedEvent OnPointerPressEvent { get; private set; }

        public PointerUpEvent OnPointerUpEvent { get; private set; }

        public ClickEvent OnClickEvent { get; private set; }        

        public ClickEvent OnUiClickEvent { get; private set; }

        public DoubleClickEvent OnDoubleClickEvent { get; private set; }

        public PinchEvent OnPinchEvent { get; private set; }        
    }
}
