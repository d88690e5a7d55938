/*
 * Runs a combination-lock puzzle with one Dial per validCode entry, built from the items
 * "dial1".."dialN". A press on a dial's polygon selects it, and _onUpdate feeds it the pointer
 * position. A pointer release, or the pointer entering the dead zone, releases the dial. When a
 * released dial finishes snapping, every dial value is compared with validCode, and a full match
 * unlocks. Unlock disables the dials, slides the lock base down, then rotates it along a keyframe
 * curve before calling the Lua solved handler. _activeDial (-1 means none) and _isUnlock gate all
 * input.
 */
using System.Collections.Generic;
using Game.Scene;
using ObleNia;
using ObleNia.InputSystem;
using ObleNia.Scene.SceneItems;
using UnityEngine;
using UnityEngine.Events;

namespace MiniGames.OpenLock
{
	public class OpenLock : GameLocation
	{
		public List<int> validCode;
		public int dialDigitsCount;
		public float deadZoneRadius;
		public Color activeDialColor;
		public float dialColorChangeTime;
		public float dialAdjustmentTime;
		public float unlockTime;

		private SceneItemSprite _codeNote;
		private SceneItemSprite _lockBase;

		private List<Dial> _dials;
		private int _activeDial;
		private Vector2 _rotateCenter;
		private bool _isUnlock;

		/// <summary>
		/// Each row is a normalized time and an angle. UnlockAngle scans the rows in order, so the
		/// times must rise from 0 to 1.
		/// </summary>
		private float[,] _at = new[,]
		{
			{0f, 0f},
			{0.4f, 50f},
			{0.7f, 30f},
			{0.8f, 33f},
			{0.9f, 32f},
			{1f, 32.5f}
		};

		private Vector2 _unlockRotateCenter;
		private PolygonsController _polygonsController;

		protected override void _onInit()
		{
			base._onInit();
			_codeNote = (SceneItemSprite) GetItem("#n_code");
			_lockBase = (SceneItemSprite) GetItem("base");
			_unlockRotateCenter = _lockBase.Position + new Vector2(_lockBase.Size.x * 0.9f, _lockBase.Size.y * 0.87f);

			int valuesCount = validCode.Count;
			_dials = new List<Dial>(valuesCount);
			// Item names are 1-based, while dial numbers are 0-based, so the index carried by
			// FinishRotateDiskEvent matches positions in _dials and validCode.
			for (int i = 1; i <= valuesCount; i++)
			{
				SceneItemSprite dial = (SceneItemSprite) GetItem("dial" + i);
				if (i == 1)
				{
					// Only the first dial's center is kept, and _onUpdate measures the dead zone
					// from it for every dial.
					_rotateCenter = dial.Position + dial.Size * 0.5f;
				}

				Dial d = new Dial(dial, dialDigitsCount, activeDialColor, dialColorChangeTime, dialAdjustmentTime,
					i - 1, this, "dial_rotate_loop");
				d.FinishRotateDiskEvent += FinishRotateDisk;
				_dials.Add(d);
			}

			_polygonsController = GetComponent<PolygonsController>();

			InitPuzzle();
		}

		protected override void _resetState()
		{
			base._resetState();
			InitPuzzle();
		}

		private void InitPuzzle()
		{
			int count = validCode.Count;
			for (int i = 0; i < count; i++)
			{
				// Random.Range with int arguments excludes the upper bound. A roll equal to the
				// code digit is bumped by one with wraparound: with 10 digits, a roll of 9 against
				// a 9 becomes 0. With at least two digits, no dial starts on its correct value, so
				// the puzzle never starts solved.
				int value = Random.Range(0, dialDigitsCount);
				if (value == validCode[i])
				{
					value = (value + 1) % dialDigitsCount;
				}

				_dials[i].ResetDial(value);
			}

			_activeDial = -1;
			_isUnlock = false;
		}

		protected override void _onActivate()
		{
			base._onActivate();
			InputManager.Events.OnPointerDownEvent.AddListener(OnPointerDown);
			InputManager.Events.OnPointerUpEvent.AddListener(OnPointerUp);
			// The handler is static in Dial, so all dials use the one from the most recently
			// activated location.
			Dial.InitDialAnimationHandler(AnimationHandler);

			Vector2 toPos = _codeNote.Position;
			// The note starts at a y of minus its own height and slides back to its layout
			// position over 0.25 seconds.
			_codeNote.Position = new Vector2(toPos.x, -_codeNote.Size.y);

			LTDescr lt = LeanTween.value(_codeNote.GameObject, x => { _codeNote.Position = x; }, _codeNote.Position,
				toPos, 0.25f);
			SoundPlay("show_code");
			AnimationHandler.RegisterEx(lt);
		}

		protected override void _onDeactivate()
		{
			base._onDeactivate();
			InputManager.Events.OnPointerDownEvent.RemoveListener(OnPointerDown);
			InputManager.Events.OnPointerUpEvent.RemoveListener(OnPointerUp);
		}

