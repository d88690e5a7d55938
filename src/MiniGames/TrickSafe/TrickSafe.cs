/*
 * Runs a safe-cracking puzzle. The player drags a letter disk, and each release that changed the
 * letter records it on the next indicator. A random entry from codes becomes a list of letter
 * indices. With the stethoscope placed, the correct letter gives a ring and a loud click, but it
 * only counts when reached turning opposite to the previous correct letter; the full code in order
 * wins. Pointer handlers are attached on activation and removed on deactivation, and _onUpdate
 * drives the drag and the disk sound each frame.
 */
using System.Collections.Generic;

using Game.Helpers;
using Game.Scene;
using ObleNia.Audio;
using ObleNia.InputSystem;
using ObleNia.Scene.SceneItems;

using UnityEngine;

namespace MiniGames.TrickSafe
{
	public class TrickSafe : GameLocation
	{
		public List<string> codes;
		public int lettersCount;
		public string letters;
		public int indicatorsCount;
		public float diskInitAngle;
		public float deadZoneRadius;
		public float indicatorRotateTime;
		public float stethoscopeShowTime;
		public float signalZoom;
		public float signalZoomTime;
		public float muteVolumeMusic;
		public float muteVolumeDiskRotate;
		public float muteVolumeClick;

		private DiscSafe _disk;
		private SceneItemMask _diskMask;
		/// <summary>
		/// Target code as indices into letters; _code holds the entered letters in the same form.
		/// </summary>
		private List<int> _rightCode;
		private List<int> _code;
		/// <summary>
		/// The disk's direction must differ from this value for a correct letter to count; it is 0
		/// until the first correct letter is met.
		/// </summary>
		private int _direction;
		private Stethoscope _stethoscope;
		private List<Indicator> _indicators;
		private bool _letterIsChange;
		private PolygonsController _polygonsController;


