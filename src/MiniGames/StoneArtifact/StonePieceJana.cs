/*
 * Adds a shadow sprite and the piece's start position: the shadow shows while the piece is on the
 * cursor and reports that state to placement checks, while placing snaps the piece back and hiding
 * also clears the shadow.
 */
using UnityEngine;

using ObleNia.Scene.SceneItems;

namespace MiniGames.StoneArtifact
{
	//Кусочек с тенью.
	public class StonePieceJana: StonePiece
	{
		public Vector2 initPosition;
	
		private readonly SceneItemSprite _shadowPiece;
	
		public StonePieceJana(SceneItemSprite piece, System.Collections.Generic.List<System.Collections.Generic.List<int>> neighbors, SceneItemSprite shadowPiece)
							: base(piece, neighbors)
		{
			_shadowPiece = shadowPiece;
			// The start position is taken once, at construction, and restored by SetOnPlace.
			initPosition = piece.Position;
		}

		public override void ResetPiece()
		{
			base.ResetPiece();
			
			_shadowPiece.Active = false;
		}

		public override void SetPieceOnCursor()
		{
			_shadowPiece.Active = true;
		}
		
		public override void RemovePieceFromCursor()
		{
			_shadowPiece.Active = false;
		}
	
		public override bool IsShadowActive()
		{
			return _shadowPiece.Active;
		}
	
		public override void SetOnPlace()
		{
			base.SetOnPlace();
			
			piece.Position = initPosition;
		}
	
		public override void HidePiece()
		{
			base.HidePiece();
			
		   _shadowPiece.Active = false;
		}
	}
}
