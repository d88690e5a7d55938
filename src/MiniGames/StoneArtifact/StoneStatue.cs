/*
 * Variant where piece 0 is a base statue that is always placed, and the others are matched to
 * inventory items named without the scene name's last character. A drop fits by the neighbour rule
 * plus either a pointer hit on the piece polygon for click-selected items or closeness of the
 * cursor hotspot to the piece centre.
 */
using System.Collections.Generic;

using UnityEngine;

using ObleNia.Scene;
using ObleNia.InputSystem;

using ObleNia.Scene.SceneItems;

namespace MiniGames.StoneArtifact
{
	public class StoneStatue: StoneArtifact
	{
		public float fixDistance;
		
		private PolygonsController _polygonsController;
		
		
		protected override void InitPuzzle()
		{
			base.InitPuzzle();
			
			_polygonsController = GetComponent<PolygonsController>();
			
			//Основной кусочек статуи всегда подходит.
			pieces[0].SetOnPlace();
		}

		protected override void RandomPutPiecesToInventory()
		{
			RemovePiecesFromInventory();
			
			//Так как 1 статуя уже подходит по умолчанию в сейфе уже на месте.
			int n = pieces.Count;
			
			List<int> order = new List<int>(n-1);
			
			for(int i = 1; i < n; i++)
			{
				order.Add(i);
			}
			
			//Добавляем n-1 статуйки.
			for(int i = 0; i < n-1; i++)
			{
				int residue = UnityEngine.Random.Range(0, order.Count);
				
				string str = pieces[order[residue]].piece.Name;
				
				// A scene piece "s2f" maps to inventory item "s2"; the scene item with that
				// shorter name is hidden as it goes into the inventory.
				str = str.Substring(0, str.Length - 1);
				
				SetItemActive(str, false);
				
				inventory.Add(str, false);
				order.RemoveAt(residue);
			}
		}
		
		protected override void RemovePiecesFromInventory()
		{
			int n = pieces.Count;

			for (int i = 1; i < n; i++)
			{
				string str = pieces[i].piece.Name;
				int residue = inventory.IndexOf (str.Substring (0, str.Length - 1));

				if (residue != -1)
				{
					inventory.Remove (residue);
				}
			}
		}

		protected override int PieceNumber(string pieceName)
		{
			for(int i = pieces.Count-1; i >= 0; i--)
			{	
				// The cursor item name gets 'f' appended to match the scene piece names, ignoring
				// case.
				if(string.Equals(pieceName + 'f', pieces[i].piece.Name, System.StringComparison.OrdinalIgnoreCase))
				{
					return i;
				}	
			}
			
			//Если элемент не был найден.
			return -1;
		}
		
		protected override bool PieceFoundPlace(int curPiece)
		{
			//Если статуйку не вставить в сочетании с другими то не ставим на место.
			if (!base.PieceFoundPlace(curPiece))
			{
				return false;
			}
			
			StonePiece maskPiece = pieces[curPiece];

			Vector2 pos = InputManager.Instance.PointerPosition;
			
			if(InventoryView.HasItemSelectedByClick)
			{
				if (_polygonsController.IsIntersectWithTouch(pos, maskPiece.piece.Id))
				{
					return true;
				}

				return false;
			}

			// Dragged items are measured from their cursor position plus hotspot against the piece
			// centre, within fixDistance.
			pos = GameCursor.ItemOnCursor.Position + GameCursor.ItemOnCursor.HotSpot;

			if((maskPiece.piece.CenterPosition - pos).magnitude  <= fixDistance)
			{
				return true;
			}

			return false;
		}
		
		
	}
}
