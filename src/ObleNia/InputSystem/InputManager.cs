/*
 * Unity component that drives input each frame. Awake publishes the first instance as Instance
 * together with one shared InputManagerEvents, then builds a TouchInputProvider that raises those
 * events and uses a UI raycast provider. Update passes control to the provider only while Enabled
 * is true, and ResetInput clears Unity's input axes and the provider state.
 */
using ObleNia.CameraTools;
using UnityEngine;

namespace ObleNia.InputSystem
{
    public class InputManager : MonoBehaviour, IInputManager
    {
        // Instance
        public static IInputManager Instance { get; private set; }

        // Public events subscriber
        public static IInputManagerEvents Events { get; private set; }

        #region Private fields

        // Platform based Input Provider
        private IInputProvider _inputProvider;

        // Ui Raycast provider
        private IUiRaycastProvider _iUiRaycastProvider;

        private bool _enabled = true;

        #endregion Private fields

        #region Unity awake method

        protected void Awake()
        {
            // Only the first instance sets the static Instance and Events; any later instance
            // still builds its own provider, wired to the events created first.
            if (Instance == null)
            {
                Instance = this;
                
                // Initialize main events subscriber
                Events = new InputManagerEvents();
            }
            
            // Create Ui Raycast provider
            _iUiRaycastProvider = new UiRaycastProvider();

            //On Awake, enable the InputManager
            this.Enabled = true;

            // Created after Enabled is set; that order works only because _enabled starts true, so
            // the setter skips ResetInput, which would otherwise touch this provider while it is
            // still null.
            _inputProvider = new TouchInputProvider(Events, _iUiRaycastProvider);            
        }

        #endregion Unity awake method

        #region Unity updates and enable/disable methods

        // On each game update, let the input provider process the input
        protected void Update()
        {            
            if (this.Enabled)
            {
                _inputProvider.Update();
            }
        }

        #endregion Unity updates and enable/disable methods

        #region IInputManager members

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                // ResetInput runs only on a switch from disabled to enabled; setting true while
                // already enabled, or setting false, does not reset anything.
                if (!_enabled)
                {
                    if (value)
                    {
                        ResetInput();
                    }
                }
                _enabled = value;  
            }
        }

        /// <summary>
        /// Reads Input.mousePosition on each call and converts it with CameraManager; the Vector3
        /// to Vector2 conversion drops z.
        /// </summary>
        public Vector2 PointerPosition { get { return CameraManager.ScreenToWorldPoint(Input.mousePosition); } }

        public Vector2 ScreenPosition { get { return Input.mousePosition; } }

        // Public realisation of ICurrentInputEvent. Stores details about the current input event.
        public ICurrentInputEvent CurrentEvent { get { return _inputProvider.CurrentEvent; } }

        public void ResetInput()
        {
            Input.ResetInputAxes();

            _inputProvider.Reset();
        }

        #endregion IInputManager members
    }
}
