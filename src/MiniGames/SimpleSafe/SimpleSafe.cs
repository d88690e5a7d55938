/*
 * Runs a combination-dial puzzle: a press inside the disk mask polygon turns the disk after the
 * pointer each frame, release stops it, and the disk's finish event reports the chosen number. A
 * number matching the current code digit lights that digit and advances; a miss leaves progress
 * unchanged. After every digit matches, the mask is disabled and timeUnlock seconds elapse in the
 * update loop before the solved script function runs.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using ObleNia.Scene;
using ObleNia.InputSystem;

using Game.Scene;
using ObleNia.Audio;

using ObleNia.Scene.SceneItems;

namespace MiniGames.SimpleSafe
{
	public class SimpleSafe: GameLocation
	{
		//Цифры кода сейфа.
		public List<int> codeNumbers;
	
		//Шаг поворота диска в градусах.
		public float diskStep;
	
		//Угловая скорость поворота диска.
		public float diskSpeedRotate;

		//Время ожидания в секундах.
		public float timeUnlock;
		public float timeWaiting, timeAppearance, timeMovement, timeRotate;

	
		private Disk _disk;
		private SceneItemMask _diskMask;
	
		private List<Turn> _turns;
	
		private SafeHelp _safeHelp;
	
		private int _curTurn;
	
		private bool _diskIsRotate;
		/// <summary>
		/// Set on release and cleared by FinishRotateDisk; while set, a new press is ignored, so
		/// the disk cannot be grabbed before its result is reported.
		/// </summary>
		private bool _diskIsRotateEnd;
	
		private float _timeUnlockDt;
		private bool _isUnlock;
	
		private PolygonsController _polygonsController;


		protected override void _onInit()
		{
			base._onInit();
		
			_diskMask = (SceneItemMask) GetItem("#m_disk");
		
			_disk = new Disk((SceneItemSprite) GetItem("disc_base"), (SceneItemSprite) GetItem("disc_numbers"),
				                diskStep, diskSpeedRotate, this, "pwbc_changenum");
		
			_disk.FinishRotateDiskEvent += FinishRotateDisk;

			SceneItemRect pointRotateItem = (SceneItemRect)GetItem("#m_point_rotate");
			// Centre of the rotation marker rect; for Position (100, 200) and Size (40, 20) this
			// is (120, 210).
			Vector2 centerRotate = pointRotateItem.Position + pointRotateItem.Size * 0.5f;
		
			_safeHelp = new SafeHelp((SceneItemSprite) GetItem("finger1"), (SceneItemSprite) GetItem("finger2"), 
				                        timeWaiting, timeAppearance, timeMovement, timeRotate, _disk.centerRotate, centerRotate);
		
			//Создание цыфрового кода сейфа.
			int n = codeNumbers.Count;
		
			_turns = new List<Turn>(n);
		
			for (int i = 0; i < n; i++)
			{
				// Sprites are looked up as code_ok1, code_ok2 and so on, one per code digit, so
				// the scene needs as many as codeNumbers has entries.
				SceneItemSprite codeOk = (SceneItemSprite) GetItem("code_ok" + (i+1));
			
				_turns.Add(new Turn(codeNumbers[i], codeOk));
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
			_disk.ResetDisk();
		
			for (int i = _turns.Count-1; i >= 0; i--)
			{
				_turns[i].ResetTurn();
			}
		
			_safeHelp.ResetSafeHelp();

			_curTurn = 0;

			_diskIsRotate = false;
			_diskIsRotateEnd = false;

			_timeUnlockDt = 0f;
			_isUnlock = false;
		}

		protected override void _onActivate()
		{
			base._onActivate();

			InputManager.Events.OnPointerDownEvent.AddListener(OnPointerDown);
			InputManager.Events.OnPointerUpEvent.AddListener(OnPointerUp);

			// The disk and hint receive the location's animation handler here on every activation,
			// before the hint is first shown.
			_disk.InitDiskAnimationHandler(AnimationHandler);
			_safeHelp.InitSafeHelpAnimationHandler(AnimationHandler);

			_safeHelp.Show();
		}

		protected override void _onDeactivate()
		{
			base._onDeactivate();

			InputManager.Events.OnPointerDownEvent.RemoveListener(OnPointerDown);
			InputManager.Events.OnPointerUpEvent.RemoveListener(OnPointerUp);
		}
	
		protected override void _onFocusLost()
		{
			base._onFocusLost();
		
			StopRotate();
		}
	
		protected override void _onFocus()
		{
			base._onFocus();

			// The mask is disabled once the code is solved, so the hint only returns while the
			// puzzle is still open.
			if (_diskMask.Active)
			{
				_safeHelp.Show();
			}
		}
	
		//Проверяем нажали на диск или нет, если нажали то начать его крутить.
		protected void OnPointerDown(Vector2 position)
		{
			if (_diskMask.Active && _polygonsController.IsIntersectWithTouch(position, _diskMask.Id) && !_diskIsRotateEnd)
			{
				_diskIsRotate = true;
			
				_disk.StartRotateDisk(InputManager.Instance.PointerPosition);
			
				_safeHelp.Hide();
			}
		}
	
		//Проверяем отжали диск или нет, если отжали то перестать его крутить.
		protected void OnPointerUp(Vector2 position)
		{
			if (_diskIsRotate)
			{
				_diskIsRotate = false;
				_diskIsRotateEnd = true;
			
				_disk.StopRotateDisk(false);

				_safeHelp.Show();
			}
		}
	
		protected override bool OnClickItem(ISceneItem item)
		{
			if (base.OnClickItem(item))
			{
				return true;
			}
		
			// A click on the disk restarts the hint animation; false is returned so the click is
			// not reported as handled.
			if (string.Equals(item.Name, _diskMask.Name, StringComparison.OrdinalIgnoreCase))
			{
				_safeHelp.Cancel();
				_safeHelp.Show();
			}
		
			return false;
		}

		protected override void _onUpdate()
		{
			base._onUpdate();

			//Если нажали на на диск то крутим его.
			if (_diskIsRotate)
			{
				_disk.RotateDisk(InputManager.Instance.PointerPosition);
			}

			// The sound stopper is advanced every frame, whether or not the disk is turning.
			_disk.soundStopper.Update(Time.deltaTime, 1);

			//По истечению времени загадка считается решённой.
			if (_isUnlock)
			{
				_timeUnlockDt += Time.deltaTime;

				if (_timeUnlockDt >= timeUnlock)
				{
					// OnPuzzleWin clears _isUnlock, so the solved call happens once per unlock.
					OnPuzzleWin();
				}
			}
		}
		#region Загадка
	
		//Вызывается после того как закончился поворот диска.
		private void FinishRotateDisk(int n)
		{
			//Хак с кнопок мыши 1.
			_diskIsRotateEnd = false;
		
			SoundPlay("pwbc_goodnum");
			//Если угадали подходящую цифру то покзываем символ случившегося в сейфе и переходим к следующему.
			if (n == _turns[_curTurn].number)
			{
				_turns[_curTurn].ShowSymbol();
				_curTurn++;
			
				SoundPlay("pwbc_unlock");
			}
		
			//Если уже все цифры кода были верно угаданы то сейф открывается.
			if(_curTurn == _turns.Count)
			{
				_isUnlock = true;
			
				_diskMask.Active = false;
			
				_safeHelp.Cancel();
			}
		}
	
		private void OnPuzzleWin()
		{
			_isUnlock = false;

			_disk.soundStopper.StopImmediately();
		
			LuaHelper.CallFunction("extern_OnPuzzleSolved");
		}
	
		protected override void _solve()
		{
			StopRotate();
		}
	
		/// <summary>
		/// Unlike OnPointerUp, this does not set _diskIsRotateEnd, so stopping here does not block
		/// the next press.
		/// </summary>
		private void StopRotate()
		{
			if (_diskMask.Active)
			{
				if (_diskIsRotate)
				{
					_disk.StopRotateDisk(true);
					_diskIsRotate = false;
				}

				_safeHelp.Cancel();

				_disk.soundStopper.StopImmediately();
			}
		}
	
		#endregion
	}
}
