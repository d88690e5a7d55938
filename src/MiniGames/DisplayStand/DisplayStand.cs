/*
 * Runs a puzzle where the "steklorez" cursor item is placed on the glass, turned by dragging its
 * thumb until every patch piece shows, then removed to uncover a scroll that the player clicks to
 * finish. _onInit gathers the scene items, builds a Steklorez object over them and sets up the
 * patch material. Pointer listeners added in _onActivate start and stop rotation, and _onUpdate
 * feeds the pointer position to the rotation and re-uploads the generated texture each frame. Once
 * all pieces are visible, the steklorez mask becomes clickable. Clicking it starts the removal,
 * whose finish event reveals the scroll mask; clicking that calls the solved script function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Scene;
using ObleNia;
using ObleNia.InputSystem;
using ObleNia.ResourceSystem;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.DisplayStand
{
	public class DisplayStand : GameLocation
	{
		/// <summary>
		/// Passed to Steklorez, together with patchBorder, when it is built.
		/// </summary>
		public int patchPiecesCount;
		public float patchBorder;
	
		private SceneItemSprite _scroll;
		private SceneItemSprite _scrollBlur;
		private SceneItemMask _mScroll;
		private SceneItemMask _mSteklorez;

		private Steklorez _steklorez;
		/// <summary>
		/// Becomes true once every patch piece is visible; passed negated to Rotate.
		/// </summary>
		private bool _isWin;
	
		/// <summary>
		/// Patch renderer's material; the generated texture is pushed into it at reset and on every
		/// frame of rotation.
		/// </summary>
		private Material _material;
		/// <summary>
		/// Cached shader property ID, so the per-frame texture update avoids a string lookup.
		/// </summary>
		private int _idGenTex;
		private PolygonsController _polygonsController;

		/// <summary>
		/// Инициализация
		/// </summary>
		protected override void _onInit ()
		{
			base._onInit();
			
			_scroll = (SceneItemSprite)GetItem( "scroll" );
			_scrollBlur = (SceneItemSprite)GetItem( "scroll_blur" );
			_mScroll = (SceneItemMask)GetItem( "#m_scroll" );
			_mSteklorez = (SceneItemMask)GetItem( "#m_steklorez" );

			var patch = (SceneItemSprite)GetItem( "steklorez_patch" ); 
			_steklorez = new Steklorez(
				(SceneItemSprite)GetItem( "steklorez_thumb" ),
				patch,
				(SceneItemSprite)GetItem( "steklorez_prisoska" ),
				(SceneItemSprite)GetItem( "steklorez_ruchka" ),
				(SceneItemSprite)GetItem( "glass" ),
				(SceneItemSprite)GetItem( "glass_groove" ),
				(SceneItemSprite)GetItem( "glass_cutted" ),
				(SceneItemSprite)GetItem( "glass_cutted2" ),
				patchPiecesCount,
				patchBorder,
				Size.y,
				this,
				"steklorez_rotate"
			);
			// Subscribed once at init; the handler reveals the scroll mask when removal ends.
			_steklorez.FinishRemoveSteklorezEvent += OnFinishRemoveSteklorez;

			var spriteSteklorez = patch.GetComponent<GartevikSprite>().GetLoadedSprite;
			Material steklorezMaterial = AssetBundlesManager.Instance.Load<Material>( "Assets/GameData/shaders/Patch.mat" );
			if ( steklorezMaterial != null )
			{
				// Reading Renderer.material after this gives the patch its own material instance,
				// so later keyword and texture changes affect only this renderer.
				patch.GetComponent<Renderer>().material = steklorezMaterial;
				// When the loaded sprite keeps its alpha in a separate texture, the new material
				// gets the same keyword and alpha texture so transparency is kept.
				if ( spriteSteklorez.spriteMaterial.IsKeywordEnabled( "SEPARATE_ALPHA_ENABLED" ) )
				{
					var alphaTex = spriteSteklorez.spriteMaterial.GetTexture ("_AlphaTex");
					_material = patch.GetComponent<Renderer>().material;
					if (_material != null)
					{
						_material.EnableKeyword ("SEPARATE_ALPHA_ENABLED");
						_material.SetTexture("_AlphaTex", alphaTex);
					}
				}
				else
				{
					_material = patch.GetComponent<Renderer>().material;
				}
				if (_material != null)
				{
					var spriteScr = patch.GetComponent<SpriteRenderer>().sprite;
					var r = spriteScr.rect;
					// Passes the sprite's rectangle within its texture, in pixels, as x, y, width,
					// height.
					_material.SetVector("_MainTexRect", new Vector4(r.x, r.y, r.width, r.height));
				}
			}

			_idGenTex = Shader.PropertyToID( "_GeneratedTex" );
			_polygonsController = GetComponent<PolygonsController>();
			InitPuzzle();
		}
		
		protected override void _resetState()
		{
			base._resetState();
			InitPuzzle();
		}

		/// <summary>
		/// Инициализация пазла
		/// </summary>
		private void InitPuzzle()
		{
			_mScroll.Active = false;
			_mSteklorez.Active = false;
			// The texture is read after this reset, so the material shows whatever the reset
			// leaves.
			_steklorez.ResetSteklorez();
			
			if (_material != null)
			{
				_material.SetTexture(_idGenTex, _steklorez.generatedTexture);
			}
			
			_isWin = false;
		}

		/// <summary>
		/// Активная сцена
		/// </summary>
		protected override void _onActivate()
		{
			base._onActivate();
			InputManager.Events.OnPointerDownEvent.AddListener(OnPointerDown);
			InputManager.Events.OnPointerUpEvent.AddListener(OnPointerUp);
			// Handed over again on every activation.
			_steklorez.InitSteklorezAnimationHandler(AnimationHandler);
		}

		/// <summary>
		/// Сцена приостановлена
		/// </summary>
		protected override void _onDeactivate()
		{
			base._onDeactivate();
			InputManager.Events.OnPointerDownEvent.RemoveListener(OnPointerDown);
			InputManager.Events.OnPointerUpEvent.RemoveListener(OnPointerUp);
		}

		protected void OnPointerDown (Vector2 position)
		{
			// Rotation starts only on a press inside the thumb's polygon while the thumb is active
			// and not disabled.
			if( _steklorez.thumb.Active && !_steklorez.thumb.Disabled && _polygonsController.IsIntersectWithTouch (position, _steklorez.thumb.Id) )
			{
				_steklorez.StartRotate( position);
			}
		}

		protected void OnPointerUp (Vector2 position)
		{
			if( _steklorez.isRotate )
			{
				_steklorez.StopRotate();
			}
		}

		/// <summary>
		/// Обработчик события Click по объекту
		/// </summary>
		/// <param name="item">Объект над которым произошло событие</param>
		protected override bool OnClickItem( ISceneItem item )
		{
			if (base.OnClickItem(item))
			{
				return true;
			}
			
			// Names are compared ignoring case.
			if (string.Equals( item.Name, _mSteklorez.Name, StringComparison.OrdinalIgnoreCase ))
			{
				MagicStars.Hide( _mSteklorez );
				// Deactivated so the removal cannot be started twice.
				_mSteklorez.Active = false;
				_steklorez.StartRemoveSteklorez();
				SoundPlay("out_glass");
				return true;
			}
			if (string.Equals( item.Name, _mScroll.Name, StringComparison.OrdinalIgnoreCase ))
			{
				MagicStars.Hide( _mScroll );
				_mScroll.Active = false;
				_scroll.Active = false;
				OnPuzzleWin();
				return true;
			}
			return false;
		}
		
		protected override bool OnClickWithItemOnCursor()
		{
			// Accepts only the "steklorez" item and only when its polygon overlaps the glass;
			// every other click goes to the base handler.
			if( ItemOnCursor.NameEquals( "steklorez" ) && _polygonsController.IsIntersect( ItemOnCursor.PolygonePaths, _steklorez.glass.Id ) )
			{
				inventory.Remove(ItemOnCursor.Name, false);
				if (ItemOnCursor.IsQuestItem)
				{
					GameCursor.RemoveItem();
				}
				
				_steklorez.ShowSteklorez();
				MagicStars.Show( _steklorez.thumb, "1" );
				SoundPlay("steklorez_setup");
				return true;
			}

			return base.OnClickWithItemOnCursor();
		}

		/// <summary>
		/// Обновление
		/// </summary>
		protected override void _onUpdate()
		{
			base._onUpdate();
			if( _steklorez.isRotate )
			{
				// The pointer position is read from InputManager each frame, not taken from the
				// pointer events.
				_steklorez.Rotate( InputManager.Instance.PointerPosition,!_isWin);
				if( _material != null )
				{
					_material.SetTexture( _idGenTex, _steklorez.generatedTexture );
				}	
			}
		
		
			// Ticked every frame, whether or not the thumb is turning.
			_steklorez.soundStopper.Update( Time.deltaTime );
		
			if( !_isWin )
			{
				// Assumed won until a hidden piece is found; with no pieces at all, the puzzle
				// counts as won on the first update.
				_isWin = true;
				for( int i = _steklorez.patchPieces.Count, j = 0; j < i; j++ )
				{
					if( !_steklorez.patchPieces[j].IsVisible )
					{
						_isWin = false;
						break;
					}
				}
			
				// Runs once, because _isWin stays true until InitPuzzle clears it.
				if( _isWin )
				{
					MagicStars.Hide( _steklorez.thumb );
					_mSteklorez.Active = true;
					MagicStars.Show( _mSteklorez, "1" );
				}
			}
		}
	
		/// <summary>
		/// Удаление стеклореза закончено
		/// </summary>
		private void OnFinishRemoveSteklorez()
		{
			_scrollBlur.Active = false;
			_mScroll.Active = true;
			MagicStars.Show( _mScroll, "1" );
		}
	
		/// <summary>
		/// Исследовать надпись
		/// </summary>
		private void OnPuzzleWin()
		{
			LuaHelper.CallFunction("extern_OnPuzzleSolved");
		}

		/// <summary>
		/// Решить пазл
		/// </summary>
		protected override void _solve()
		{
			if (IsItemOnCursor() && ItemOnCursor.IsQuestItem)
			{
				GameCursor.RemoveItem();
			}
			_steklorez.SolveSteklorez();

			// After a solve, all scroll items and masks end hidden.
			_scroll.Active = false;
			_scrollBlur.Active = false;
			_mScroll.Active = false;
			_mSteklorez.Active = false;
		}
	}
}
