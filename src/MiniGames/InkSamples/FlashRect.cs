/*
 * Shows a sprite at a point plus a fixed offset and pulses its alpha between 0 and 1, registering
 * the tween with a static animation handler that InitFlashRectAnimationHandler must set before
 * StartEffect. A static counter shared by all instances tracks running flashes, and StopFlashEvent
 * fires only when an unforced stop brings that counter back to zero.
 */
using System;
using ObleNia;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.InkSamples
{
    public class FlashRect
    {
        private readonly SceneItemSprite _flashRect;
        private readonly Vector2 _offset;
        private readonly float _effectTime;
        /// <summary>
        /// Shared by every instance, so calling ResetFlashRect on any one zeroes it for all of
        /// them.
        /// </summary>
        private static int _flashCount;
        private static IAnimationHandler _animationHandler;

        public event Action StopFlashEvent = delegate {};

        public FlashRect(SceneItemSprite flashRect, Vector2 offset, float effectTime)
        {
            _flashRect = flashRect;
            _offset = offset;
            _effectTime = effectTime;
        }

        public static void InitFlashRectAnimationHandler(IAnimationHandler animationHandler)
        {
            _animationHandler = animationHandler;
        }

        public void ResetFlashRect()
        {
            _flashRect.Active = false;
            _flashRect.Alpha = 1;
            _flashCount = 0;
        }

        public void StartEffect(Vector2 pos)
        {
            _flashCount++;
            _flashRect.Position = pos + _offset;
            _flashRect.Active = true;
            var animation = LeanTween.value(_flashRect.GameObject, x => _flashRect.Alpha = x, 0f, 1f, _effectTime);
            animation.setLoopPingPong();
            animation.setRepeat(2);
            _animationHandler.RegisterEx(animation, _flashRect, StopEffect);
        }

        private void StopEffect(SceneItemSprite item, bool forced)
        {
            _flashCount--;
            _flashRect.Active = false;
            if (!forced && _flashCount == 0)
                StopFlashEvent();
        }

        public void SkipEffect()
        {
            // Cancels only a registered group, so the count drops just once; this forced stop
            // never raises StopFlashEvent.
            if (_animationHandler.IsGroupExists(_flashRect))
            {
                _animationHandler.CancelGroup(_flashRect);
                StopEffect(_flashRect, true);
            }
        }

        public bool IsEffect()
        {
            return _animationHandler.IsGroupExists(_flashRect);
        }
    }
}
