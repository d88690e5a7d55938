/*
 * Turns the left mouse button and pointer position, polled once per Update, into pointer, click,
 * double-click, drag and UI-click events. A three-state machine drives it: Idle until a press,
 * ButtonDown while the button is held within the drag threshold, and Drag once the pointer moves
 * past it. Whether the press started over UI is decided once, at press time, and that decision
 * routes the rest of the gesture. Scene events go to IInputManagerEvents only for presses off the
 * UI, while a click that started over UI yields only OnUiClickEvent. Before each event is raised,
 * the shared current-event record is initialized with it, so CurrentEvent shows the last event
 * produced in the frame. Update must run every frame, because Unity reports button down and up
 * only in the frame they happen.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace ObleNia.InputSystem
{
    [UsedImplicitly]
    public class MouseInputProvider : IInputProvider
    {
        private enum InputState
        {
            Idle,
            ButtonDown,
            Drag
        }

        private readonly IInputManagerEvents _inputManagerEvents;
        private readonly IUiRaycastProvider _uiRaycastProvider;
        private InputState _inputState;

        private Vector2 _pointerDownPos;
        private Vector2 _pointerUpPos;
        /// <summary>
        /// Release time of a single click still waiting for a partner, or null when none is
        /// waiting; the timeout at the top of Update clears it, and so does a completed double
        /// click.
        /// </summary>
        private float? _lastClickTime;
        /// <summary>
        /// Movement since the previous drag frame; _dragPrevPos is the point that movement is
        /// measured from.
        /// </summary>
        private Vector2 _dragDelta;
        private Vector2 _dragPrevPos;
        /// <summary>
        /// Fixed when the drag starts, from the press-time UI check, and used to gate every scene
        /// event until the drag ends.
        /// </summary>
        private bool _beginDragOverScene;
        /// <summary>
        /// Set on button down and reused until release, so moving onto or off UI mid-press doesn't
        /// change where events go.
        /// </summary>
        private bool _pressOverUI;

        public MouseInputProvider(IInputManagerEvents inputManagerEvents, IUiRaycastProvider uiRaycastProvider)
        {
            _inputManagerEvents = inputManagerEvents;
            _uiRaycastProvider = uiRaycastProvider;
            _inputState = InputState.Idle;
        }

        public void Update()
        {
            // Reset LastClickTime on timeout
            if (_lastClickTime != null && Time.time - _lastClickTime >= AppGlobal.DoubleClickTimeout)
            {
                // Example: with a timeout of 0.3 s, a click released at 1.0 s stays armed only for
                // frames before 1.3 s; after that the next click counts as a single click again.
                _lastClickTime = null;
            }

            var mousePosition = (Vector2) Input.mousePosition;

            // Clearing the record leaves CurrentEvent empty in frames with no activity, and
            // dropping the raycast cache makes this frame's first UI check raycast afresh.
            _currentInputEvent.Reset();
            _uiRaycastProvider.ResetHasPointerOverUIObject();

            switch (_inputState)
            {
                case InputState.Idle:
                    if (Input.GetMouseButtonDown(0))
                    {
                        var overUI = _uiRaycastProvider.HasPointerOverUIObject;
                        _pressOverUI = overUI;
                        var overScene = !overUI;
                        _pointerDownPos = mousePosition;
                        // The event is recorded even when the press is over UI, so CurrentEvent
                        // still shows it; only the scene listeners are skipped.
                        _currentInputEvent.Initialize(InputManagerEvent.PointerDownEvent, _pointerDownPos, 
                            null, null);
                        if (overScene)
                        {
                            _inputManagerEvents.OnPointerDownEvent.Invoke(_currentInputEvent.Position);
                        }

                        _inputState = InputState.ButtonDown;
                    }

                    break;

                case InputState.ButtonDown:
                    var overUI0 = _pressOverUI;
                    var overScene0 = !overUI0;
                    // Distance is measured from the press point, not from the last frame, so slow
                    // movement still adds up toward the threshold.
                    var mouseDragDist = Vector2.Distance(_pointerDownPos, mousePosition);
                    if (mouseDragDist >= AppGlobal.MouseDragDistance)
                    {
                        _dragPrevPos = mousePosition;
                        // The clamp limit is the vector's own length, so the delta is the full
                        // offset; e.g. a press at (100,100) with the pointer now at (110,100)
                        // gives distance 10 and delta (10,0).
                        _dragDelta = Vector2.ClampMagnitude(
                            mousePosition - _pointerDownPos, mouseDragDist);
                        _beginDragOverScene = !overUI0;
                        if (overScene0)
                        {
                            // Drag begin reports the press point with zero delta, and the
                            // following drag event carries the whole offset built up before the
                            // threshold was crossed.
                            var dragEventData = new DragEventData(_pointerDownPos, Utils.vector2Zero, !_beginDragOverScene);
                            _currentInputEvent.Initialize(InputManagerEvent.DragBeginEvent, 
                                _pointerDownPos, dragEventData);
                            _inputManagerEvents.OnDragBeginEvent.Invoke(dragEventData);

                            dragEventData = new DragEventData(_pointerDownPos, _dragDelta, !_beginDragOverScene);
                            _currentInputEvent.Initialize(InputManagerEvent.DragEvent, 
                                _pointerDownPos, dragEventData);
                            _inputManagerEvents.OnDragEvent.Invoke(dragEventData);
                        }

                        // The button can come up in the same frame the threshold is crossed; the
                        // drag is then closed at once and Drag is never entered.
                        if (Input.GetMouseButtonUp(0))
                        {
                            SendEndDragEvent(mousePosition, _beginDragOverScene);
                        }
                        else
                        {
                            _inputState = InputState.Drag;
                        }
                    }
                    else if (Input.GetMouseButtonUp(0))
                    {
                        _pointerUpPos = mousePosition;
                        _currentInputEvent.Initialize(InputManagerEvent.PointerUpEvent, 
                            _pointerUpPos, null);
                        if (overScene0)
                        {
                            _inputManagerEvents.OnPointerUpEvent.Invoke(_currentInputEvent.Position);
                        }

                        // A second release while a click is armed fires DoubleClick and disarms
                        // it; otherwise this release arms one, so three quick clicks give one
                        // double click and one newly armed click.
                        if (_lastClickTime != null)
                        {
                            _lastClickTime = null;
                            _currentInputEvent.Initialize(InputManagerEvent.DoubleClickEvent,
                                _pointerDownPos, null);
                            if (overScene0) 
                            {
                                _inputManagerEvents.OnDoubleClickEvent.Invoke(_currentInputEvent.Position);
                            }
                        }
                        else
                        {
                            _lastClickTime = Time.time;
                        }

                        // Click follows DoubleClick, so over two quick releases listeners see
                        // Click, then DoubleClick, then Click.
                        _currentInputEvent.Initialize(InputManagerEvent.ClickEvent, 
                            _pointerDownPos, null);
                        if (overScene0)
                        {
                            _inputManagerEvents.OnClickEvent.Invoke(_currentInputEvent.Position);
                        }


                        // All click events use the press position, not the release position.
                        _currentInputEvent.Initialize(InputManagerEvent.UiClickEvent, 
                            _pointerDownPos, null);
                        if (overUI0)
                        {
                            _inputManagerEvents.OnUiClickEvent.Invoke(_pointerDownPos);
                        }

                        // This break leaves the switch before the press event below, so a release
                        // frame reports no PointerPressedEvent.
                        _inputState = InputState.Idle;
                        break;
                    }

                    // Still held and under the threshold: the current position is reported as a
                    // press every frame.
                    _currentInputEvent.Initialize(InputManagerEvent.PointerPressedEvent, 
                        mousePosition, null);
                    if (overScene0)
                    {
                        _inputManagerEvents.OnPointerPressEvent.Invoke(_currentInputEvent.Position);
                    }

                    break;

                case InputState.Drag:
                    // A drag that began over UI stays in Drag until release but sends no scene
                    // events at all.
                    var dragOverScene = _beginDragOverScene;
                    if (Input.GetMouseButtonUp(0))
                    {
                        SendEndDragEvent(mousePosition, dragOverScene);
                    }
                    else
                    {
                        // Per-frame delta: pointer at (120,100) last frame and (125,98) now gives
                        // (5,-2).
                        _dragDelta = mousePosition - _dragPrevPos;
                        _dragPrevPos = mousePosition;

                        if (dragOverScene)
                        {
                            _currentInputEvent.Initialize(InputManagerEvent.PointerPressedEvent, 
                                mousePosition, null);
                            _inputManagerEvents.OnPointerPressEvent.Invoke(_currentInputEvent.Position);
                        }

                        var dragEventData = new DragEventData(mousePosition, _dragDelta, !_beginDragOverScene);
                        _currentInputEvent.Initialize(InputManagerEvent.DragEvent, 
                            mousePosition, dragEventData);
                        if (dragOverScene) 
                        {
                            _inputManagerEvents.OnDragEvent.Invoke(dragEventData);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Closes a drag in the order PointerUp, a final Drag event with the last frame's movement,
        /// then DragEnd, and returns to Idle; each scene event is sent only when the flag is true.
        /// </summary>
        private void SendEndDragEvent(Vector2 mousePosition, bool sceneEventsEnabledForDrag)
        {
            _pointerUpPos = mousePosition;
            _dragDelta = mousePosition - _dragPrevPos;
            _currentInputEvent.Initialize(InputManagerEvent.PointerUpEvent, _pointerUpPos);
            if (sceneEventsEnabledForDrag)
            {
                _inputManagerEvents.OnPointerUpEvent.Invoke(_currentInputEvent.Position);
            }

            var dragEventData = new DragEventData(_pointerUpPos, _dragDelta, !sceneEventsEnabledForDrag);
            _currentInputEvent.Initialize(InputManagerEvent.DragEvent, _pointerUpPos, dragEventData);
            if (sceneEventsEnabledForDrag)
            {
                _inputManagerEvents.OnDragEvent.Invoke(dragEventData);
            }

            _currentInputEvent.Initialize(InputManagerEvent.DragEndEvent, _pointerUpPos, dragEventData);
            if (sceneEventsEnabledForDrag)
            {
                _inputManagerEvents.OnDragEndEvent.Invoke(_currentInputEvent.Position);
            }

            _inputState = InputState.Idle;
        }

        /// <summary>
        /// The same record is reused for every event: Update resets it first and each Initialize
        /// overwrites it.
        /// </summary>
        private CurrentInputEvent _currentInputEvent;

        public ICurrentInputEvent CurrentEvent => _currentInputEvent;

        /// <summary>
        /// Drops any press or drag in progress without raising end events; _lastClickTime is kept,
        /// so an armed click can still pair with the next one.
        /// </summary>
        public void Reset()
        {
            _inputState = InputState.Idle;
            _currentInputEvent.Reset();
        }

    }
}
