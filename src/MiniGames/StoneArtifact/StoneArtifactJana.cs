/*
 * Extends the stone puzzle with shadowed pieces, a random inventory order, extra position checks
 * and a sliding panel finale. When all pieces are placed the three panel shadows fade in, their
 * completion fades the left shadow out and slides the panel right, and the slide's end calls the
 * solved script function. Solving early cancels these animations and forces their end state.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using ObleNia.Scene;
using ObleNia.InputSystem;
using ObleNia.Audio;
using Game.Scene;
using ObleNia.Scene.SceneItems;

namespace MiniGames.StoneArtifact
{
	public class StoneArtifactJana: StoneArtifact
	{
		private SceneItemSprite _panel;
		private List<SceneItemSprite> _panelShadows;
	
		private float _shadowTime;
		private float _moveTime;
		private float _panelOpenDistance;
		
		private bool _panelIsMove;
	
		private PolygonsController _polygonsController;
		private ITrack _trackMovePanel;
		
		
		protected override void InitPuzzle()
		{
			base.InitPuzzle();
			
			for (int i = _panelShadows.Count-1; i >= 0; i--)
			{
				_panelShadows[i].Active = false;
			}
			
			_panelIsMove = false;
			_trackMovePanel = GetSound("panel_move");
		}
	
		protected override void CreatePieces()
		{
			int n = piecesData.Count;
			string suffix;
			
			pieces = new List<StonePiece>(n);
			
			for (int i = 0; i < n; i++)
			{
				suffix = "p" + piecesData[i].piece;
				
				// Each piece's shadow item is its name plus "s", for example p3 and p3s.
				pieces.Add (new StonePieceJana((SceneItemSprite) GetItem(suffix), GetNeighbors(piecesData[i].neighbors), (SceneItemSprite) GetItem(suffix + "s")));
			}
		
			_panel = (SceneItemSprite) GetItem("panel");
		
			// CreatePieces runs from the base _onInit before InitPuzzle, so this shadow list
			// exists when InitPuzzle hides it.
			_panelShadows = new List<SceneItemSprite>();
			
			_panelShadows.Add((SceneItemSprite) GetItem("#s_panel_shadow_top"));
			_panelShadows.Add((SceneItemSprite) GetItem("#s_panel_shadow_left"));
			_panelShadows.Add((SceneItemSprite) GetItem("#s_panel_shadow_right"));
		
			_shadowTime = 0.5f;
			_moveTime = 1.7f;
			// Distance from the panel's x to the right shadow's centre; with that shadow at x 800,
			// width 100 and the panel at x 300 it is 550.
			_panelOpenDistance = _panelShadows[2].Position.x + _panelShadows[2].Size.x * 0.5f - _panel.Position.x;
		
			_polygonsController = GetComponent<PolygonsController>();
		}
		
		protected override void RandomPutPiecesToInventory()
		{
			RemovePiecesFromInventory();
			
			int n = pieces.Count;
			
			List<int> order = new List<int>(n);
			
			for(int i = 0; i < n; i++)
			{
				order.Add(i);
			}
			
			for(int i = 0; i < n; i++)
			{
				// Each pass draws a random remaining index and removes it, so every piece is added
				// once.
				int residue = UnityEngine.Random.Range(0, order.Count);
				inventory.Add(pieces[order[residue]].piece.Name, false);
				order.RemoveAt(residue);
			}
		}
		
		protected override bool PieceFoundPlace(int curPiece)
		{
			if (!base.PieceFoundPlace(curPiece))
			{
				return false;
			}
			
			StonePieceJana currPiece = (StonePieceJana) pieces[curPiece];
			
			// With the shadow active the piece must lie within 60 units of its start; otherwise it
			// is snapped back there, even if the pointer then misses its polygon.
			if(currPiece.IsShadowActive())
			{
				if((currPiece.piece.Position-currPiece.initPosition).magnitude <= 60f)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				currPiece.piece.Position = currPiece.initPosition;
				
				if (_polygonsController.IsIntersectWithTouch(InputManager.Instance.PointerPosition, currPiece.piece.Id))
				{
					return true;
				}
			}
			
			return false;
		}
		
		protected override void OnAllPiecesFound()
		{
			// Unlike the base version this does not set isWin; that happens through _solve or Win.
			for (int i = _panelShadows.Count-1; i >= 0; i--)
			{
				SceneItemSprite shadow = _panelShadows[i];
				shadow.Active = true;
				
				#region мигание теней
				var shadowBlinking = LeanTween.value(shadow.GameObject, 
				                                     (float x) => 
				{
					shadow.Alpha = x;
				}, 
				                                     0f, 1f, _shadowTime);

				// The fades share the "shadows" group, so MovePanel runs once, when the last of
				// them finishes.
				AnimationHandler.RegisterEx(shadowBlinking, "shadows", MovePanel);
				#endregion
			}

			#region Звук панели
			_trackMovePanel.Play();
			#endregion
		}
		
		private void MovePanel(string group, bool forced)
		{
			// A forced end comes from _solve cancelling the group, which sets the final visuals
			// itself, so nothing is started here.
			if(forced)
			{
				return;
			}
			
			#region красный свет гаснет
			var shadowRedDark = LeanTween.value(_panelShadows[1].GameObject, 
				                                    (float x) => 
			{
				_panelShadows[1].Alpha = x;
			}, 
				                                    _panelShadows[1].Alpha, 0f, _shadowTime);
			
			AnimationHandler.RegisterEx(shadowRedDark, "shadow");
			#endregion

			#region движение панели

			// The target is fixed now so the forced branch below can snap to the same point the
			// tween would reach.
			Vector2 panelCurNewPos = _panel.Position + new Vector2(_panelOpenDistance, 0f);
			
			var move = LeanTween.value(_panel.GameObject, 
				                           (Vector2 x) => 
				{
					_panel.Position = x;
				}, 
				                           _panel.Position, 
				                           panelCurNewPos, 
				                           _moveTime);

			AnimationHandler.RegisterEx(move, "move", (id, forced1) =>
				{
					if(forced1)
					{
						_panel.Position = panelCurNewPos;
					}
					else
					{
						OnPuzzleWin();
					}
				});
			#endregion
		}
		
		protected override void OnPuzzleWin()
		{
			base.OnPuzzleWin();
			
			_panelIsMove = true;
		}
		
		public void Win()
		{
			isWin = true;
		}
		
		protected override void _solve()
		{
			base._solve();

			//Скрываем все кусочки.
			for (int i = pieces.Count-1; i >= 0; i--)
			{
				pieces[i].HidePiece();
			}

			if (_panelIsMove)
			{
				return;
			}
			
			if(AnimationHandler.IsGroupExists("shadows"))
			{
				// Cancelling "shadows" first means MovePanel sees a forced end and never starts
				// the slide, so the else branch below moves the panel.
				AnimationHandler.CancelGroup("shadows");
			}
			
			if(_trackMovePanel.IsPlaying)
			{
				_trackMovePanel.Stop();
			}

			if(AnimationHandler.IsGroupExists("shadow"))
			{
				AnimationHandler.CancelGroup("shadow");
			}

			_panelShadows[0].Active = true;
			_panelShadows[1].Active = false;
			_panelShadows[2].Active = true;

			for (int i = _panelShadows.Count-1; i >= 0; i--)
			{
				_panelShadows[i].Alpha = 1f;
			}

			if (AnimationHandler.IsGroupExists("move"))
			{
				// A slide still in its group is cancelled and its forced branch sets the target
				// position, so the direct shift below is only for when no slide was started.
				AnimationHandler.CancelGroup("move");
			}
			else
			{
				_panel.Position += new Vector2(_panelOpenDistance, 0f);
			}
		}
	}
}
