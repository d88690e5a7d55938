// Stand-in for the Unity engine: Selectable, the base of the interactive UI components. It holds
// the interactable flag, the transition settings and the pressed state; the state transition
// itself draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [System.Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }
    }

    [System.Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    [DisallowMultipleComponent]
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }

        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] ColorBlock m_Colors = new ColorBlock
        {
            normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, disabledColor = Color.white
        };
        [SerializeField] SpriteState m_SpriteState;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        bool m_PointerDown;

        public Transition transition
        {
            get { return m_Transition; }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set
            {
                m_Colors = value;
                UpdateState(false);
            }
        }

        public SpriteState spriteState
        {
            get { return m_SpriteState; }
            set
            {
                m_SpriteState = value;
                UpdateState(false);
            }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value)
                    return;
                m_Interactable = value;
                if (!value)
                    m_PointerDown = false;
                UpdateState(false);
            }
        }

        /// <summary>
        /// Unlike Unity, where an enclosing CanvasGroup that blocks interaction also makes this
        /// false, the stub only reads the interactable flag.
        /// </summary>
        public virtual bool IsInteractable()
        {
            return m_Interactable;
        }

        /// <summary>
        /// The stub never reports Highlighted or Selected, as Unity does for a hovered or selected
        /// object: only Disabled, Pressed or Normal.
        /// </summary>
        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                    return SelectionState.Disabled;
                return m_PointerDown ? SelectionState.Pressed : SelectionState.Normal;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null)
                m_TargetGraphic = GetComponent<Graphic>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_PointerDown = false;
            UpdateState(true);
        }

        protected override void OnDisable()
        {
            m_PointerDown = false;
            base.OnDisable();
        }

        // Nothing is drawn, so no colour, sprite or animation is applied for the state.
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            if (IsInteractable() && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
            m_PointerDown = true;
            UpdateState(false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            m_PointerDown = false;
            UpdateState(false);
        }

        void UpdateState(bool instant)
        {
            if (IsActive())
                DoStateTransition(currentSelectionState, instant);
        }
    }
}
