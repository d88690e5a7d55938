/*
 * Draws a frames-per-second label along the bottom of the screen with immediate-mode GUI. A
 * coroutine samples frame count and real time over each interval and writes the rate into shared
 * content that OnGUI draws. The label appears only while that coroutine is running. Public Show
 * and Hide override autoShow, and that choice persists across disable and enable.
 */
using System.Collections;
using UnityEngine;

namespace ObleNia
{
    public class FPSCounter : MonoBehaviour
    {
        [SerializeField]
        protected float frequency = 1.0F;
        [SerializeField]
        protected Color color = Color.white;
        [SerializeField]
        protected bool autoShow = true;

        private GUIStyle _style;
        private Rect _rect;
        /// <summary>
        /// Minus one means no manual choice, so autoShow decides; Show sets one and Hide sets zero.
        /// </summary>
        private int _manualShow = -1;
        private GUIContent _content;
        private IEnumerator _fps;

        private GUIStyle Style
        {
            // The style is built once on first draw and then cached, so font size and colour are
            // read only at that point; calling SetColor afterwards does not change the drawn
            // colour.
            get
            {
                if (_style != null)
                {
                    return _style;
                }

                _style = new GUIStyle
                {
                    alignment = TextAnchor.UpperLeft,
                    fontSize = Screen.height * 2 / 100,
                    normal =
                    {
                        textColor = color
                    }
                };

                return _style;
            }
        }

        private IEnumerator FramesPerSecond()
        {
            while (true)
            {
                var lastFrameCount = Time.frameCount;
                var lastTime = Time.realtimeSinceStartup;

                // frequency is read on each loop, so SetFrequency takes effect from the next
                // interval.
                yield return new WaitForSeconds(frequency);

                var timeSpan = Time.realtimeSinceStartup - lastTime;
                var frameCount = Time.frameCount - lastFrameCount;

                // Real time is used so that time scale does not affect the rate. For example, 60
                // frames over 1.02 seconds gives 58.8, which rounds to 59.
                _content.text = "FPS: " + Mathf.RoundToInt(frameCount / timeSpan);
            }
        }

        protected void Awake()
        {
            // This is a strip two percent of screen height at the bottom: on a 1080 pixel screen
            // it is 21.6 pixels tall and starts at y 1058.4.
            _rect = new Rect(0, Screen.height - Screen.height * 2f / 100f, Screen.width, Screen.height * 2f / 100f);
            _content = new GUIContent();
        }

        protected void OnEnable()
        {
            if (_manualShow == 1 || (autoShow && _manualShow != 0))
            {
                _show();
            }
        }

        protected void OnDisable()
        {
            _hide();
        }

        protected void OnGUI()
        {
            if (_fps != null)
            {
                GUI.Label(_rect, _content, Style);
            }
        }

        private void _show()
        {
            if (_fps != null)
            {
                return;
            }

            _fps = FramesPerSecond();

            StartCoroutine(_fps);
        }

        private void _hide()
        {
            if (_fps == null)
            {
                return;
            }

            StopCoroutine(_fps);

            _fps = null;
        }

        public void Show()
        {
            _manualShow = 1;
            _show();
        }

        public void Hide()
        {
            _manualShow = 0;
            _hide();
        }

        public void SetFrequency(float value)
        {
            frequency = value;
        }

        public void SetColor(Color value)
        {
            color = value;
        }
    }
}
