/*
 * Animates a dropped coin: it hops up and bounces down while sliding sideways, waits, blinks, and
 * then calls the pick action unless a click calls it first. Either path ends in
 * StartPickAnimation, which flies the coin off and destroys it. All tweens go through the handler
 * passed to StartDropAnimation, which must be called first.
 */
using UnityEngine;
using ObleNia.ResourceSystem;
using ObleNia.Chapters;
using ObleNia.Scene.SceneItems;
using ObleNia.TaskSystem;
using ObleNia.UI;
using ObleNia.CameraTools;
using ObleNia.Scene.HO;
using Game.Locations.Map;
using System;
using ObleNia;
using ObleNia.InputSystem;
using Game.UI;

namespace Game.Scene
{
	[RequireComponent(typeof(GartevikImage))]
	public class LocationBonus : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
	{
		public void StartDropAnimation(IAnimationHandler animationHandler, Vector2 position, int direction, Action onPickAction)
		{
			_animationHandler = animationHandler;
			_onPickAction = onPickAction;

			// Slides 70 to 120 units to a random side, and the side flips when the target would
			// leave the camera rect.
			var offsetX = UnityEngine.Random.Range(70f, 120f);
			if (UnityEngine.Random.value > 0.5f)
			{
				offsetX *= -1;
			}

			var cameraRect = CameraManager.GetCameraWorldRect("_sceneUICamera");
			var tgtX = position.x + offsetX;
			if (tgtX < cameraRect.xMin || tgtX > cameraRect.xMax)
			{
				offsetX *= -1;
			}

			transform.position = position;

			var ltObj = LeanTween.moveX(gameObject, position.x + offsetX, 0.7f);
			animationHandler.RegisterEx(ltObj, gameObject, (go, forced) => {
				if (forced)
				{
					return;
				}

				// The sideways slide, a one-second wait, then three half-alpha blinks run in
				// sequence. Each step stops if the previous one was forced.
				ltObj = LeanTween.value(gameObject, 0, 1, 1f);
				animationHandler.RegisterEx(ltObj, gameObject, (go1, forced1) => {
					if (forced1)
					{
						return;
					}

					ltObj = LeanTween.alpha(gameObject.transform as RectTransform, 0.5f, 0.25f).setLoopPingPong(3);
					_animationHandler.RegisterEx(ltObj, gameObject, (go2, forced2) => {
						if (!forced2 && _onPickAction != null)
						_onPickAction();
					});
				});
			});

			ltObj = LeanTween.moveY(gameObject, position.y + 50f, 0.15f);
			// This hop is registered without the object, so CancelAnimation cancels it by id as
			// well as cancelling the object's group.
			_separateId = ltObj.id;
			animationHandler.RegisterEx(ltObj, (go, forced) => {
				if (forced) return;

				ltObj = LeanTween.moveY(gameObject, position.y, 0.55f).setEase(LeanTweenType.easeOutBounce);
				animationHandler.RegisterEx(ltObj, gameObject);
			});
		}

		public void StartPickAnimation()
		{
			var imageComp = GetComponent<GartevikImage>();
			var color = imageComp.color;
			// Restores full alpha, since the blinking may have left the coin half transparent.
			color.a = 1;
			imageComp.color = color;

			var ltObj = LeanTween.move(gameObject, new Vector2(850, 800), 0.4f);
			_animationHandler.RegisterEx(ltObj, gameObject, (go, forced) => {
				Destroy();
			});

			// Blocks a second pickup while the coin flies off.
			_clickDisabled = true;
		}

		public void CancelAnimation()
		{
			if (_animationHandler.IsAnimationExists(_separateId))
			{
				_animationHandler.Cancel(_separateId);
			}
			_animationHandler.CancelGroup(gameObject);
		}

		public void Destroy()
		{
			UnityEngine.Object.Destroy(gameObject);
		}

		#region IPointerClickHandler

		public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
		{
			if (_clickDisabled)
			{
				return;
			}

			CancelAnimation();
			if (_onPickAction != null)
			{
				_onPickAction();
			}
		}

		#endregion

		private IAnimationHandler _animationHandler;
		private Action _onPickAction;
		private int _separateId;
		private bool _clickDisabled;
	}

}
