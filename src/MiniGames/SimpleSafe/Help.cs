/*
 * Disk turns a dial made of two sprites by following the pointer. StartRotateDisk records the
 * starting angle and RotateDisk adds each wrapped change into an angle kept in [0, 360).
 * StopRotateDisk snaps that angle to the nearest multiple of the step and tweens the dial there;
 * when the tween ends, FinishRotateDiskEvent reports the step index. SafeHelp plays a looping
 * hint: one finger fades in and slides toward the dial, then a second finger traces a full circle
 * and fades out, and Show starts the loop again until Cancel or Hide. Both classes need their
 * animation handler set before their tweens run.
 */
using System;
using UnityEngine;
using ObleNia;
using ObleNia.Scene.SceneItems;
using Game.Scene;

namespace MiniGames.SimpleSafe
{
    public class Disk
    {
        /// <summary>
        /// The empty default handler lets the event be raised without a null check.
        /// </summary>
        public event Action<int> FinishRotateDiskEvent = n => { };

        public Vector2 centerRotate;
        public SoundStopper soundStopper;

        private SceneItemSprite _diskBase;
        private SceneItemSprite _diskNumbers;
        private float _speedRotate;
        private float _step;
        private float _angle;
        private float _lastAngle;

        /// <summary>
        /// -1 after a reset, otherwise the step index chosen by the last snap.
        /// </summary>
        private int _diskValue;

        private IAnimationHandler _animationHandler;

        public Disk(SceneItemSprite diskBase, SceneItemSprite diskNumbers, float step, float speedRotate, GameLocation scene, String soundName)
        {
            soundStopper = new SoundStopper(scene, soundName);
            _diskBase = diskBase;
            _diskNumbers = diskNumbers;
            _step = step;
            _speedRotate = speedRotate;
            // Pivot for both sprites, taken from the base sprite's bounds at construction.
            centerRotate = _diskBase.Position + _diskBase.Size * 0.5f;
        }

        public void InitDiskAnimationHandler(IAnimationHandler animationHandler)
        {
            _animationHandler = animationHandler;
        }

        public void ResetDisk()
        {
            _diskValue = -1;
            _angle = 0f;
            _diskBase.SetAngle(centerRotate, 0f);
            _diskNumbers.SetAngle(centerRotate, 0f);
            soundStopper.StopImmediately();
        }

        public void StartRotateDisk(Vector2 pos)
        {
            _lastAngle = Helper.FindAngle(centerRotate, pos);
            soundStopper.Start();
        }

        public void RotateDisk(Vector2 pos)
        {
            float angle = Helper.FindAngle(centerRotate, pos);
            float deltaAngle = angle - _lastAngle;
            // Wraps the change into (-180, 180]: last 350 and now 10 gives -340, which becomes
            // +20.
            if (deltaAngle > 180)
            {
                deltaAngle -= 360;
            }
            else
            if (deltaAngle <= -180)
            {
                deltaAngle += 360;
            }

            // A frame with no change stops the turning sound; any change restarts it.
            if (!deltaAngle.Equals(0f))
            {
                _angle += deltaAngle;
                if (_angle >= 360)
                {
                    _angle -= 360;
                }
                else
                if (_angle < 0)
                {
                    _angle += 360;
                }
                // Updated only on movement, so the next delta is measured from the last angle that
                // moved the dial.
                _lastAngle = angle;
                _diskBase.SetAngle(centerRotate, _angle);
                _diskNumbers.SetAngle(centerRotate, _angle);
                soundStopper.Start();
            }
            else
            {
                soundStopper.Stop();
            }
        }