		protected void OnPointerDown(Vector2 position)
		{
			// Only one dial can be dragged at a time, and input is ignored once the lock is
			// unlocking.
			if (_activeDial >= 0 || _isUnlock)
			{
				return;
			}

			int res = _polygonsController.CalcTouchedItem(position);
			// Matches the polygon hit against each dial sprite's Id.
			for (int i = _dials.Count - 1; i >= 0; i--)
			{
				Dial d = _dials[i];
				if (res == d.dial.Id)
				{
					d.StartRotateDisk(InputManager.Instance.PointerPosition);
					_activeDial = i;
					SoundPlay("dial_rotate_begin");
					break;
				}
			}
		}

		protected void OnPointerUp(Vector2 position)
		{
			if (_activeDial >= 0)
			{
				_dials[_activeDial].StopRotateDisk();
				_activeDial = -1;
				SoundPlay("dial_rotate_end");
			}
		}

		protected override void _onUpdate()
		{
			base._onUpdate();
			Vector2 mpos = InputManager.Instance.PointerPosition;
			if (_activeDial >= 0)
			{
				// Within deadZoneRadius of the first dial's center, the drag ends exactly as on a
				// pointer release.
				if ((mpos - _rotateCenter).magnitude > deadZoneRadius)
				{
					_dials[_activeDial].RotateDisk(InputManager.Instance.PointerPosition);
				}
				else
				{
					OnPointerUp(mpos);
				}
			}

			for (int i = _dials.Count - 1; i >= 0; i--)
			{
				// Every stopper is ticked, not just the active one's, because a released dial can
				// still be sounding during its snap tween.
				_dials[i].soundStopper.Update(Time.deltaTime, 1f);
			}
		}

		/// <summary>
		/// The dial number is ignored, and every dial is rechecked after each unforced snap.
		/// </summary>
		private void FinishRotateDisk(int n)
		{
			bool validate = true;
			int count = _dials.Count;
			for (int i = 0; i < count; i++)
			{
				if (_dials[i].dialValue != validCode[i])
				{
					validate = false;
					break;
				}
			}

			if (validate)
			{
				Unlock();
			}
		}

		private void Unlock()
		{
			// Set first so that OnPointerDown and _solve ignore further calls while the unlock
			// animation runs.
			_isUnlock = true;
			int count = _dials.Count;
			for (int i = 0; i < count; i++)
			{
				_dials[i].dial.Disabled = true;
				SceneItemSprite shadow = (SceneItemSprite) GetItem("shadow" + (i + 1));
				shadow.Active = false;
			}

			Vector2 toPos = _lockBase.Position - new Vector2(0f, 0.08f * _lockBase.Size.y);

			LTDescr lt = LeanTween.value(_lockBase.GameObject, x => { _lockBase.Position = x; }, _lockBase.Position,
				toPos, 0.1f);
			// The rotation begins only after the base finishes sliding down.
			AnimationHandler.RegisterEx(lt, RotateLock);
			SoundPlay("unlock");
		}

		private void RotateLock(int id, bool forced)
		{
			// A cancelled tween breaks the chain, so the puzzle is not reported solved.
			if (forced)
			{
				return;
			}

			// The tweened value is elapsed seconds, from 0 to unlockTime, and UnlockAngle turns it
			// into an angle.
			LTDescr lt = LeanTween.value(_lockBase.GameObject, x => { _lockBase.SetAngle(_unlockRotateCenter, UnlockAngle(x)); }, 0f,
				unlockTime, unlockTime);
			AnimationHandler.RegisterEx(lt, OnPuzzleWin);
		}

		private void OnPuzzleWin(int id, bool forced)
		{
			if (forced)
			{
				return;
			}

			LuaHelper.CallFunction("extern_OnPuzzleSolved");
		}

		/// <summary>
		/// Normalizes the timer to [0, 1] and finds the segment whose end time is the first one at
		/// or above it. It then blends the two angles with smoothstep weight 3x^2 - 2x^3. At 0.2,
		/// segment 0 gives x 0.5, weight 0.5, angle 25. At 1, the scan stops at the last segment
		/// with x 1, giving 32.5, so the index never runs past the table.
		/// </summary>
		float UnlockAngle(float timer)
		{
			float norm = Mathf.Clamp01(timer / unlockTime);
			int i = 0;
			while (norm > _at[i + 1, 0])
			{
				i++;
			}

			float x = (norm - _at[i, 0]) / (_at[i + 1, 0] - _at[i, 0]);
			float v1 = 3 * x * x;
			float v2 = 2 * x * x * x;
			return _at[i, 1] * (v2 - v1 + 1) +
			       _at[i + 1, 1] * (v1 - v2);
		}

		protected override void _solve()
		{
			if (_isUnlock)
			{
				return;
			}

			// The forced stop skips the snap tween and the finish event, so the dial values are
			// set directly below.
			if (_activeDial >= 0)
			{
				_dials[_activeDial].StopRotateDisk(true);
				_activeDial = -1;
			}

			int count = _dials.Count;
			for (int i = 0; i < count; i++)
			{
				// ResetDial raises no FinishRotateDiskEvent, so Unlock is called explicitly
				// afterwards.
				_dials[i].ResetDial(validCode[i]);
			}

			Unlock();
		}
	}
}
