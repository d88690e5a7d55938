/*
 * Repeats a Button's onClick while the pointer is held on it. Pointer down arms a timer set to
 * activateTime, and Update counts it down, fires a click each time it runs out and restarts it
 * from autoClickPeriod. Releasing the pointer, leaving the button, or the button turning inactive
 * or non-interactable stops the repeat.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ObleNia.UI
{
    /// <summary>
    ///     Расширенный класс кнопко, который при удержанни кннопки нажимает ее снова
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ButtonAutoClick : MonoBehaviour,
                            IPointerDownHandler,
                            IPointerUpHandler,
                            IPointerExitHandler
    {
        void Awake()
        {
            _button = GetComponent<Button>();
        }

        void Update()
        {
            if (!_flagPressed)
                return;

            if (!_button.IsActive() || !_button.IsInteractable())
            {
                _flagPressed = false;
                return;
            }

            if ((_timer -= Time.deltaTime) > 0)
                return;

            // Carries the overshoot into the next period but fires at most once per frame: with a
            // 0.1 period, a timer of -0.03 becomes 0.07, and -0.25 becomes 0.05, dropping the
            // extra periods.
            _timer = _timer % autoClickPeriod + autoClickPeriod;
            _button.onClick.Invoke();

            // The click handler may have disabled the button, so the flag is checked again after
            // the click.
            if (!_button.IsActive())
                _flagPressed = false;

        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!_button.IsActive() || !_button.IsInteractable())
                return;

            _flagPressed = true;
            _timer = activateTime;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!_button.IsActive())
                return;

            _flagPressed = false;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!_button.IsActive())
                return;

            _flagPressed = false;
        }

        [SerializeField]
        protected float activateTime;

        [SerializeField]
        protected float autoClickPeriod;

        private Button _button;
        private bool _flagPressed;
        private float _timer;
    }
}