        public void StopRotateDisk(bool forced = false)
        {
            // A forced stop does nothing: no snapping, no tween, no event.
            if (!forced)
            {
                // собственно вычисляем что за цифра получилась на квадранте
                // лишние действия для того что бы красиво довернуть диск до нужной цифры
                _lastAngle = _angle;
                // Step 36 and angle 100: floor gives 2 and the remainder 28 exceeds 18, so the
                // angle becomes 108 and the value 3. At angle 350 the snap reaches 360, wraps to
                // 0, and the value is 0.
                _diskValue = (int)Mathf.Floor(_angle / _step);
                if (_angle - (_diskValue * _step) <= (0.5f * _step))
                {
                    _angle = _diskValue * _step;
                }
                else
                {
                    _angle = (_diskValue + 1) * _step;
                    if (_angle >= 360f) _angle -= 360f;

                    _diskValue = (int)Mathf.Floor(_angle / _step);
                }

                // When the snap crosses 0, for example from 350 to 0, the start shifts to -10 so
                // the tween turns 10 degrees instead of 350 back.
                if (Mathf.Abs(_angle - _lastAngle) > 180f)
                    _lastAngle -= 360f;

                // Duration is the arc divided by _speedRotate.
                var speed = Mathf.Abs(_angle - _lastAngle) / _speedRotate;
                var twenAngleDisk = LeanTween.value(_diskBase.GameObject, (x) => { _diskBase.SetAngle(centerRotate, x); }, _lastAngle, _angle, speed);
                var twenAngleBack = LeanTween.value(_diskNumbers.GameObject, (x) => { _diskNumbers.SetAngle(centerRotate, x); }, _lastAngle, _angle, speed);
                // Only the base tween gets the completion callback, so the event fires once per
                // stop.
                _animationHandler.RegisterEx(twenAngleDisk, FinishRotateDisk);
                _animationHandler.RegisterEx(twenAngleBack);
                soundStopper.Start();
            }
        }

        /// <summary>
        /// When cancelled, the dial still lands on the snapped angle and the sound stops, but no
        /// value is reported.
        /// </summary>
        private void FinishRotateDisk(int id, bool forced)
        {
            _diskBase.SetAngle(centerRotate, _angle);
            _diskNumbers.SetAngle(centerRotate, _angle);
            soundStopper.Stop();
            if (!forced)
            {
                FinishRotateDiskEvent(_diskValue);
            }
        }
    }

    public class SafeHelp
    {
        private SceneItemSprite _fingerMove;
        private SceneItemSprite _fingerRotate;

        private readonly float _timeWaiting;
        private readonly float _timeAppearance;
        private readonly float _timeMovement;
        private readonly float _timeRotate;

        private readonly Vector2 _initPosMove;
        private readonly Vector2 _initPosRotate;
        private Vector2[] _pathRotate;

        private IAnimationHandler _animationHandler;

        public SafeHelp(SceneItemSprite fingerMove, SceneItemSprite fingerRotate, float timeWaiting, float timeAppearance, float timeMovement, float timeRotate,
            Vector2 centerDisk, Vector2 pointRotate)
        {
            _fingerMove = fingerMove;
            _fingerRotate = fingerRotate;
            _timeWaiting = timeWaiting;
            _timeAppearance = timeAppearance;
            _timeMovement = timeMovement;
            _timeRotate = timeRotate;

            // Both finger start positions are captured once; the moving finger travels from its
            // own start to the rotating finger's start.
            _initPosMove = _fingerMove.Position;
            _initPosRotate = _fingerRotate.Position;

            // The circle's radius is the distance from pointRotate to the disk centre.
            Vector2 sss = (centerDisk - pointRotate);
            float r = sss.magnitude;

            int step = 1;
            // With a 1-degree step the path holds 360 points for angles -180 to 179, stored at
            // index angle + 180, around a centre offset from the rotating finger's start by
            // centerDisk - pointRotate.
            int angle_Start = -180 / step;
            int angle_Stop = 360 / step;
            int i_max = angle_Start + angle_Stop;
            _pathRotate = new Vector2[angle_Stop];
            Vector2 deltaStart = _initPosRotate + sss;
            for (int i = angle_Start; i < i_max; i++)
            {
                float angle = i * step * Mathf.Deg2Rad;
                _pathRotate[i - angle_Start] = r * new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) + deltaStart;
            }
        }

        public void InitSafeHelpAnimationHandler(IAnimationHandler animationHandler)
        {
            _animationHandler = animationHandler;
        }

