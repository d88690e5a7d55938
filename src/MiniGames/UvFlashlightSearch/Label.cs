/*
 * Models one hidden spot that a flashlight can reveal and mark as found. Settings shared by every
 * label (the full-visibility radius, the marking distance and the animation handler) are static,
 * so Init and InitLabelAnimationHandler must run before labels are checked, marked or animated.
 * CheckLabel shows the spot, and fades it when there is no effect marker, while the light covers
 * it; MarkLabel locks it as found and shows the marker; LabelEffect plays a one-second scale, move
 * and fade on the effect marker.
 */
using UnityEngine;
using ObleNia.Scene.SceneItems;
using ObleNia;

namespace MiniGames.UvFlashlightSearch
{
    public class Label
    {
        public ISceneItem place;
        
        private SceneItemSprite _marker;
        /// <summary>
        /// Static values shared by every Label; the last Init call wins.
        /// </summary>
        private static float _fullVisibleRadius;
        private static float _markLimit;
        private SceneItemSprite _effectMarker;
        public bool isFound;

        private Vector2 _labelCenter;
        
        private static IAnimationHandler _animationHandler;

        public Label(ISceneItem place, SceneItemSprite marker, SceneItemSprite effectMarker)
        {
            this.place = place;
            _marker = marker;
            _effectMarker = effectMarker;
            // The centre is cached once from place's position and size, so later moves of place
            // are not seen.
            _labelCenter = this.place.Position + this.place.Size * 0.5f;
        }

        public static void Init(float fullVisibleRadius, float markLimit)
        {
            _fullVisibleRadius = fullVisibleRadius;
            _markLimit = markLimit;
        }

        public static void InitLabelAnimationHandler(IAnimationHandler animationHandler)
        {
            _animationHandler = animationHandler;
        }

        public void ResetLabel()
        {
            _marker.Active = false;
            place.Active = false;

            if (_effectMarker != null)
            {
                _effectMarker.Alpha = 1f;
                _effectMarker.Scale = Vector2.one;
                // Moves the effect marker back onto the marker and restores full alpha and unit
                // scale, undoing what LabelEffect animated.
                _effectMarker.Position = _marker.Position;
                _effectMarker.Active = false;
            }

            isFound = false;
        }

        public void CheckLabel(Vector2 maskCenter, float maskRadius)
        {
            // Found labels are skipped, so their place stays hidden once marked.
            if (!isFound)
            {
                var distance = (maskCenter - _labelCenter).magnitude;

                if (distance < maskRadius)
                {
                    if (!place.Active)
                    {
                        place.Active = true;
                    }

                    if (_effectMarker == null)
                    {
                        var sceneItemSprite = (SceneItemSprite) place;
                        // Full alpha inside _fullVisibleRadius, then a linear fade to 0 at the
                        // mask edge; with 20 and 60 as the radii, a distance of 40 gives 1 − 20/40
                        // = 0.5.
                        sceneItemSprite.Alpha =
                            distance < _fullVisibleRadius
                                ? 1f
                                : 1f - (distance - _fullVisibleRadius) / (maskRadius - _fullVisibleRadius);
                    }
                }
                else
                {
                    if (place.Active)
                    {
                        place.Active = false;
                    }
                }
            }
        }

        public bool MarkLabel(Vector2 maskCenter)
        {
            // A label is marked only when the light's centre is closer than _markLimit; a label is
            // found once, and later calls return false.
            if (!isFound && (maskCenter - _labelCenter).magnitude < _markLimit)
            {
                isFound = true;
                place.Active = false;
                _marker.Active = true;
                return true;
            }

            return false;
        }

        public void MarkLabel()
        {
            // Passes the label's own centre, so the distance is zero and the label is marked
            // whenever _markLimit is positive.
            MarkLabel(_labelCenter);
        }

        public void HideLabel()
        {
            place.Active = false;
        }

        public void LabelEffect()
        {
            _effectMarker.Active = true;
            _effectMarker.Alpha = 1f;

            // The target is the current position moved back by half the marker's size.
            var deltaToZero = _effectMarker.Position + 0.5f * _effectMarker.Size * -1f;
            
            // All three tweens run for one second; scale grows to twice normal while alpha falls
            // to 0.
            LTDescr scaleSeq = LeanTween.value(_effectMarker.GameObject, x => _effectMarker.Scale = x, _effectMarker.Scale, 2f * Vector2.one, 1f);
            LTDescr moveSeq = LeanTween.value(_effectMarker.GameObject, x => _effectMarker.Position = x, _effectMarker.Position, deltaToZero, 1f);
            LTDescr fadeSeq = LeanTween.value(_effectMarker.GameObject, x => _effectMarker.Alpha = x, _effectMarker.Alpha, 0f, 1f);
            
            // Only the scale tween carries the end callback, which hides the marker; all three are
            // grouped under the effect marker so SkipLabelEffect can cancel them together.
            _animationHandler.RegisterEx(scaleSeq, _effectMarker, OnEndLabelEffect);
            _animationHandler.RegisterEx(moveSeq, _effectMarker, null);
            _animationHandler.RegisterEx(fadeSeq, _effectMarker, null);
        }

        private void OnEndLabelEffect(SceneItemSprite item, bool forced)
        {
            _effectMarker.Active = false;
        }

        public void SkipLabelEffect()
        {
            if (_animationHandler.IsGroupExists(_effectMarker))
            {
                _animationHandler.CancelGroup(_effectMarker);
            }
        }
    }
}
