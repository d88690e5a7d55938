/*
 * Tracks one screw: it sums the angle the pointer sweeps around the screw center, scales the screw
 * sprite and slides its shadow with progress, and plays a fall animation once the target angle is
 * reached. The scene, sound names and the two SoundStoppers are static and shared by all screws,
 * so Init must run before any Screw is reset or turned. Callers use ResetScrew, then
 * StartUnscrewing on press, Unscrewing every frame and StopUnscrewing on release. OnEndFallenEvent
 * fires when the fall animation ends.
 */
using System;
using Game.Scene;
using ObleNia.Scene.SceneItems;
using ObleNia.Scene.SceneItems.Animation;
using UnityEngine;
using UnityEngine.Events;
namespace MiniGames.OpenVent {
    public class Screw {
        /// <summary>
        /// Set when the angle reaches the maximum, or directly by HideScrew.
        /// </summary>
        public bool isDone;
        /// <summary>
        /// Center of the screw sprite, its Position plus half its Size.
        /// </summary>
        public Vector2 unscrewingCenter;

        private ISceneItemAnimation _fallenScrew;
        private ISceneItemAnimation _rotatedScrew;

        private SceneItemSprite _shadow;

        private readonly float _maxAngle;
        private readonly Vector2 _beginShadowPosition;
        private readonly Vector2 _endShadowPosition;
        private readonly float _maxZoom;

        /// <summary>
        /// Accumulated angle in degrees, clamped between 0 and _maxAngle.
        /// </summary>
        private float _angle;
        /// <summary>
        /// Pointer angle last used as the base for measuring motion.
        /// </summary>
        private float _lastAngle;

        /// <summary>
        /// Set once the angle rises above zero, so the max-twist sound plays once when the screw is
        /// turned back down to zero.
        /// </summary>
        private bool _kick;

        /// <summary>
        /// Starting from an empty delegate lets OnEndFallenScrew raise the event without a null
        /// check.
        /// </summary>
        public event Action OnEndFallenEvent = () => { };

        public static SoundStopper soundStopperTwisting;
        public static SoundStopper soundStopperUntwisting;

        public Screw(ISceneItemAnimation rotatedScrew, SceneItemSprite shadow, ISceneItemAnimation fallenScrew,
                     int turns, Vector2 offsetMaskShadow, Vector2 offsetShadow, float maxZoom) {
            _rotatedScrew = rotatedScrew;
            _shadow = shadow;
            _fallenScrew = fallenScrew;

            // The shadow slides from this start point to the end point as the screw comes out.
            _beginShadowPosition = _rotatedScrew.Position + offsetMaskShadow;
            _endShadowPosition = _beginShadowPosition + offsetShadow;
            // Turns in degrees, e.g. 3 turns give 1080.
            _maxAngle = turns * 360;
            _maxZoom = maxZoom;

            unscrewingCenter = _rotatedScrew.Position + _rotatedScrew.Size * 0.5f;
        }

        private static GameLocation _scene;

        private static string _soundScrewFall;
        private static string _soundTwisting;
        private static string _soundUntwisting;
        private static string _soundTwistingMax;

        public static void Init(GameLocation scene, string soundScrewFall, string soundTwisting, string soundUntwisting,
                                string soundTwistingMax) {
            _scene = scene;
            _soundScrewFall = soundScrewFall;
            _soundTwisting = soundTwisting;
            _soundUntwisting = soundUntwisting;
            _soundTwistingMax = soundTwistingMax;

            soundStopperTwisting = new SoundStopper(scene, _soundTwisting);
            soundStopperUntwisting = new SoundStopper(scene, _soundUntwisting);
        }

        public void ResetScrew() {
            // Restart, Play, then Pause leaves the rotation animation held at its start.
            _rotatedScrew.Restart();
            _rotatedScrew.Play();
            _rotatedScrew.Pause = true;
            _scene.MagicStars.Show(_rotatedScrew, @"2");

            _fallenScrew.Active = false;
            _fallenScrew.Restart();
            _fallenScrew.OnAnimationEndHandler.AddListener(OnEndFallenScrew);

            _shadow.Position = _beginShadowPosition;

            isDone = false;
            _angle = 0;
            _lastAngle = 0;

            soundStopperTwisting.StopImmediately();
            soundStopperUntwisting.StopImmediately();
        }

        public void StartUnscrewing(Vector2 pos) {
            // Recording the press angle makes the first Unscrewing call measure only motion after
            // the press.
            _lastAngle = Helper.FindAngle(unscrewingCenter, pos);
            _kick = false;
        }