        public void ResetSafeHelp()
        {
            _fingerMove.Alpha = 1;
            _fingerMove.Active = false;
            _fingerRotate.Alpha = 1;
            _fingerRotate.Active = false;
        }

        public void Show()
        {
            // Any running hint is cut first; the finger then starts invisible, waits _timeWaiting,
            // and its fade-in starts together with its movement.
            Cancel();

            _fingerMove.Position = _initPosMove;
            _fingerMove.Alpha = 0;
            _fingerMove.Active = true;

            LTDescr tweak = LeanTween.value(_fingerMove.GameObject, (x) => { _fingerMove.Position = x; }, _fingerMove.Position, _initPosRotate, _timeMovement);
            tweak.setDelay(_timeWaiting);
            tweak.setOnStart(ChangeAlpha);
            // Grouped under _fingerMove so Cancel and Hide can find it; on completion the circling
            // stage begins.
            _animationHandler.RegisterEx(tweak, _fingerMove, ShowFingerRotate);
        }

        private void ChangeAlpha()
        {
            LTDescr tweakAlpha = LeanTween.value(_fingerMove.GameObject, (x) => { _fingerMove.Alpha = x; }, _fingerMove.Alpha, 1f, _timeAppearance);
            _animationHandler.RegisterEx(tweakAlpha, _fingerMove);
        }

        private void ShowFingerRotate(SceneItemSprite item, bool forced)
        {
            // A cancelled move ends the hint chain here.
            if (forced) return;

            _fingerMove.Active = false;

            _fingerRotate.Position = _initPosRotate;
            _fingerRotate.Alpha = 1;
            _fingerRotate.Active = true;

            // Tweens a float index from 0 to 359 over _timeRotate; PathRotate rounds it to the
            // nearest path point.
            LTDescr tweakPath = LeanTween.value(_fingerRotate.GameObject, PathRotate, 0, _pathRotate.Length - 1, _timeRotate);
            LTDescr tweakAlpha = LeanTween.value(_fingerRotate.GameObject, (x) => { _fingerRotate.Alpha = x; }, _fingerRotate.Alpha, 0, _timeAppearance);
            // The fade is delayed so it ends with the circle: rotate 2 s and appearance 0.5 s
            // start it at 1.5 s.
            tweakAlpha.setDelay(_timeRotate - _timeAppearance);

            // Finishing the circle calls Show again, so the hint repeats until it is cancelled.
            _animationHandler.RegisterEx(tweakPath, _fingerRotate, СontinueHelp);
            _animationHandler.RegisterEx(tweakAlpha, _fingerRotate);
        }

        private void СontinueHelp(SceneItemSprite item, bool forced)
        {
            if (!forced)
            {
                Show();
            }
        }

        private void PathRotate(float x)
        {
            int i = Mathf.RoundToInt(x);
            _fingerRotate.Position = _pathRotate[i];
        }

        /// <summary>
        /// Fades out only fingers with a running group; an idle finger is left as it is.
        /// </summary>
        public void Hide()
        {
            CancelEffect(_fingerMove);
            CancelEffect(_fingerRotate);
        }

        /// <summary>
        /// Stops both fingers' tweens and hides them at once, without a fade.
        /// </summary>
        public void Cancel()
        {
            if (_animationHandler.IsGroupExists(_fingerMove))
            {
                _animationHandler.CancelGroup(_fingerMove);
            }
            if (_animationHandler.IsGroupExists(_fingerRotate))
            {
                _animationHandler.CancelGroup(_fingerRotate);
            }

            _fingerMove.Active = false;
            _fingerRotate.Active = false;
        }

        private void CancelEffect(SceneItemSprite item)
        {
            if (_animationHandler.IsGroupExists(item))
            {
                _animationHandler.CancelGroup(item);

                LTDescr tweakAlpha = LeanTween.value(item.GameObject, (x) => { item.Alpha = x; }, item.Alpha, 0, _timeAppearance);
                // The fade is registered under the same item, so a later Cancel can stop it; the
                // finger is hidden whether the fade ends or is cancelled.
                _animationHandler.RegisterEx(tweakAlpha, item, (it, forced) => { item.Active = false; });
            }
        }
    }
}
