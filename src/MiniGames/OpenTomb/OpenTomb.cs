/*
 * Runs a tomb puzzle in which the tiles "tile1".."tileN" must be pushed in the order of the
 * 1-based tile numbers in correctSequence. Tiles listed in invenoryTiles start hidden and are
 * placed from the inventory, and the third placement slides in the instruction sheet. A click
 * pushes a tile with scale, position and shadow tweens grouped under that tile. When the push
 * finishes, OnEndPush either advances the progress or pops the wrong tile along with every tile
 * pushed so far. Completing the sequence, or _solve, runs OnAllTilePush, which hides the tiles and
 * moves and tilts the panel before the win sound and the Lua solved call.
 */
using System.Collections.Generic;
using Game.Scene;
using ObleNia;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.OpenTomb
{
	public class OpenTomb : GameLocation
	{
		public List<int> correctSequence;
		public List<int> invenoryTiles;

		private List<SceneItemSprite> _tiles;
		private List<SceneItemSprite> _shadowTiles;

		private const string StrTile = "tile";

		private SceneItemSprite _panelWithTiles;
		private SceneItemSprite _instructions;
		private SceneItemSprite _nakl;

		private int _currentTile;
		private int _minigameStage;

		private float _ininstructionsTime;
		private float _pushTime;
		private float _pushZoom;
		private float _panelTime;
		private float _panelRotate;

		protected override void _onInit()
		{
			base._onInit();
			_panelWithTiles = (SceneItemSprite) GetItem("panel_with_tiles");
			_instructions = (SceneItemSprite) GetItem("#n_instructions");
			_nakl = (SceneItemSprite) GetItem("#n_nakl_panel");
			int n = correctSequence.Count;
			_tiles = new List<SceneItemSprite>(n);
			_shadowTiles = new List<SceneItemSprite>(n);
			for (int i = 1; i <= n; i++)
			{
				_tiles.Add((SceneItemSprite) GetItem(StrTile + i));
				// Shadows pair with tiles by list index.
				_shadowTiles.Add((SceneItemSprite) GetItem("#s2_tile" + i));
			}

			_ininstructionsTime = 0.3f;
			_pushTime = 0.2f;
			_pushZoom = 0.95f;
			_panelTime = 1.5f;
			_panelRotate = -6f;

			InitPuzzle();
		}

		protected override void _resetState()
		{
			base._resetState();
			InitPuzzle();
		}

		private void InitPuzzle()
		{
			_panelWithTiles.Active = false;
			_instructions.Active = false;
			int n = _tiles.Count;
			for (int i = 0; i < n; i++)
			{
				// invenoryTiles holds 1-based tile numbers.
				if (invenoryTiles.Contains(i + 1))
				{
					_tiles[i].Active = false;
				}

				_shadowTiles[i].Alpha = 0f;
			}

			// _currentTile counts the correct pushes, as an index into correctSequence.
			// _minigameStage counts the tiles placed from the inventory.
			_currentTile = 0;
			_minigameStage = 0;
		}

		protected override bool OnClickItem(ISceneItem item)
		{
			if (base.OnClickItem(item))
			{
				return true;
			}

			// While any tile's tween group is running, clicks on all tiles are refused, so pushes
			// and pops never overlap.
			for (int i = _tiles.Count - 1; i >= 0; i--)
			{
				if (AnimationHandler.IsGroupExists(_tiles[i]))
				{
					return false;
				}
			}

			for (int i = _tiles.Count - 1; i >= 0; i--)
			{
				if (string.Equals(item.Name, _tiles[i].Name, System.StringComparison.OrdinalIgnoreCase))
				{
					PushTile(i);
					return true;
				}
			}

			return false;
		}

		protected override bool OnClickWithItemOnCursor()
		{
			// Only cursor items whose names start with "tile" are handled here; any other item
			// goes to the base class.
			if (ItemOnCursor.Name.StartsWith(StrTile, System.StringComparison.OrdinalIgnoreCase))
			{
				for (int i = _tiles.Count - 1; i >= 0; i--)
				{
					if (ItemOnCursor.NameEquals(_tiles[i].Name))
					{
						_tiles[i].Active = true;
						break;
					}
				}

				// A quest item is also taken off the cursor.
				inventory.Remove(ItemOnCursor.Name);
				if (ItemOnCursor.IsQuestItem)
				{
					GameCursor.RemoveItem();
				}

				SoundPlay("tile_insert");

				_minigameStage++;

				// Fires only on exactly the third placement. The sheet jumps down by its height
				// and then slides back up to its layout spot.
				if (_minigameStage == 3)
				{
					Vector2 position = _instructions.Position;
					_instructions.Position += new Vector2(0f, _instructions.Size.y);
					_instructions.Active = true;

					LTDescr lt = LeanTween.value(_instructions.GameObject, x => { _instructions.Position = x; },
						_instructions.Position, position, _ininstructionsTime);
					AnimationHandler.RegisterEx(lt);
					SoundPlay("paper_show");
				}

				return true;
			}

			return base.OnClickWithItemOnCursor();
		}

		private void OnPuzzleWin()
		{
			SoundPlay("choir");
			LuaHelper.CallFunction("extern_OnPuzzleSolved");
		}

		protected override void _solve()
		{
			if (IsItemOnCursor() && ItemOnCursor.IsQuestItem)
			{
				GameCursor.RemoveItem();
			}

			// An active panel means OnAllTilePush has already run.
			if (_panelWithTiles.Active)
			{
				return;
			}

			OnAllTilePush();
		}

		private void PushTile(int n)
		{
			SceneItemSprite tile = _tiles[n];
			SceneItemSprite shadow = _shadowTiles[n];
			// Only a completed pop re-enables the tile, so a correctly pushed tile stays
			// unclickable.
			tile.Disabled = true;
			LTDescr lt1 = LeanTween.value(tile.GameObject, x => { tile.Scale = x; }, tile.Scale,
				_pushZoom * Vector2.one,
				_pushTime);
			// Keeps the tile centered while it shrinks: a 100-wide tile at zoom 0.95 shifts by 100
			// * 0.05 * 0.5 = 2.5.
			Vector2 position = tile.Position + tile.Size * (1f - _pushZoom) * 0.5f;
			LTDescr lt2 = LeanTween.value(tile.GameObject, x => { tile.Position = x; }, tile.Position,
				position, _pushTime);

			LTDescr lt3 = LeanTween.value(shadow.GameObject, x => { shadow.Alpha = x; }, shadow.Alpha, 1f, _pushTime);

			// The three tweens share the tile's group and duration, but only the scale tween
			// carries the completion callback.
			AnimationHandler.RegisterEx(lt1, tile, (group, forced) =>
			{
				if (!forced)
				{
					OnEndPush(n);
				}
			});
			AnimationHandler.RegisterEx(lt2, tile);
			AnimationHandler.RegisterEx(lt3, tile);

			SoundPlay("tile_push");
		}

		private void OnEndPush(int n)
		{
			// correctSequence is 1-based and n is 0-based. With the sequence [3, 1, 2], the first
			// push must be index 2.
			if (n == correctSequence[_currentTile] - 1)
			{
				_currentTile++;
				if (_currentTile == correctSequence.Count)
				{
					OnAllTilePush();
				}
			}
			else
			{
				// A wrong push pops that tile and every tile already pushed, and progress restarts
				// from zero.
				PopTile(n);

				for (int i = 0; i < _currentTile; i++)
				{
					PopTile(correctSequence[i] - 1);
				}

				_currentTile = 0;

				SoundPlay("tile_pop");
			}
		}

		private void PopTile(int n)
		{
			SceneItemSprite tile = _tiles[n];
			SceneItemSprite shadow = _shadowTiles[n];

			LTDescr lt1 = LeanTween.value(tile.GameObject, x => { tile.Scale = x; }, tile.Scale, Vector2.one,
				_pushTime);
			// Undoes the push offset: with Scale.x 0.95 and Size 95, this gives 95 / 0.95 * 0.05 *
			// 0.5 = 2.5.
			Vector2 position = tile.Position - (tile.Size / tile.Scale.x) * (1f - tile.Scale.x) * 0.5f;
			LTDescr lt2 = LeanTween.value(tile.GameObject, x => { tile.Position = x; }, tile.Position,
				position, _pushTime);

			LTDescr lt3 = LeanTween.value(shadow.GameObject, x => { shadow.Alpha = x; }, shadow.Alpha, 0f, _pushTime);

			AnimationHandler.RegisterEx(lt1, tile, (group, forced) =>
			{
				if (!forced)
				{
					tile.Disabled = false;
				}
			});
			AnimationHandler.RegisterEx(lt2, tile);
			AnimationHandler.RegisterEx(lt3, tile);
		}

		private void OnAllTilePush()
		{
			{
				// The sheet slides off by its height and is deactivated, even when the tween is
				// cancelled.
				Vector2 position = _instructions.Position;
				LTDescr lt = LeanTween.value(_instructions.GameObject, x => { _instructions.Position = x; },
					_instructions.Position,
					position + new Vector2(0f, _instructions.Size.y), _ininstructionsTime);
				AnimationHandler.RegisterEx(lt, "Instructions", (group, forced) => { _instructions.Active = false; });
			}

			((SceneItemSprite) GetItem("panel")).Active = false;
			for (int i = _tiles.Count - 1; i >= 0; i--)
			{
				_tiles[i].Active = false;
			}

			_panelWithTiles.Active = true;
			{
				Vector2 position = _panelWithTiles.Position;
				// The panel moves right by an offset derived from the _nakl item while it tilts
				// about its own center to _panelRotate.
				LTDescr lt1 = LeanTween.value(_panelWithTiles.GameObject, x => { _panelWithTiles.Position = x; },
					_panelWithTiles.Position,
					position + new Vector2(_nakl.Position.x + 0.6f * _nakl.Size.x, 0f), _panelTime);

				Vector2 center = new Vector2(0.5f, 0.5f);
				LTDescr
					lt2 = LeanTween.value(_panelWithTiles.GameObject, x => { _panelWithTiles.SetAngleSelf(center, x); },
						0f, _panelRotate, _panelTime);

				// The win fires only when the move tween finishes naturally.
				AnimationHandler.RegisterEx(lt1, "Panel", (group, forced) =>
				{
					if (!forced)
					{
						OnPuzzleWin();
					}
				});
				AnimationHandler.RegisterEx(lt2, "Panel");
			}

			SoundPlay("panel_move");
		}
	}
}
