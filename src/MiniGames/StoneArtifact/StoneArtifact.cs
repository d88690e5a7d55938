/*
 * Runs a puzzle where pieces are taken from the inventory and dropped on the scene. Each piece
 * lists groups of neighbour indices and fits only when every group has a placed neighbour. A
 * fitting drop removes the piece from inventory and cursor and shows it in place; once all are
 * placed the solved script function runs. Subclasses override the virtual steps.
 */
using System.Collections.Generic;

using UnityEngine;

using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using ObleNia.Audio;
using Game.Helpers;
using Game.Scene;

namespace MiniGames.StoneArtifact
{
	public class StoneArtifact: GameLocation
	{
		[System.Serializable]
		public struct PieceData
		{
			public string piece;
			public List<string> neighbors;
		}
		
		public List<PieceData> piecesData;
		
		public string piecePutSoundName;
		public string pieceFallCommentName;
		
		
		protected List<StonePiece> pieces;
		protected bool isWin;
		
		
		protected override void _onInit()
		{
			base._onInit();
			
			isWin = false;
			
			// CreatePieces must run before InitPuzzle, which resets and distributes the list it
			// builds; subclasses rely on this order too.
			CreatePieces();
			
			InitPuzzle();
		}
		
		protected override void _resetState()
		{
			base._resetState();
			
			InitPuzzle();
		}

		
		protected virtual void InitPuzzle()
		{
			for (int i = pieces.Count-1; i >= 0; i--)
			{
				pieces[i].ResetPiece();
			}
			
			// After a win, reset leaves the pieces out of the inventory instead of handing them
			// back.
			if(!isWin)
			{
				RandomPutPiecesToInventory();
			}
		}

		public override void SetItemOnCursor(ISceneItem item, bool hideChildren = true)
		{
			base.SetItemOnCursor(item, hideChildren);
			
			int curPiece = PieceNumber(item.Name);

			if (curPiece >= 0)
			{
				pieces[curPiece].SetPieceOnCursor();
			}
		}
		
		protected override bool OnClickWithItemOnCursor()
		{
			int curPiece = PieceNumber(ItemOnCursor.Name);
			
			if (curPiece >= 0)
			{
				if (PieceFoundPlace(curPiece))
				{
					inventory.Remove(ItemOnCursor.Name, false);
					
					if(ItemOnCursor.IsQuestItem)
					{
						GameCursor.RemoveItem();
					}
					else
					{
						DropItemFromCursor(CursorItemDropTypes.DropToOriginAsInactive);
					}
					
					pieces[curPiece].RemovePieceFromCursor();
					pieces[curPiece].SetOnPlace();
					
					SoundPlay(piecePutSoundName);
					
					bool allPiecesFound = true;
					for (int i = pieces.Count - 1; i >= 0; i--)
					{
						if (!pieces[i].onPlace)
						{
							allPiecesFound = false;							
							break;
						}
					}
					
					if (allPiecesFound)
					{
						OnAllPiecesFound();
					}

					return true;
				}
				
				// A non-fitting piece undoes its cursor hook and still falls through to the base
				// click handler below.
				pieces[curPiece].RemovePieceFromCursor();
				
				//Если кусочек не подходит как-то прокомментить.
				PopupConversation.Start(
    					pieceFallCommentName,
    					LuaHelper,
    					null,
    					false
					);
			}
			
			return base.OnClickWithItemOnCursor();
		}
		
		//Возвращает предмет если открыли панель с выбором кусочка, а потом закрыли панель.
		protected override void OnDragEnd(ISceneItem item)
		{
			base.OnDragEnd(item);
			
			if(ItemOnCursor != null)
			{
				OnClickWithItemOnCursor();
			}
		}
		
		protected virtual void CreatePieces()
		{
			int n = piecesData.Count;
			
			pieces = new List<StonePiece>(n);
			
			for (int i = 0; i < n; i++)
			{
				// Scene items are named "p" plus the piece field, so a piece value of 3 is looked
				// up as p3.
				pieces.Add(new StonePiece((SceneItemSprite) GetItem("p" + piecesData[i].piece), GetNeighbors(piecesData[i].neighbors)));
			}	
		}

