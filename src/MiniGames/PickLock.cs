/*
 * Runs the lock-picking puzzle: seven pins toggle between down and up, and clicking one moves the
 * hairpin under it and switches that pin together with the pins it is wired to. Each Pin plays its
 * up or down animation and flips IsUp only when that animation ends, so the per-frame update opens
 * the lock once no pin is animating and all are up. _activePin blocks further clicks until the
 * hairpin's move-and-rotate sequence finishes, and a solve request made during that sequence waits
 * in _solveMode until the update can run it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Game.Scene;
using ObleNia;
using ObleNia.Scene.SceneItems;
using ObleNia.Scene.SceneItems.Animation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace MiniGames
{
	/// <summary>
	/// Мини-игра: вскрытие замка при помощи шпильки.
	/// </summary>
	public class PickLock : GameLocation
	{
		#region Данные
		
		private class Pin
		{
			public int Id { get; set; }
			
			public Pin[] AffectedPins { get; set; }
			
			public ISceneItem Mask { get; set; }
			
			public ISceneItemAnimation AnimationUp { get; set; }
			
			public ISceneItemAnimation AnimationDown { get; set; }
			
			public bool IsUp { get; set; }
			
			public override string ToString()
			{
				StringBuilder sb = new StringBuilder();
				
				if (CurrentAnimation != null)
				{
					sb.Append("pin_" + Id);
				}
				// Lists the wired pins after an arrow; the pin's own id is written only when it
				// has an animation to play.
				if (AffectedPins != null && AffectedPins.Length > 0)
				{
					sb.Append(" -> ");
					foreach (Pin pin in AffectedPins)
					{
						if (AffectedPins[0] != pin)
						{
							sb.Append(", ");
						}
						sb.Append("pin_" + pin.Id);
					}
				}
				return sb.ToString();
			}
			
			private UnityAction _onStopAnimationHandle;

			public void Init()
			{
				AnimationUp.Active = true;
				AnimationDown.Active = false;
			}
			
			/// <summary>
			/// The animation to play next: the down one while the pin is up, the up one otherwise.
			/// </summary>
			public ISceneItemAnimation CurrentAnimation
			{
				get { return IsUp ? AnimationDown : AnimationUp; }
			}

			public void Switch()
			{
				CurrentAnimation.Play();
				if (_onStopAnimationHandle == null)
				{
					// The end handler is created once and removes itself after each run, so
					// repeated switches never stack listeners; on end it hides the finished
					// animation, flips IsUp, then rewinds and shows the other animation, which
					// becomes the next one to play.
					_onStopAnimationHandle =
						() =>
						{
							CurrentAnimation.Active = false;
							CurrentAnimation.OnAnimationEndHandler.RemoveListener(_onStopAnimationHandle);
							IsUp = !IsUp;
							CurrentAnimation.Restart();
							CurrentAnimation.Active = true;
						};
				}
				CurrentAnimation.OnAnimationEndHandler.AddListener(_onStopAnimationHandle);
			}
		}
		
		public int hairpinTipOffsetToPinCenter;
		public float hairpinMoveTime;
		public float hairpinRotateTime;
		public float hairpinRotateAngle;
		
		private List<Pin> _pins;
		private Pin _activePin;
		private ISceneItem _hairspinItem;
		private bool _puzzleWin;
		private bool _solveMode;
		
		#endregion
		
		#region Базовые методы

		protected override void _onInit()
		{
			base._onInit();
			_hairspinItem = GetItem("hairpin");
			BuildPins();
		}
		
		protected override void _resetState()
		{
			base._resetState();
			BuildPins();
		}
		
		protected override void _solve()
		{
			if (_activePin != null)
			{
				_solveMode = true;
			}
			else
			{
				foreach (Pin pin in _pins)
				{
					// Raises each down pin on its own, without touching its wired pins, then opens
					// the lock at once.
					if (pin.IsUp) 
						continue;
					pin.Switch();
				}
				OpenLock();
			}
		}
		
		#endregion
		
		// Обработка клика по предмету
		protected override bool OnClickItem(ISceneItem item)
		{
			// Only one pin can be worked at a time, and none after a win or while a solve is
			// pending.
			if (_activePin != null || _puzzleWin || _solveMode)
				return false;
			
			Pin pin = _pins.Find(x => x.Mask == item);
			if (pin != null)
			{
				AnimateHairPick(pin);
				_activePin = pin;
				return true;
			}
			return false;
		}
		
		protected override void _onUpdate()
		{
			base._onUpdate();
			if (_activePin == null && !_puzzleWin)
			{
				if (_solveMode)
				{
					// A solve postponed during a pin move runs here once the hairpin sequence
					// clears _activePin.
					_solve();
				}
				else
				{
					// The lock opens only when every pin is up and none is still animating,
					// because IsUp changes only at the end of an animation.
					Pin pin = _pins.Find(x => x.CurrentAnimation.IsPlaying() || !x.IsUp);
					if (pin == null)
					{
						OpenLock();
					}
				}
			}
		}

		// открывает замок
		private void OpenLock()
		{
			SoundPlay("lock_open");
			AnimationHandler.RegisterEx(
				LeanTween.value(_hairspinItem.GameObject, 
					angle => { _hairspinItem.SetAngleSelf(Utils.vector2Half, angle); }, 
					_hairspinItem.Angle, 0, hairpinMoveTime));
			// Slides the hairpin to x equal to minus its own width over a fixed one-second tween
			// while it rotates back to zero.
			AnimationHandler.RegisterEx(
				LeanTween.value(_hairspinItem.GameObject, 
					x =>
					{
						Vector2 pos = _hairspinItem.Position;
						pos.x = x;
						_hairspinItem.Position = pos;
					}, 
					_hairspinItem.Position.x, -_hairspinItem.Size.x, 1));
			LuaHelper.CallFunction("extern_OnPuzzleSolved");
			_puzzleWin = true;
		}
		
		// запускает анимацию шпильки для определенного штыря
		private void AnimateHairPick(Pin pin)
		{
			Vector2 pos = pin.CurrentAnimation.Position;
			// Target x from the pin's centre, the tip offset and the hairpin width: a pin at x 200
			// and 40 wide, offset 10 and a 300-wide hairpin give 200 + 20 + 10 - 300 = -70.
			float destionationX = pos.x + pin.CurrentAnimation.Size.x / 2 + hairpinTipOffsetToPinCenter - _hairspinItem.Size.x;
			AnimationHandler.RegisterEx(
				LeanTween.value(_hairspinItem.GameObject, 
					angle => { _hairspinItem.SetAngleSelf(Utils.vector2Half, angle); }, 
					_hairspinItem.Angle,  pin.IsUp ? hairpinRotateAngle : 0, hairpinMoveTime));
			
			// When the whole-number parts of the current and target x already match, the move
			// takes zero time and the completion step runs straight away.
			AnimationHandler.RegisterEx(
				LeanTween.value(_hairspinItem.GameObject, 
					x =>
					{
						Vector2 curPos = _hairspinItem.Position;
						curPos.x = x;
						_hairspinItem.Position = curPos;
					}, 
					_hairspinItem.Position.x, destionationX, 
					(int)destionationX == (int)_hairspinItem.Position.x ? 0 : hairpinMoveTime),
				(id, forced) =>
				{
					// IsUp has not flipped yet at this point, so the return rotation goes the
					// opposite way to the approach rotation; _activePin clears only when that
					// rotation ends.
					SwitchPin(pin);
					SoundPlay("pin_toggle");
					AnimationHandler.RegisterEx(
						LeanTween.value(_hairspinItem.GameObject, 
							angle => { _hairspinItem.SetAngleSelf(Utils.vector2Half, angle); }, 
							_hairspinItem.Angle, pin.IsUp ? 0 : hairpinRotateAngle, hairpinRotateTime),
						(id2, forced2) => { _activePin = null; });
				});
		}
		
		// меняет состояние штыря
		private void SwitchPin(Pin pin)
		{
			pin.Switch();
			// Null entries in AffectedPins are skipped.
			foreach (Pin affectedPin in pin.AffectedPins)
			{
				if (affectedPin != null)
				{
					affectedPin.Switch();
				}
			}
		}
		
		// генерирует штыри
		private void BuildPins()
		{
			// Resetting rebuilds every pin, so each starts down with its up animation shown.
			_puzzleWin = false;
			_solveMode = false;
			// Row i lists the 1-based ids of the pins wired to pin i+1: clicking pin 1 switches
			// pins 1, 2 and 4.
			int[][] pinsList =
			{
				new[] {2, 4},
				new[] {5, 7},
				new[] {1, 2},
				new[] {3, 6},
				new[] {1, 7},
				new[] {3, 5},
				new[] {3, 6}
			};

			_pins = new List<Pin>(pinsList.Length);
			for (int i = 0, len = pinsList.Length; i < len; i++)
			{
				ISceneItem mask = GetItem("#p_pin" + (i + 1));
				ISceneItem animUp = GetItem(string.Format("@pin{0}_up", i + 1));
				ISceneItem animDown = GetItem(string.Format("@pin{0}_dn", i + 1));
				_pins.Add(new Pin
				{
					Id = i + 1,
					Mask = mask,
					AnimationUp = animUp as ISceneItemAnimation,
					AnimationDown = animDown as ISceneItemAnimation
				});
			}

			// Wiring is done in a second pass because a pin can refer to pins created after it.
			for (int i = 0, len = pinsList.Length; i < len; i++)
			{
				_pins[i].AffectedPins = new Pin[pinsList[i].Length];
				for (int j = 0, len2 = pinsList[i].Length; j < len2; j++)
				{
					_pins[i].AffectedPins[j] = _pins[pinsList[i][j] - 1];
				}
				_pins[i].Init();
			}
		}
	}
}
