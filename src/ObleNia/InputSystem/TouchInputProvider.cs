/*
 * Turns Unity touch input, polled each Update, into pointer, tap, double-tap, drag and two-finger
 * pinch events. A four-state machine drives it: Idle; OneTouch while one finger is down within the
 * drag threshold; Drag past the threshold; and Pinch while two fingers are down. Single-finger
 * gestures use only the first touch, and a second finger switches to Pinch from Idle or from
 * OneTouch. The UI check is made where needed, and the raycast cache is cleared at the start of
 * each frame so those checks share one raycast. Scene events go to IInputManagerEvents only when
 * the check finds no UI, a tap over UI yields only OnUiClickEvent, and every event is also
 * recorded in the record exposed as CurrentEvent.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace ObleNia.InputSystem
{
    [UsedImplicitly]
    public class TouchInputProvider : IInputProvider
    {
        private enum InputState
        {
            Idle,
            OneTouch,
            Drag,
            Pinch
        }

        private readonly IInputManagerEvents _inputManagerEvents;
        private readonly IUiRaycastProvider _uiRaycastProvider;
        private InputState _inputState;

        private Vector2 _touchDownPosition;
        private Vector2 _touchUpPosition;
        /// <summary>
        /// Release time of a tap waiting to pair into a double tap, or null when none is waiting.
        /// </summary>
        private float? _lastTapTime;
        private Vector2 _dragPrevPos;
        private Vector2 _dragDelta;
        /// <summary>
        /// Finger separation at the last frame a finger moved, used as the baseline for the next
        /// pinch step.
        /// </summary>
        private float _pinchPrevDistance;
        /// <summary>
        /// Change in separation since that baseline, not a distance itself.
        /// </summary>
        private float _pinchDistance;
        private Vector2 _pinchCenter;
        /// <summary>
        /// Copied from the UI check at drag start and used to gate the scene events for the whole
        /// drag.
        /// </summary>
        private bool _beginDragOverScene;

        public TouchInputProvider(IInputManagerEvents inputManagerEvents, IUiRaycastProvider uiRaycastProvider)
        {
            _inputManagerEvents = inputManagerEvents;
            _uiRaycastProvider = uiRaycastProvider;
            _inputState = InputState.Idle;
        }

        public void Update()
        {
            // Reset LastTapTime on timeout
            if (_lastTapTime != null && Time.time - _lastTapTime >= AppGlobal.DoubleClickTimeout)
            {
                // A tap released at time t can pair with a later tap only while Time.time - t is
                // still below the timeout.
                _lastTapTime = null;
            }

            Touch touch1, touch2;
            var touchCount = Input.touchCount;

            _currentInputEvent.Reset();
            // Dropping the cache makes the first UI check of this frame raycast afresh and lets
            // later checks in the same frame reuse that result.
            _uiRaycastProvider.ResetHasPointerOverUIObject();

            switch (_inputState)
            {
                case InputState.Idle:
                    // Only a touch in its Began phase starts a gesture, so a finger still resting
                    // after a pinch is ignored until it is lifted and placed again.
                    if (touchCount == 1)
                    {
                        touch1 = Input.GetTouch(0);
                        if (touch1.phase == TouchPhase.Began)
                        {
                            var overUI = _uiRaycastProvider.HasPointerOverUIObject;

                            var overScene = !overUI;

                            _touchDownPosition = touch1.position;
                            _currentInputEvent.Initialize(InputManagerEvent.PointerDownEvent, 
                                _touchDownPosition, null);
                            
                            if (overScene)
                            {
                                _inputManagerEvents.OnPointerDownEvent.Invoke(_currentInputEvent.Position);
                            }

                            _inputState = InputState.OneTouch;
                        }
                    }
                    else if (touchCount == 2)
                    {
                        touch1 = Input.GetTouch(0);
                        touch2 = Input.GetTouch(1);
                        // A pinch started from Idle only records the baseline separation; the
                        // first pinch event comes on a later frame when a finger moves.
                        _pinchPrevDistance = Vector2.Distance(touch1.position, touch2.position);
                        _inputState = InputState.Pinch;
                    }

                    break;

                case InputState.OneTouch:
                    // With no touches left, a synthetic Ended touch at the down position stands
                    // in, so a lift that happened between frames still completes as a tap.
                    touch1 = touchCount != 0 
                        ? Input.GetTouch(0) 
                        : new Touch
                        {
                            phase = TouchPhase.Ended, 
                            position = _touchDownPosition
                        };

                    // Other phases, such as Began or Canceled, leave the state unchanged and send
                    // nothing this frame.
                    switch (touch1.phase)
                    {
                        case TouchPhase.Moved:
                        case TouchPhase.Stationary:
                            // Unlike the mouse provider, the UI check runs again on every held
                            // frame and again at release, rather than being fixed at touch-down.
                            var overUI = _uiRaycastProvider.HasPointerOverUIObject;
                            var overScene = !overUI;

                            var touchDragDist = Vector2.Distance(_touchDownPosition, touch1.position);
                            // Example: down at (200,300) and now at (200,330) gives distance 30;
                            // if that reaches TouchDragDistance, the drag begins with delta
                            // (0,30).
                            if (touchDragDist >= AppGlobal.TouchDragDistance)
                            {
                                _dragPrevPos = touch1.position;
                                _dragDelta = Vector2.ClampMagnitude(
                                    touch1.position - _touchDownPosition, touchDragDist);
                                _beginDragOverScene = !overUI;
                                if (overScene)
                                {
                                    var dragEventData = new DragEventData(
                                    _touchDownPosition, Utils.vector2Zero, !_beginDragOverScene);
                                    _currentInputEvent.Initialize(InputManagerEvent.DragBeginEvent, 
                                        _touchDownPosition, dragEventData, null);
                                    _inputManagerEvents.OnDragBeginEvent.Invoke(dragEventData);

                                    dragEventData = new DragEventData(_touchDownPosition, _dragDelta, !_beginDragOverScene);
                                    _currentInputEvent.Initialize(InputManagerEvent.DragEvent, 
                                        _touchDownPosition, dragEventData);
                                    _inputManagerEvents.OnDragEvent.Invoke(dragEventData);
                                }

                                // No break follows, so the frame that starts a drag also goes on
                                // to the press event below.
                                _inputState = InputState.Drag;
                            }
                            else if (touchCount == 2)
                            {
                                touch2 = Input.GetTouch(1);
                                _pinchPrevDistance = Vector2.Distance(touch1.position, touch2.position);
                                _inputState = InputState.Pinch;
                                // This break leaves only the phase switch; the outer break then
                                // ends the frame without a press event.
                                break;
                            }

                            _currentInputEvent.Initialize(InputManagerEvent.PointerPressedEvent, 
                                touch1.position);
                            if (overScene)
                            {
                                _inputManagerEvents.OnPointerPressEvent.Invoke(_currentInputEvent.Position);
                            }

                            break;

                        case TouchPhase.Ended:
                            // UI routing for the tap follows this frame's raycast result, not the
                            // one taken at touch-down.
                            overUI = _uiRaycastProvider.HasPointerOverUIObject;
                            overScene = !overUI;
                            _touchUpPosition = touch1.position;
                            
                            _currentInputEvent.Initialize(InputManagerEvent.PointerUpEvent, 
                                _touchUpPosition, null);
                            if (overScene)
                            {
                                _inputManagerEvents.OnPointerUpEvent.Invoke(_currentInputEvent.Position);
                            }

                            // Pairing works as with the mouse: a second tap while one is armed
                            // gives DoubleClick and disarms it, otherwise this tap arms one, and
                            // Click follows either way.
                            if (_lastTapTime != null)
                            {
                                _lastTapTime = null;
                                _currentInputEvent.Initialize(InputManagerEvent.DoubleClickEvent, 
                                    _touchDownPosition, null);
                                if (overScene) 
                                {
                                    _inputManagerEvents.OnDoubleClickEvent.Invoke(_currentInputEvent.Position);
                                }
                            }
                            else
                            {
                                _lastTapTime = Time.time;
                            }

                            // Click, DoubleClick and UiClick use the touch-down position, while
                            // PointerUp uses the lift position.
                            _currentInputEvent.Initialize(InputManagerEvent.ClickEvent, 
                                _touchDownPosition, null);
                            if (overScene)
                            {
                                _inputManagerEvents.OnClickEvent.Invoke(_currentInputEvent.Position);
                            }

                            _currentInputEvent.Initialize(InputManagerEvent.UiClickEvent, 
                                _touchDownPosition, null);
                            if (overUI)
                            {
                                _inputManagerEvents.OnUiClickEvent.Invoke(_touchDownPosition);    
                            }

                            _inputState = InputState.Idle;
                            break;
                    }

                    break;

                case InputState.Drag:
                    var dragOverScene = _beginDragOverScene;
                    // The synthetic end uses the last drag position, so the closing delta is zero
                    // when the finger vanished between frames.
                    touch1 = touchCount != 0
                        ? Input.GetTouch(0)
                        : new Touch
                        {
                            phase = TouchPhase.Ended, 
                            position = _dragPrevPos
                        };
                    if (touch1.phase == TouchPhase.Ended)
                    {
                        SendEndDragEvent(touch1, dragOverScene);
                    }
                    else
                    {
                        // Example: previous (50,80) and current (58,75) give delta (8,-5), and
                        // (58,75) becomes the base for the next frame.
                        _dragDelta = touch1.position - _dragPrevPos;
                        _dragPrevPos = touch1.position;
                        
                        _currentInputEvent.Initialize(InputManagerEvent.PointerPressedEvent, 
                            touch1.position);
                        // The press and drag events are both gated by the flag from drag start,
                        // not by a fresh UI check.
                        if (dragOverScene)
                        {
                            _inputManagerEvents.OnPointerPressEvent.Invoke(_currentInputEvent.Position);
                        }

                        var dragEventData = new DragEventData(touch1.position, _dragDelta, !_beginDragOverScene);
                        _currentInputEvent.Initialize(InputManagerEvent.DragEvent, 
                            touch1.position, dragEventData);
                        if (dragOverScene) 
                        {
                            _inputManagerEvents.OnDragEvent.Invoke(dragEventData);
                        }
                    }

                    break;

                case InputState.Pinch:
                    // Dropping below two fingers returns to Idle without any closing event.
                    if (Input.touchCount < 2)
                    {
                        _inputState = InputState.Idle;
                    }
                    else
                    {
                        touch1 = Input.GetTouch(0);
                        touch2 = Input.GetTouch(1);

                        // Frames in which neither finger moved send nothing and keep the previous
                        // separation as the baseline.
                        if (touch1.phase == TouchPhase.Moved || touch2.phase == TouchPhase.Moved)
                        {
                            var overUI = _uiRaycastProvider.HasPointerOverUIObject;
                            var overScene = !overUI;

                            var pinchDistance = Vector2.Distance(touch1.position, touch2.position);
                            // Example: a separation of 150 last step and 180 now gives +30
                            // (spreading); going from 180 to 160 gives -20. Fingers at (100,100)
                            // and (300,300) give a center of (200,200).
                            _pinchDistance = pinchDistance - _pinchPrevDistance;
                            _pinchCenter = (touch1.position + touch2.position) / 2;

                            _pinchPrevDistance = pinchDistance;

                            var pinchEventData = new PinchEventData(_pinchCenter, _pinchDistance, 
                                !overScene);
                            _currentInputEvent.Initialize(InputManagerEvent.PinchEvent, _pinchCenter, 
                                null, pinchEventData);
                            if (overScene)
                            {
                                _inputManagerEvents.OnPinchEvent.Invoke(pinchEventData);
                            }
                        }
                        else if (touch1.phase == TouchPhase.Ended || touch2.phase == TouchPhase.Ended)
                        {
                            _inputState = InputState.Idle;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// The same record is reused for every event: reset at the start of each Update and
        /// overwritten by each Initialize.
        /// </summary>
        private CurrentInputEvent _currentInputEvent;

        public ICurrentInputEvent CurrentEvent => _currentInputEvent;

        /// <summary>
        /// Abandons any tap, drag or pinch in progress without raising end events; _lastTapTime is
        /// left as it is.
        /// </summary>
        public void Reset()
        {
            _inputState = InputState.Idle;
            _currentInputEvent.Reset();
        }

        /// <summary>
        /// Closes a drag in the order PointerUp, a final Drag event with the last movement, then
        /// DragEnd, and returns to Idle; the scene events fire only when the flag is true.
        /// </summary>
        private void SendEndDragEvent(Touch t1, bool sceneEventsEnabledForDrag)
        {
            _touchUpPosition = t1.position;
            _dragDelta = t1.position - _dragPrevPos;
            _currentInputEvent.Initialize(InputManagerEvent.PointerUpEvent, _touchUpPosition);
            if (sceneEventsEnabledForDrag)
            {
                _inputManagerEvents.OnPointerUpEvent.Invoke(_currentInputEvent.Position);
            }

            var dragEventData = new DragEventData(_touchUpPosition, _dragDelta, !sceneEventsEnabledForDrag);
            _currentInputEvent.Initialize(InputManagerEvent.DragEvent, _touchUpPosition);
            if (sceneEventsEnabledForDrag)
            {
                _inputManagerEvents.OnDragEvent.Invoke(dragEventData);
            }

            _currentInputEvent.Initialize(InputManagerEvent.DragEndEvent, _touchUpPosition);
            if (sceneEventsEnabledForDrag)
            {
                _inputManagerEvents.OnDragEndEvent.Invoke(_currentInputEvent.Position);
            }

            _inputState = InputState.Idle;
        }

    }
}
