/*
 * Runs a puzzle built from the ColorPath components on the same object: a clicked item is offered
 * to each path, and the first path that accepts it starts a rotation. _items holds the items
 * mid-rotation by id, so they can't be clicked again until OnEndRotation removes them. When every
 * path is complete after a rotation, MovePanel fades a light in and then slides the gratings away.
 * MoveBack, called from outside, slides the back light and background and then reports the win to
 * Lua.
 */
using System.Collections.Generic;
using Game.Scene;
using ObleNia.Scene.SceneItems;
using MiniGames.WoodenSafe;
using UnityEngine;

namespace MiniGames.FuseBox
{
	public class FuseBox : GameLocation
	{
		public SceneItemSprite lightOn;
		public SceneItemSprite holderGrating;
		public SceneItemSprite grating1;
		public SceneItemSprite grating2;
		public SceneItemSprite backLight;

		private Dictionary<int, ISceneItem> _items;
		/// <summary>
		/// Filled in _onActivate, so InitPuzzle relies on activation having run.
		/// </summary>
		private ColorPath[] _colorPaths;
		private bool _winPuzzle;

		protected override void _onInit()
		{
			base._onInit();

			_items = new Dictionary<int, ISceneItem>(256);
		}

		protected override void _resetState()
		{
			base._resetState();
			InitPuzzle();
		}

		private void InitPuzzle()
		{
			lightOn.Active = false;
			holderGrating.Active = false;
			grating1.Active = false;
			grating2.Active = false;
			backLight.Active = false;

			for (var i = 0; i < _colorPaths.Length; i++)
			{
				_colorPaths[i].Init(this, i, "@c_{0}", 0.125f);
			}

			_winPuzzle = false;
		}

		protected override void _onActivate()
		{
			base._onActivate();
			// The ColorPath events are static, so this location subscribes on activation and
			// unsubscribes on deactivation to stop receiving them while inactive.
			ColorPath.LightEvent += OnLightEvent;
			ColorPath.ChangeItemEvent += OnChangeItemEvent;

			_colorPaths = GetComponents<ColorPath>();

			InitPuzzle();
		}

		protected override void _onDeactivate()
		{
			ColorPath.ChangeItemEvent -= OnChangeItemEvent;
			ColorPath.LightEvent -= OnLightEvent;

			base._onDeactivate();
		}

		protected override bool OnClickItem(ISceneItem item)
		{
			if (base.OnClickItem(item))
				return true;

			// Clicks are ignored after the win and on items that are still rotating.
			if (_winPuzzle || _items.ContainsKey(item.Id))
				return false;

			for (var i = 0; i < _colorPaths.Length; i++)
			{
				if (_colorPaths[i].Click(item.Id, OnEndRotation))
				{
					_items.Add(item.Id, item);
					SoundPlay("rotate");
					return true;
				}
			}
			return false;
		}

		private void OnEndRotation(int id)
		{
			if (_items.TryGetValue(id, out var item))
			{
				_items.Remove(id);

				var count = 0;
				for (var i = 0; i < _colorPaths.Length; i++)
				{
					var currentLightDot = _colorPaths[i].CheckLaunchSpark(id);
					// A spark sound plays with a 60% chance; the int overload of Random.Range
					// excludes its maximum, so the suffix is 1 to 4.
					if (currentLightDot != null 
						&& Random.Range(0f, 1f) < 0.6f)
					{
						SoundPlay("spark" + Random.Range(1, 5));
					}

					if (_colorPaths[i].IsCompleted)
					{
						count++;
					}
				}

				// The panel moves only once every path is complete, and the paths are made
				// inactive before it does.
				if (count != _colorPaths.Length)
					return;

				for (var i = 0; i < _colorPaths.Length; i++)
				{
					_colorPaths[i].Inactive();
				}

				MovePanel(0.7f, 1f);
			}
		}

		private void OnLightEvent(ColorPath sender, bool onOff)
		{
			if (onOff)
			{
				SoundPlay("lamp_on");
			}
		}

		private void OnChangeItemEvent(int id, float target, ISceneItem shadow)
		{
			// Only items mid-rotation are handled; the shadow is shown and raised first and the
			// item after it.
			if (!_items.TryGetValue(id, out var item))
				return;

			if (shadow != null)
			{
				shadow.Active = true;
				SetItemTopOrder(shadow);
			}

			SetItemTopOrder(item);
		}

		private void MovePanel(float lightTime, float moveTime)
		{
			// Set first, so further clicks and _solve do nothing while the animation runs.
			_winPuzzle = true;

			LuaHelper.CallFunction("extern_OnSetupTiles");
			SoundPlay("room_light_on");

			lightOn.Active = true;
			lightOn.Alpha = 0f;

			var lt = LeanTween.value(lightOn.GameObject, (x) => lightOn.Alpha = x, lightOn.Alpha, 1f, lightTime);
			AnimationHandler.RegisterEx(lt, lightOn, (item, forced) =>
			{
				if (forced)
					return;

				item.Alpha = 1f;
				item.Active = false;
				holderGrating.Active = true;
				grating1.Active = true;
				grating2.Active = true;
				backLight.Active = true;
				// The offset moves grating2 so that its y becomes its own height: at y 300 with
				// height 200 the delta is -100, giving a target y of 200. grating1 moves by the
				// same delta.
				var delta = new Vector2(0f, -grating2.Position.y + grating2.Size.y);

				var g1 = grating1.Position;
				var target1 = grating1.Position + delta;
				var g2 = grating2.Position;
				var target2 = grating2.Position + delta;

				var mt1 = LeanTween.value(grating1.GameObject, (x) => grating1.Position = x, g1, target1, moveTime);
				// Only this tween's completion snaps both gratings to their targets, hides them
				// and notifies Lua.
				AnimationHandler.RegisterEx(mt1, grating1, (grat, f) =>
				{
					if (f)
						return;

					grating2.Position = target2;
					grating2.Active = false;
					grating1.Position = target1;
					grating1.Active = false;
					LuaHelper.CallFunction("extern_OnMoveGrating");
				});

				var mt2 = LeanTween.value(grating1.GameObject, (x) => grating2.Position = x, g2, target2, moveTime);
				AnimationHandler.RegisterEx(mt2, grating1);
			});
		}

		public void MoveBack()
		{
			// The offset brings the back light's right edge to the location's width: with width
			// 1024, light x 100 and light width 300, it moves 624 to x 724. The background shifts
			// by the same amount.
			var delta = new Vector2(Size.x - backLight.Size.x - backLight.Position.x, 0f);

			var lt = LeanTween.value(backLight.GameObject, (x) => backLight.Position = x,
				backLight.Position, backLight.Position + delta, 0.6f);
			// The win is reported only when the back light's slide completes unforced.
			AnimationHandler.RegisterEx(lt, backLight, (item, forced) =>
			{
				if (forced)
					return;

				OnPuzzleWin();
			});

			var back = (SceneItemSprite) GetItem("background");
			var bt = LeanTween.value(back.GameObject, (x) => back.Position = x,
				back.Position, back.Position + delta, 0.6f);
			AnimationHandler.RegisterEx(bt, back);
		}

		private void OnPuzzleWin()
		{
			LuaHelper.CallFunction("extern_OnPuzzleSolved");
		}

		protected override void _solve()
		{
			// Solving after the win does nothing; otherwise every path is forced complete and the
			// usual win animation plays.
			if (_winPuzzle)
				return;

			for (var i = 0; i < _colorPaths.Length; i++)
			{
				_colorPaths[i].Cheat();
			}

			MovePanel(0.7f, 1f);
		}
	}
}
