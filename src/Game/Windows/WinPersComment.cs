/*
 * A personage speech bubble placed by a hot-spot point, which closes on a timer or through its
 * button. The close button only sets a flag, and the next Update closes the window, so the close
 * runs outside the button callback. The timer coroutine is kept in a field, so restarting the
 * timer or closing the window stops it first. The first Initialize argument decides whether the
 * back action closes the bubble.
 */
using System.Collections;
using ObleNia.Audio;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Windows
{
    public class WinPersComment : Win1BtnDlg
    {
        [SerializeField]
        protected RectTransform hotSpotObject;

        private bool _modal;
        private bool _delayedClose;
        private IEnumerator _closeCoroutine;

        public override bool IsPauseSceneAnimation
        {
            get { return false; }
        }

        public override bool IsBackClickClose
        {
            get { return _modal; }
        }

        protected override void Initialize(params object[] args)
        {
            WindowsManager.Instance.SetBackAlpha(0);
            // args[0] must be a boxed bool; a missing argument or one of another type throws.
            _modal = (bool)args[0];
            onCloseButton = delegate { _delayedClose = true; };
        }

        protected void Update()
        {
            if (_delayedClose)
            {
                _delayedClose = false;
                Close();
            }
        }

        /// <summary>
        /// Subtracts the hot spot's offset so the hot spot, not the window origin, lands on pos:
        /// pos (300,200) with hot spot (40,-20) gives (260,220).
        /// </summary>
        public void SetPosition(Vector2 pos)
        {
            ((RectTransform)transform).anchoredPosition = pos - hotSpotObject.anchoredPosition;
        }

        public void SetCloseTimer(float timer)
        {
            // This is the private parameterless helper, so an earlier timer is cancelled and only
            // the latest one closes the window.
            StopCoroutine();
            _closeCoroutine = CloseTimerCoroutine(timer);
            StartCoroutine(_closeCoroutine);
        }

        public override void OnClose()
        {
            StopCoroutine();
            base.OnClose();
        }

        #region Close timer
        private IEnumerator CloseTimerCoroutine(float timer)
        {
            yield return new WaitForSeconds(timer);
            Close();
        }

        private void StopCoroutine()
        {
            if (_closeCoroutine != null)
            {
                StopCoroutine(_closeCoroutine);
                _closeCoroutine = null;
            }
        }
        #endregion
    }
}
