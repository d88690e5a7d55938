/*
 * Turns a sprite item into a button with four visual states. Optional child items supply the
 * highlighted, pressed and disabled looks, and the base sprite stands in when one is missing.
 * OrderedInit picks one Action<bool> per state. Update and the InputManager pointer callbacks work
 * out the state from hit tests against the scene's PolygonsController. SetState switches the old
 * look off before switching the new one on. SetFixedState freezes the state so pointer input is
 * ignored until ResetFixedState clears it.
 */
using UnityEngine;
using UnityEngine.Events;

using ObleNia;
using ObleNia.InputSystem;
using System;

namespace ObleNia.Scene.SceneItems
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Polygon))]
    public class SceneItemButton : SceneItemSprite
    {
        public enum State
        {
            Normal,
            Highlighted,
            Pressed,
            Disabled
        }

        [SerializeField]
        protected SceneItemAbstract highlightedObj;
        [SerializeField]
        protected SceneItemAbstract pressedObj;
        [SerializeField]
        protected SceneItemAbstract disabledObj;

        protected PolygonsController pController;
        protected IPolygonData polygonData;
        /// <summary>
        /// Per-state toggles chosen in OrderedInit, so SetState can call them without checking for
        /// missing child objects.
        /// </summary>
        protected Action<bool> setHighlState;
        protected Action<bool> setPressedState;
        protected Action<bool> setDisabledState;

        protected bool inFlag; // pointer in polygon boundaries
        protected bool pressedFlag; // pointer is presed
        protected bool pressedIn; // pressed on button
        /// <summary>
        /// While true, Update and both pointer handlers return at once, leaving the state as last
        /// set.
        /// </summary>
        protected bool fixedState;

        public SceneItemButton.State CurState { get; protected set; }
        public override SceneItemType Type { get { return SceneItemType.Button; } }

        public override void OrderedInit()
        {
            base.OrderedInit();
            // The PolygonsController must sit on the scene's object. If it is missing,
            // initialization logs an error and stops, leaving the state toggles unassigned.
            pController = this.Scene.gameObject.GetComponent<PolygonsController>();

            if (pController == null)
            {
                Debug.LogErrorFormat(gameObject, "SceneItemButton: Scene '{0}' require 'PolygonsController' component!", Scene.SceneName);
                return;
            }

            // polygonsCache is inherited from SceneItemSprite and set during base.OrderedInit; the
            // indexer needs an entry for this Id.
            polygonData = polygonsCache.Collection[Id];
            setHighlState = GetHighlightStateProp();

            if (pressedObj != null)
            {
                setPressedState = SetPressedState;
            }
            else
            {
                // Without a pressed object, the pressed state reuses the highlight look, or the
                // base sprite if there is no highlight object either.
                setPressedState = GetHighlightStateProp();
            }
            
            if (disabledObj != null)
            {
                setDisabledState = SetDisabledState;
            }
            else
            {
                // Without a disabled object, the disabled state shows the base sprite.
                setDisabledState = SetNormalState;
            }

            // Starts in Normal with every child look hidden, so only the base sprite is visible.
            CurState = State.Normal;
            SafeSetGoActive(State.Highlighted, false);
            SafeSetGoActive(State.Pressed, false);
            SafeSetGoActive(State.Disabled, false);
        }

        protected void OnEnable()
        {
            // Listeners are attached only while the component is enabled; OnDisable removes them,
            // so an inactive button ignores pointer events.
            InputManager.Events.OnPointerDownEvent.AddListener(OnPointerDown);
            InputManager.Events.OnPointerUpEvent.AddListener(OnPointerUp);
        }

        protected void OnDisable()
        {
            InputManager.Events.OnPointerDownEvent.RemoveListener(OnPointerDown);
            InputManager.Events.OnPointerUpEvent.RemoveListener(OnPointerUp);
        }

        public void SetFixedState(State state)
        {
            fixedState = true;
            SetState(state);
        }

        /// <summary>
        /// Clears the pointer flags and shows only the base sprite, and CurState returns to
        /// Normal.
        /// </summary>
        public void ResetFixedState()
        {
            fixedState = false;
            inFlag = false; // pointer in polygon boundaries
            pressedFlag = false; // pointer is presed
            pressedIn = false; // pressed on button
            spriteRenderer.enabled = true;
            SafeSetGoActive(State.Highlighted, false);
            SafeSetGoActive(State.Pressed, false);
            SafeSetGoActive(State.Disabled, false);
            CurState = State.Normal;
        }

        protected virtual void Update()
        {
            if (fixedState)
                return;
			
            // Reacts only when the pointer crosses the boundary. Entering with no button down
            // highlights, and entering while a press that began on this button is held shows
            // Pressed. A press that began elsewhere leaves the state as it is, and leaving always
            // returns to Normal.
            if (CheckHit(InputManager.Instance.PointerPosition))
            {
                if (!inFlag)
                {
                    inFlag = true;

                    if (!pressedFlag)
                    {
                        SetState(State.Highlighted);
                    }
                    else if (pressedIn)
                    {
                        SetState(State.Pressed);
                    }
                }
            }
            else if (inFlag)
            {
                inFlag = false;
                SetState(State.Normal);
            }
        }

        protected void OnPointerDown(Vector2 pos)
        {
            if (fixedState)
                return;

            pressedFlag = true;

            // The hit test uses the InputManager's current pointer position. A press on the button
            // shows Pressed and sets pressedIn so that Update can restore Pressed if the pointer
            // leaves and re-enters.
            if (CheckHit(InputManager.Instance.PointerPosition))
            {
                pressedIn = true;
                SetState(State.Pressed);
            }
            else
            {
                pressedIn = false;
            }
        }

        protected void OnPointerUp(Vector2 pos)
        {
            if (fixedState)
                return;

            pressedFlag = false;

            // Releasing over the button returns to Highlighted. Releasing elsewhere changes
            // nothing, because Update already set Normal when the pointer left.
            if (CheckHit(InputManager.Instance.PointerPosition))
            {
                SetState(State.Highlighted);
            }
        }

        protected bool CheckHit(Vector2 pos)
        {
            // No hit is reported while the scene lacks focus or input is disabled.
            if (!Scene.InFocus || !InputManager.Instance.Enabled)
                return false;

            // The cheap bounding-rect test runs first, and the polygon test by Id runs only when
            // it passes.
            return polygonData.Rect.Contains(pos) &&
                   pController.IsIntersectWithTouch(pos, Id);
        }

        /// <summary>
        /// Does nothing for the current state; otherwise turns off the old look, then turns on the
        /// new one. For example, with no highlight object, Normal to Highlighted calls
        /// SetNormalState(false) and then SetNormalState(true), so the base sprite stays visible.
        /// </summary>
        protected virtual void SetState(State state)
        {
            if (state == CurState)
                return;

            switch (CurState)
            {
                case State.Normal :
                    SetNormalState(false);
                    break;
                case State.Highlighted :
                    setHighlState(false);
                    break;
                case State.Pressed :
                    setPressedState(false);
                    break;
                case State.Disabled :
                    setDisabledState(false);
                    break;
            }

            switch (state)
            {
                case State.Normal :
                    SetNormalState(true);
                    break;
                case State.Highlighted :
                    setHighlState(true);
                    break;
                case State.Pressed :
                    setPressedState(true);
                    break;
                case State.Disabled :
                    setDisabledState(true);
                    break;
            }

            CurState = state;
        }

        /// <summary>
        /// Returns whether the matching child object exists; Normal and any other value return
        /// false without changing anything.
        /// </summary>
        protected bool SafeSetGoActive(State goType, bool active)
        {
            switch (goType)
            {
                case State.Highlighted :
                    if (highlightedObj == null)
                        return false;
                    highlightedObj.Active = active;
                    return true;
                case State.Pressed :
                    if (pressedObj == null)
                        return false;
                    pressedObj.Active = active;
                    return true;
                case State.Disabled :
                    if (disabledObj == null)
                        return false;
                    disabledObj.Active = active;
                    return true;
                default :
                    return false;
            }
        }

        /// <summary>
        /// Chooses the highlight toggle, or the base sprite toggle when no highlight object is
        /// assigned.
        /// </summary>
        protected Action<bool> GetHighlightStateProp()
        {
            if (highlightedObj != null)
            {
                return SetHighlightedState;
            }
            else
            {
                return SetNormalState;
            }
        }

        protected virtual void SetNormalState(bool value)
        {
            spriteRenderer.enabled = value;
        }

        protected virtual void SetHighlightedState(bool value)
        {
            highlightedObj.Active = value;
        }

        protected virtual void SetPressedState(bool value)
        {
            pressedObj.Active = value;
        }

        protected virtual void SetDisabledState(bool value)
        {
            disabledObj.Active = value;
        }
    }
}
