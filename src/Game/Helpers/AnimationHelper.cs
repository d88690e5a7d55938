/*
 * Plays a found-item effect in which the item scales up and fades out over one second. The two
 * public methods differ only in the completion delegate type they hand to the animation handler.
 */
using ObleNia;
using ObleNia.Scene.SceneItems;
using System;
using Game.Windows;

namespace Game.Helpers
{

    public static class AnimationHelper
    {
        public static void ItemFoundAnim(IAnimationHandler animationHandler, ISceneItem item, Action<object, object> onComplete)
        {
            _itemFoundAnim(animationHandler, item, onComplete, false);
        }

        public static void ItemFoundAnimEx(IAnimationHandler animationHandler, ISceneItem item, Action<ISceneItem, bool> onComplete)
        {
            _itemFoundAnim(animationHandler, item, onComplete, true);
        }

        private static void _itemFoundAnim(IAnimationHandler animationHandler, ISceneItem item, Delegate onComplete, bool exFlag)
        {
            // The center is read once and restored on every scale step, so the item grows around
            // its center; a scale of (1,1) ends at (2,2).
            var pos = item.CenterPosition;
            Action<UnityEngine.Vector2> scaleItemFunc = (scale) =>
            {
                item.Scale = scale;
                item.CenterPosition = pos;
            };

            var tween = LeanTween.value(item.GameObject, scaleItemFunc, item.Scale, item.Scale + UnityEngine.Vector2.one, 1f);
            // exFlag picks the Register overload, and onComplete is cast back to the type its
            // public wrapper passed in.
            if (exFlag)
                animationHandler.RegisterEx(tween, item, (Action<ISceneItem, bool>)onComplete);
            else
                animationHandler.Register(tween, item, (Action<object, object>)onComplete, true);

            // The item must implement IColor or this cast throws. The fade tween is registered
            // with no completion callback.
            var colorItem = (IColor)item;
            tween = LeanTween.value(item.GameObject, (a) =>
            {
                colorItem.Alpha = a;
            }, colorItem.Alpha, 0, 1f);

            if (exFlag)
                animationHandler.RegisterEx<ISceneItem>(tween, item, null);
            else
                animationHandler.Register(tween, item, null, true);
        }
    }
}