		protected override void _onInit()
		{
			base._onInit();

			_diskMask = GetItem<SceneItemMask>("#m_disk");

			_disk = new DiscSafe(
				GetItem<SceneItemSprite>("disk"),
				lettersCount,
				deadZoneRadius,
				diskInitAngle,
				this,
				"rotate_disk");

			_disk.ChangeDiskValueEvent += ChangeDiskValue;

			_stethoscope = new Stethoscope(
				GetItem<SceneItemSprite>("stethoscope"),
				GetItem<SceneItemSprite>("#s_stethoscope"),
				GetItem<SceneItemSprite>("#s2_stethoscope"),
				GetItem<SceneItemSprite>("signal"),
				stethoscopeShowTime,
				signalZoom,
				signalZoomTime,
				Size);

			_indicators = new List<Indicator>(indicatorsCount);
			// Offsets are measured once from the first indicator's letters and reused for every
			// indicator; from the second indicator on, letter sprite names carry the indicator
			// number as a suffix.
			var offsets = new List<Vector2>(lettersCount);
			for (var i = 1; i <= indicatorsCount; i++)
			{
				var indicatorItem = GetItem<SceneItemAnimation>(string.Concat("@indicator", i));

				var lettersTmp = new List<SceneItemSprite>(lettersCount);
				for (var j = 0; j < lettersCount; j++)
				{
					var letter = GetItem<SceneItemSprite>(letters[j] + (i <= 1 ? string.Empty : i.ToString()));
					lettersTmp.Add(letter);
					if (i == 1)
					{
						offsets.Add(letter.Position - indicatorItem.Position);
					}
				}

				_indicators.Add(new Indicator(indicatorItem, GetItem<SceneItemAnimation>(string.Concat("@indicator", i, "l")),
					indicatorRotateTime, lettersTmp, offsets));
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
			MakeSafeCode();

			_disk.ResetDiscSafe();
			_stethoscope.ResetStethoscope();
			for (var i = 0; i < indicatorsCount; i++)
			{
				_indicators[i].ResetIndicator();
			}

			_letterIsChange = false;
		}

		#region Activation/Deactivation/Pause

		protected override void _onActivate()
		{
			base._onActivate();

			InputManager.Events.OnPointerDownEvent.AddListener(OnPointerDown);
			InputManager.Events.OnPointerUpEvent.AddListener(OnPointerUp);

			_stethoscope.InitStethoscopeAnimationHandler(AnimationHandler);
			Indicator.InitIndicatorsAnimationHandler(AnimationHandler);
		}


		protected override void _onDeactivate()
		{
			base._onDeactivate();

			InputManager.Events.OnPointerDownEvent.RemoveListener(OnPointerDown);
			InputManager.Events.OnPointerUpEvent.RemoveListener(OnPointerUp);
		}

		#endregion

		#region Handling input

		protected void OnPointerDown(Vector2 position)
		{
			if (_polygonsController.IsIntersectWithTouch(position, _diskMask.Id))
			{
				_disk.StartRotateDisk(InputManager.Instance.PointerPosition);

				if (!_stethoscope.StethoscopeIsSet() && _code.Count == 0)
				{
					PopupConversation.Start("NoStethoscope", LuaHelper);
				}
			}
		}


		protected void OnPointerUp(Vector2 position)
		{
			if (_disk.diskIsRotate)
			{
				_disk.StopRotateDisk();

				// Only a drag that changed the disk value adds a letter, which is placed on the
				// indicator matching its position in the code.
				if (_letterIsChange)
				{
					_code.Add(_disk.diskValue);
					var lastLetter = _code.Count - 1;
					_indicators[lastLetter].ShowLetter(_code[lastLetter]);
					SoundPlay("rotate_indicator");

					if (_stethoscope.StethoscopeIsSet())
					{
						// Example: if the first correct letter is reached turning with direction
						// +1, ChangeDiskValue sets _direction to -1. Here -1 differs from +1, so
						// the letter is accepted and _direction flips to +1. The next letter then
						// only counts when reached with direction -1.
						if (_code[lastLetter] == _rightCode[lastLetter] && _direction != _disk.direction)
						{
							_direction *= -1;

							if (lastLetter == 0)
							{
								PopupConversation.Start("FirstLetter", LuaHelper);
							}
							else if (lastLetter == _rightCode.Count - 1)
							{
								OnPuzzleWin();
							}
						}
						else
						{
							PopupConversation.Start("WrongLetter", LuaHelper, ResetCode, true);
						}
					}
					else if (lastLetter == _rightCode.Count - 1)
					{
						// Without the stethoscope no single letter is checked; the attempt is
						// rejected once the number of entered letters reaches the code length.
						PopupConversation.Start("WrongCode", LuaHelper, ResetCode, true);
					}
				}

				_letterIsChange = false;
			}
		}


		protected override bool OnClickWithItemOnCursor()
		{
			if (ItemOnCursor.NameEquals("STETHOSCOPE"))
			{
				inventory.Remove(ItemOnCursor.Name);

				if (ItemOnCursor.IsQuestItem)
				{
					GameCursor.RemoveItem();
				}

				// Placing the stethoscope clears any letters already entered, so checking starts
				// from the first letter.
				ResetCode();
				_stethoscope.SetStethoscope();
				SoundPlay("set_stethoscope");
				PopupConversation.Start("Listen", LuaHelper);

				if (MusicPlayer.Instance.IsPlaying())
				{
					MusicPlayer.Instance.SetMute(true, muteVolumeMusic);
				}

				return true;
			}

			return base.OnClickWithItemOnCursor();
		}

		#endregion

		#region Game code

		protected override void _onUpdate()
		{
			base._onUpdate();

			if (_disk.diskIsRotate)
			{
				_disk.RotateDisk(InputManager.Instance.PointerPosition);
			}

			// The disk sound plays at muteVolumeDiskRotate while the stethoscope is placed, and at
			// full volume otherwise.
			_disk.soundStopper.Update(Time.deltaTime,
				_stethoscope.StethoscopeIsSet() ? muteVolumeDiskRotate : 1f);
		}


		private void MakeSafeCode()
		{
			var ind = Random.Range(0, codes.Count);
			var rightCodeStr = codes[ind];
			var sz = rightCodeStr.Length;
			_rightCode = new List<int>(sz);
			for (var i = 0; i < sz; i++)
			{
				// Example: letters ABCD and code DAB give [3, 0, 1]; a character missing from
				// letters gives -1.
				_rightCode.Add(letters.IndexOf(rightCodeStr[i]));
			}

			_code = new List<int>(sz);
			_direction = 0;
		}


		private void ResetCode(string commentId)
		{
			// Popup callback: only these two comment ids clear the entered code.
			if (commentId.Equals("WrongCode_Rhianna") || commentId.Equals("WrongLetter_Alex"))
			{
				ResetCode();
			}
		}


		private void ResetCode()
		{
			var sz = _code.Count;
			if (sz > 0)
			{
				SoundPlay("rotate_indicator");
			}

			for (var i = 0; i < sz; i++)
			{
				_indicators[i].HideLetter();
			}

			_code.Clear();
			_direction = 0;
		}


		private void ChangeDiskValue()
		{
			_letterIsChange = true;

			if (_stethoscope.StethoscopeIsSet())
			{
				if (_disk.diskValue == _rightCode[_code.Count])
				{
					// The first correct letter accepts whichever way the disk turns, because
					// _direction is fixed to the opposite of the current direction.
					if (_direction == 0)
					{
						_direction = -_disk.direction;
					}

					if (_direction != _disk.direction)
					{
						// A correct letter turned the right way sends the ring and a full-volume
						// click; otherwise the click is muted to muteVolumeClick.
						_stethoscope.SendSignal();
						SoundPlay("click");
					}
					else
					{
						SoundPlay("click", muteVolumeClick);
					}
				}
				else
				{
					SoundPlay("click", muteVolumeClick);
				}
			}
		}

		#endregion		

		#region Finish

		private void OnPuzzleWin()
		{
			FinishPuzzle();
			LuaHelper.CallFunction("extern_OnPuzzleSolved");
		}


		/// <summary>
		/// Finishes without calling the Lua solved hook that OnPuzzleWin calls.
		/// </summary>
		protected override void _solve()
		{
			FinishPuzzle();
		}


		private void FinishPuzzle()
		{
			if (IsItemOnCursor() && ItemOnCursor.IsQuestItem)
			{
				GameCursor.RemoveItem();
			}
			// Deactivates the disk mask that OnPointerDown tests touches against, and cuts the
			// disk sound at once.
			_diskMask.Active = false;
			_disk.soundStopper.StopImmediately();
		}

		#endregion
	}
}
