/*
 * Tutorial hint window. args[0] is a locale key for the message and args[1] is a modal flag; a
 * modal hint cannot be closed with back, and scene animation is never paused. SetPosition places
 * the window at a screen point and shifts it sideways to keep it inside the canvas width.
 * SetArrowPosition starts two endless LeanTween ping-pong tweens on the arrow, and OnDestroy
 * cancels them.
 */
using ObleNia;
using ObleNia.UI;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace Game.Windows
{
	public class WinTutorial : WinBase
	{
        [SerializeField]
        protected Text tutorialMessage;
        [SerializeField]
        protected GartevikImage arrow;

        public override bool IsBackClickClose
        {
            get { return !_modal; }
        }

        public override bool IsPauseSceneAnimation
        {
            get { return false; }
        }
        
        private bool _modal;
        private LTDescr _moveAnim;
        private LTDescr _zoomAnim;

        protected override void Initialize(params object[] args)
        {
            tutorialMessage.text = Locale.GetString((string)args[0]);
            _modal = (bool)args[1];
        }

        public void SetPosition(Vector2 postion, Vector2 pivot)
        {
            // Positions are floored to whole units before being applied.
            postion.x = Mathf.Floor(postion.x);
            postion.y = Mathf.Floor(postion.y);
            
            RectTransform rt = GetComponent<RectTransform>();
            rt.pivot = pivot;
            rt.position = postion;
            
            var canvasSize = WindowsManager.Instance.CanvasSize;
            var anchoredPosition = rt.anchoredPosition;
            // The left edge is anchoredPosition plus the rect's lower-left offset from the pivot.
            // Example: canvas width 1000, window width 300, left edge 800: the right edge would be
            // 1100, so the window shifts 100 left to 700. A left edge of -50 shifts it 50 right.
            // The vertical position is never clamped.
            var startPosition = anchoredPosition + rt.rect.position;
            if (startPosition.x < 0)
            {
                anchoredPosition.x -= startPosition.x;
                rt.anchoredPosition = anchoredPosition;
            }
            else if (startPosition.x + rt.rect.width > canvasSize.x)
            {
                anchoredPosition.x -= startPosition.x + rt.rect.width - canvasSize.x;
                rt.anchoredPosition = anchoredPosition;
            }
        }

	    public void SetArrowPosition(Vector2 startPosition, Vector2 endPosition, float rotationZ)
	    {
            var arrowRt = arrow.GetComponent<RectTransform>();
	        arrowRt.position = startPosition;
            // Rotate adds to the arrow's current rotation instead of setting it.
            arrowRt.Rotate(new Vector3(0, 0, 1), rotationZ);

	        // Both tweens take 0.7 s each way; the scale swings between 1 and 0.8 while the arrow
	        // moves.
	        const float delta = 0.7f;
	        _moveAnim = LeanTween.move(arrow.gameObject, endPosition, delta).setLoopPingPong();
	        _zoomAnim = LeanTween.value(arrow.gameObject, 
                x => arrowRt.localScale = new Vector3(x, x, x),
                1, 0.8f, delta).setLoopPingPong();  
        }

        protected override void OnDestroy()
        {
            StopAnimations();
            base.OnDestroy();
        }

        private void StopAnimations()
        {
            CancelAnimation(ref _moveAnim);
            CancelAnimation(ref _zoomAnim);
        }

        private void CancelAnimation(ref LTDescr ltAnimation)
        {
            // Clearing the field after cancelling makes a second call a no-op.
            if (ltAnimation != null)
            {
                LeanTween.cancel(ltAnimation.id);
                ltAnimation = null;
            }
        }
	}
}
