/*
 * Models one rotary dial of a combination lock. Pointer angles around the sprite's center are
 * accumulated as deltas into a rotation kept in [0, 360). On release, that rotation snaps to the
 * nearest of valuesCount evenly spaced positions, and the position's index becomes dialValue. A
 * static animation handler runs the highlight-color and snap tweens, and the finished snap raises
 * FinishRotateDiskEvent with the dial's index. A SoundStopper is started while the angle changes
 * and stopped when it does not.
 */
using System;
using Game.Scene;
using ObleNia;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.OpenLock
{
	public class Dial
	{
		public SceneItemSprite dial;
		public int dialValue;
		public SoundStopper soundStopper;
		/// <summary>
		/// Shared by every dial and dereferenced in StartRotateDisk and StopRotateDisk, so
		/// InitDialAnimationHandler must run before any drag begins.
		/// </summary>
		private static IAnimationHandler _animationHandler;

		private readonly Vector2 _centerRotate;
		private readonly float _step;
		private readonly Color _activeDialColor;
		private readonly Color _originDialColor;
		private readonly float _dialColorChangeTime;
		private readonly float _dialAdjustmentTime;
		private readonly int _number;

		private float _angle;
		private float _lastAngle;

		public event Action<int> FinishRotateDiskEvent = delegate { };

		public static void InitDialAnimationHandler(IAnimationHandler animationHandler)
		{
			_animationHandler = animationHandler;
		}

		public Dial(SceneItemSprite dial, int valuesCount, Color activeDialColor, float dialColorChangeTime,
			float dialAdjustmentTime, int number, GameLocation scene, string soundName)
		{
			soundStopper = new SoundStopper(scene, soundName);

			this.dial = dial;
			_centerRotate = this.dial.Position + this.dial.Size * 0.5f;
			// Degrees per value: 10 values give 36 degrees.
			_step = 360f / valuesCount;
			_activeDialColor = activeDialColor;
			_originDialColor = this.dial.Color;
			_dialColorChangeTime = dialColorChangeTime;
			_dialAdjustmentTime = dialAdjustmentTime;
			_number = number;
		}

		public void ResetDial(int value)
		{
			dialValue = value;
			// For example, value 3 with a 36-degree step places the dial at 108 degrees.
			_angle = dialValue * _step;
			dial.SetAngle(_centerRotate, _angle);
			soundStopper.StopImmediately();
		}

		public void StartRotateDisk(Vector2 pos)
		{
			// Remembers the pointer angle at press so that RotateDisk applies only the change from
			// it and the dial does not jump to the pointer.
			_lastAngle = Helper.FindAngle(_centerRotate, pos);
			// The group key is per dial, so cancelling a previous color fade touches only this
			// dial's tweens.
			string key = "Color" + _number;
			if (_animationHandler.IsGroupExists(key))
			{
				_animationHandler.CancelGroup(key);
			}

			LTDescr lt = LeanTween.value(dial.GameObject, x => { dial.Color = x; }, dial.Color, _activeDialColor,
				_dialColorChangeTime);
			_animationHandler.RegisterEx(lt, key);
		}

		public void RotateDisk(Vector2 pos)
		{
			float temp = Helper.FindAngle(_centerRotate, pos);
			float delta = temp - _lastAngle;

			// Wraps the delta into (-180, 180] so that crossing the 0/360 seam is a small step:
			// last 350 and current 10 give -340, which becomes +20.
			if (delta > 180)
			{
				delta -= 360;
			}
			else if (delta <= -180)
			{
				delta += 360;
			}

			if (!delta.Equals(0f))
			{
				_angle += delta;

				// The old angle is in [0, 360) and the delta is in (-180, 180], so a single
				// correction returns the sum to [0, 360).
				if (_angle >= 360)
				{
					_angle -= 360;
				}
				else if (_angle < 0)
				{
					_angle += 360;
				}

				_lastAngle = temp;

				dial.SetAngle(_centerRotate, _angle);
				soundStopper.Start();
			}
			else
			{
				// A zero delta means the pointer did not turn the dial this frame.
				soundStopper.Stop();
			}
		}

		public void StopRotateDisk(bool forced = false)
		{
			_lastAngle = _angle;

			// Rounds to the nearest step, with exact halves rounding down. With a 36-degree step
			// and an angle of 100, floor gives 2 (72 degrees); the remainder 28 exceeds 18, so the
			// angle snaps to 108 and the value becomes 3.
			dialValue = Mathf.FloorToInt(_angle / _step);
			if (_angle - dialValue * _step <= 0.5f * _step)
			{
				_angle = dialValue * _step;
			}
			else
			{
				_angle = (dialValue + 1) * _step;
				// Rounding up from the last segment reaches 360. With an angle of 350, both the
				// target and the tween start shift down, giving 0 and -10, so the tween turns 10
				// degrees instead of sweeping back across the circle.
				if (_angle >= 360)
				{
					_angle -= 360;
					_lastAngle -= 360;
				}

				dialValue = Mathf.FloorToInt(_angle / _step);
			}

			string key = "Color" + _number;
			if (_animationHandler.IsGroupExists(key))
			{
				_animationHandler.CancelGroup(key);
			}

			// A forced stop applies the final angle and color at once, and it raises no
			// FinishRotateDiskEvent.
			if (forced)
			{
				dial.SetAngle(_centerRotate, _angle);
				soundStopper.Stop();
				dial.Color = _originDialColor;
			}
			else
			{
				LTDescr lt1 = LeanTween.value(dial.GameObject, x => dial.SetAngle(_centerRotate, x), _lastAngle, _angle,
					_dialAdjustmentTime);
				_animationHandler.RegisterEx(lt1, FinishRotateDisk);
				if (_angle.Equals(_lastAngle))
				{
					soundStopper.Stop();
				}
				else
				{
					soundStopper.Start();
				}

				LTDescr lt2 = LeanTween.value(dial.GameObject, x => { dial.Color = x; }, dial.Color, _originDialColor,
					_dialColorChangeTime);
				_animationHandler.RegisterEx(lt2, key);
			}
		}

		/// <summary>
		/// Ignores the forced flag, so it re-applies the exact angle and raises the event on every
		/// call.
		/// </summary>
		private void FinishRotateDisk(int id, bool forced)
		{
			dial.SetAngle(_centerRotate, _angle);
			soundStopper.Stop();
			FinishRotateDiskEvent(_number);
		}
	}
}
