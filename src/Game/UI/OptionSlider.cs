using System;
using ObleNia;
using ObleNia.Audio;
using ObleNia.InputSystem;
using ObleNia.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.UI
{
    /// <summary>
    /// Компонент обрабатывающий события ползунка музыки/звуков,
    /// изменяя ширину полосы.
    /// </summary>
    public class OptionSlider : MonoBehaviour
    {
        [SerializeField] protected Scrollbar scrollbar;

        [SerializeField] protected GartevikButton btnMin;
        [SerializeField] protected GartevikButton btnMax;

        [SerializeField] protected Image sliderLine;

        [SerializeField] protected float stepValue;

        // Отслеживает были ли вообще перемещения для вызова
        // события сохранения громкости (при отпускании клавиши мыши)
        private bool _dragFlag;

        public float Value
        {
            set { scrollbar.value = value; }
            get { return scrollbar.value; }
        }

        /// <summary>
        /// Метод перемещения ползунка.
        /// </summary>
        public Action<float> OnChangeValue { get; set; }

        /// <summary>
        /// Метод оканчания перемещения ползунка.
        /// </summary>
        public Action<OptionSlider> OnEndChangingValue { get; set; }

        private void Awake()
        {
            scrollbar.onValueChanged.AddListener(InternalOnChangeValue);
            // Step buttons clamp to 0..1; setting scrollbar.value also fires onValueChanged, which
            // updates the fill line.
            btnMin.onClick.AddListener(() => UpdateValueByButtons(-stepValue));
            btnMax.onClick.AddListener(() => UpdateValueByButtons(stepValue));
        }
        
        private void UpdateValueByButtons(float delta)
        {
            scrollbar.value = Mathf.Clamp01(scrollbar.value + delta);
            InvokeOnChangeValue(scrollbar.value);
        }

        // При перемещении ползунка меняем только полное изображение,
        // а так же вызываем собственные события.
        private void InternalOnChangeValue(float value)
        {
            sliderLine.fillAmount = value;
            InvokeOnChangeValue(value);
            // Set by any change, including step buttons, so the end-of-change save may fire after
            // a button press too.
            _dragFlag = true;
        }
        
        private void InvokeOnChangeValue(float value)
        {
            if (OnChangeValue != null) 
                OnChangeValue(value);
        }
        
        private void InvokeOnEndChangingValue()
        {
            if (OnEndChangingValue != null)
                OnEndChangingValue(this);
        }
        
        // При обработке перемещений мыши, обеспечиваем вызов
        // события сохранения громкости при отпускании клавиши
        private void LateUpdate()
        {
            // Fires the end callback on a drag-end input event; the flag clears only once input is
            // idle.
            if (_dragFlag)
            {
                switch (InputManager.Instance.CurrentEvent.Type)
                {
                    case InputManagerEvent.DragEndEvent:
                        InvokeOnEndChangingValue();
                        break;
                    case InputManagerEvent.None:
                        _dragFlag = false;
                        break;
                }
            }
        }
    }
}
