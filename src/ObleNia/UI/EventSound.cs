/*
 * Plays a named click sound through SoundPlayer when the object is clicked. While enabled, it
 * hooks into a Button's onClick or a Toggle's onValueChanged on the same object and then skips its
 * own pointer-click handler, so one click plays one sound. Without either component, it plays on a
 * left click instead.
 */
using ObleNia.Audio;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ObleNia.UI
{
    public class EventSound : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        public string soundClick;

		/// <summary>
		/// Set once a Button or Toggle is found at bind time; no shown code sets it back to false.
		/// </summary>
		private bool _useCutomHandler;
		/// <summary>
		/// Set in OnDestroy so a click arriving during teardown plays nothing.
		/// </summary>
		private bool _destroy;

		#region Builtin methods

		protected void OnEnable()
 		{
			BindEvent ();
		}

		protected void OnDisable()
		{
			UnBindEvent ();
		}

		protected void OnDestroy()
		{
			_destroy = true;
		}

		#endregion

		#region Interfaces impl

		public void OnPointerClick (PointerEventData eventData)
		{
			if (!_useCutomHandler && !_destroy && isActiveAndEnabled && eventData.button == PointerEventData.InputButton.Left)
			{
			    PlaySoundClick();
			}
		}

		#endregion

		#region Bind/UnBind event methods

		private void BindEvent()
		{
            // Попытка взять компонет Button и добавить событие
            Button button = transform.GetComponent<Button>();
		    if (button)
            {
                button.onClick.AddListener(OnButtonClick);
                _useCutomHandler = true;
            }

            // Попытка взять компонет Toggle и добавить событие
            var toggle = transform.GetComponent<Toggle>();
            if (toggle)
            {
                _useCutomHandler = true;
                // Any value change, on or off, plays the sound.
                toggle.onValueChanged.AddListener(OnToggleClick);
            }
        }

        void UnBindEvent()
		{
			// Nothing was bound when no Button or Toggle was found.
			if (!_useCutomHandler)
				return;
		    
            // Попытка взять компонет Button и удалить событие
            Button button = transform.GetComponent<Button>();
		    if (button)
                button.onClick.RemoveListener(OnButtonClick);

            // Попытка взять компонет Toggle и удалить событие
            var toggle = transform.GetComponent<Toggle>();
		    if (toggle)
                toggle.onValueChanged.RemoveListener(OnToggleClick);
        }

        #endregion

        #region Button click handlers

        private void OnButtonClick()
        {
            PlaySoundClick();
        }

        private void OnToggleClick(bool flag)
        {
            PlaySoundClick();
        }

        private void PlaySoundClick()
        {
            // A null or empty sound name means no sound is played.
            if (string.IsNullOrEmpty(soundClick) == false)
            {
                SoundPlayer.Instance.Play(soundClick);
            }
        }

        #endregion
    }
}
