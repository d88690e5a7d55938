using System.Collections.Generic;

using UnityEngine;

using ObleNia.Scene.SceneItems;

namespace MiniGames.StoneArtifact
{
	//Кусочек артефакта.
	public class StonePiece
	{
		/// <summary>
		/// Sprite of the placed fragment. Its Name is also the name of the matching inventory item.
		/// </summary>
		public SceneItemSprite piece;
		public bool onPlace;
	
		//Пары соседей, 1 пара это 1 пустой кусочек, вторая пара тоже самое.
		public List<List<int>> neighbors;
	
		public StonePiece(SceneItemSprite piece, List<List<int>> neighbors)
		{
			this.piece = piece;
			this.neighbors = neighbors;
		}

		public virtual void ResetPiece()
		{
			piece.Active = false;
			onPlace = false;
		}
		
		public virtual void SetPieceOnCursor()
		{
			//Для Jана.
		}
		
		public virtual void RemovePieceFromCursor()
		{
			//Для Jана.
		}
	
		public virtual bool IsShadowActive()
		{
			//Для Jана.
			return false;
		}
	
		public virtual void SetOnPlace()
		{
			piece.Active = true;
			// The piece is also disabled so a placed fragment stops taking clicks.
			piece.Disabled = true;
			onPlace = true;
		}
	
		public virtual void HidePiece()
		{
			piece.Active = false;
		}
	}
}