        public void Unscrewing(Vector2 pos) {
            var angle = Helper.FindAngle(unscrewingCenter, pos);
            var deltaAngle = angle - _lastAngle;

            // Moves of 1 degree or less count as none and leave _lastAngle unchanged, so slow
            // motion adds up until it passes 1 degree. A jump across the wrap is folded back: last
            // 350, now 10 gives -340, corrected to +20.
            if(Mathf.Abs(deltaAngle) > 1) {
                _lastAngle = angle;

                if(deltaAngle > 180) {
                    deltaAngle -= 360;
                }
                else if(deltaAngle <= -180) {
                    deltaAngle += 360;
                }
            }
            else {
                deltaAngle = 0;
            }


            if(!deltaAngle.Equals(0)) {
                _angle += deltaAngle;
                var isTwisting = true;

                // The angle cannot go below zero; turning back past it pauses the screw instead.
                if(_angle <= 0) {
                    _angle = 0;
                    isTwisting = false;

                    if(_kick) {
                        _scene.SoundPlay(_soundTwistingMax);
                        _kick = false;
                    }
                }
                else {
                    _kick = true;

                    if(_angle >= _maxAngle) {
                        _angle = _maxAngle;

                        isDone = true;
                    }
                }

                // The animation is only paused, never stopped, while turning, so Play restarts it
                // if it ended.
                if(!_rotatedScrew.IsPlaying()) {
                    _rotatedScrew.Play();
                }

                if(isTwisting) {
                    if(_rotatedScrew.Pause) {
                        _rotatedScrew.Pause = false;
                    }

                    // Positive motion raises the angle toward completion and plays the animation
                    // forward; negative motion plays it reversed with the other sound.
                    if(deltaAngle > 0) {
                        if(_rotatedScrew.Reverse) {
                            _rotatedScrew.Reverse = false;
                        }

                        soundStopperTwisting.Stop();
                        soundStopperUntwisting.Start();
                    }
                    else if(deltaAngle < 0) {
                        if(!_rotatedScrew.Reverse) {
                            _rotatedScrew.Reverse = true;
                        }

                        soundStopperUntwisting.Stop();
                        soundStopperTwisting.Start();
                    }
                }
                else {
                    if(!_rotatedScrew.Pause) {
                        _rotatedScrew.Pause = true;
                    }

                    soundStopperTwisting.Stop();
                    soundStopperUntwisting.Stop();
                }

                // Progress from 0 to 1 drives scale and shadow; at 540 of 1080 degrees the scale
                // lies halfway between 1 and _maxZoom.
                var ratio = _angle / _maxAngle;

                _rotatedScrew.Scale = Mathf.Lerp(1, _maxZoom, ratio) * Vector2.one;

                _shadow.Position = new Vector2(Mathf.Lerp(_beginShadowPosition.x, _endShadowPosition.x, ratio),
                                               Mathf.Lerp(_beginShadowPosition.y, _endShadowPosition.y, ratio));

                if(isDone) {
                    StopUnscrewing();

                    soundStopperTwisting.Stop();
                    soundStopperUntwisting.Stop();
                }
            }
            else {
                if(!_rotatedScrew.Pause) {
                    _rotatedScrew.Pause = true;
                }

                soundStopperTwisting.Stop();
                soundStopperUntwisting.Stop();
            }
        }

        public void StopUnscrewing() {
            _rotatedScrew.Pause = true;

            soundStopperTwisting.Stop();
            soundStopperUntwisting.Stop();

            // A finished screw hides its rotating sprite and shadow and plays the fall animation,
            // whose end calls OnEndFallenScrew.
            if(isDone) {
                _rotatedScrew.Stop();

                _rotatedScrew.Active = false;
                _shadow.Active = false;

                _scene.MagicStars.Hide(_rotatedScrew);

                _fallenScrew.Active = true; // turns animation falling
                _fallenScrew.Play(); // will be called OnEndFallenScrew()

                _scene.SoundPlay(_soundScrewFall);
            }
        }

        private void OnEndFallenScrew() {
            // The listener was added in ResetScrew and is removed here.
            _fallenScrew.Active = false;
            _fallenScrew.OnAnimationEndHandler.RemoveListener(OnEndFallenScrew);

            OnEndFallenEvent();
        }

        /// <summary>
        /// Marks the screw done and hides everything without playing the fall, so OnEndFallenEvent
        /// is not raised.
        /// </summary>
        public void HideScrew() {
            isDone = true;

            _rotatedScrew.Stop();
            _rotatedScrew.Active = false;
            _shadow.Active = false;

            _fallenScrew.Active = false;

            _fallenScrew.OnAnimationEndHandler.RemoveListener(OnEndFallenScrew);
        }
    }
}