		protected virtual List<List<int>> GetNeighbors(List<string> stringNeighbors)
		{
			int n = stringNeighbors.Count;
			
			List<List<int>> neighbors = new List<List<int>>(n);
			
			for(int i = 0; i < n; i++)
			{
				// Each entry is a "|"-separated list of 1-based piece numbers turned into 0-based
				// indices; "2|5" becomes [1, 4], and parts that are not integers are skipped.
				string[] curString = stringNeighbors[i].Split(new string[]{"|"}, System.StringSplitOptions.RemoveEmptyEntries);

				List<int> nums = new List<int>();
				for (int j = 0; j < curString.Length; j++)
				{
					int num;

					if(int.TryParse(curString[j], out num))
					{
						nums.Add(num-1);
					}
				}

				neighbors.Add(nums);
			}

			return neighbors;
		}

		protected virtual void RandomPutPiecesToInventory()
		{
			RemovePiecesFromInventory();
			
			// Even indices go in first, highest down, then odd ones upward: for 5 pieces the order
			// is 4, 2, 0, 1, 3, and for 4 pieces it is 2, 0, 1, 3.
			int n = pieces.Count;
			
			//Добавляем четные кусочки.
			for (int i = n - 2 + n % 2; i >= 0; i -= 2)
			{
				inventory.Add (pieces[i].piece.Name, false);
			}
			
			//Добавляем нечетные кусочки.
			for (int i = 1; i < n; i += 2)
			{
				inventory.Add (pieces[i].piece.Name, false);
			}
		}

		protected virtual void RemovePiecesFromInventory()
		{
			int n = pieces.Count;

			for (int i = 0; i < n; i++)
			{
				int residue = inventory.IndexOf (pieces[i].piece.Name);

				if (residue != -1)
				{
					inventory.Remove (residue);
				}
			}
		}
		
		protected virtual int PieceNumber(string pieceName)
		{
			// Matching ignores case and returns the highest index when several pieces share a
			// name.
			for(int i = pieces.Count-1; i >= 0; i--)
			{
				if(string.Equals(pieceName, pieces[i].piece.Name, System.StringComparison.OrdinalIgnoreCase))
				{
					return i;
				}	
			}
			
			//Если элемент не был найден.
			return -1;
		}
		
		protected virtual bool PieceFoundPlace(int curPiece)
		{
			List<List<int>> neighbors = pieces[curPiece].neighbors;
			
			// Every neighbour group must contain at least one placed piece; a piece with no groups
			// always fits, while an empty group never does.
			for (int i = neighbors.Count-1; i >= 0; i--)
			{
				bool atLeastOneTrue = false;
				
				for (int j = neighbors[i].Count-1; j >= 0; j--)
				{
					if(pieces[neighbors[i][j]].onPlace)
					{
						atLeastOneTrue = true;
						break;
					}	
				}
				
				if(!atLeastOneTrue)
				{
					return false;
				}
			}
			
			return true;
		}
		
		//Если все кусочки на своих местах.
		protected virtual void OnAllPiecesFound()
		{
			isWin = true;

			OnPuzzleWin();
		}
		
		protected virtual void OnPuzzleWin()
		{
			LuaHelper.CallFunction("extern_OnPuzzleSolved");
		}
		
		/// <summary>
		/// Solving empties the cursor first, then places every piece, pulls them from the inventory
		/// and sets isWin so a later reset keeps them out.
		/// </summary>
		protected override void _solve()
		{
			if (IsItemOnCursor())
			{
				if(ItemOnCursor.IsQuestItem)
				{
					GameCursor.RemoveItem();
				}
				else
				{
					DropItemFromCursor(CursorItemDropTypes.DropToOriginAsInactive);
				}
			}

			for (int i = pieces.Count-1; i >= 0; i--)
			{
				pieces[i].SetOnPlace();
			}
			
			RemovePiecesFromInventory();

			isWin = true;
		}
	}
}
