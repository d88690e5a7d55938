// Stand-in for the Unity engine: InputField, a Selectable holding a line of text. There is no
// keyboard, so text changes only when code sets it; onValueChanged is raised when it changes.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [System.Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [System.Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        bool m_Focused;
        bool m_WasCanceled;
        int m_CaretPosition;

        public OnValidateInput onValidateInput { get; set; }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
        }

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value)
                    return;
                m_Text = value;
                if (m_CaretPosition > m_Text.Length)
                    m_CaretPosition = m_Text.Length;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public bool isFocused
        {
            get { return m_Focused; }
        }

        public bool wasCanceled
        {
            get { return m_WasCanceled; }
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
                return;
            // Focus takes effect at once here; Unity defers the activation to its next update.
            m_Focused = true;
            m_WasCanceled = false;
        }

        /// <summary>
        /// shift is ignored; with shift true Unity keeps the selection anchor and selects up to the
        /// end.
        /// </summary>
        public void MoveTextEnd(bool shift)
        {
            m_CaretPosition = m_Text.Length;
        }

        protected override void OnDisable()
        {
            m_Focused = false;
            base.OnDisable();
        }
    }
}
