/*
 * Holds one code digit and toggles its confirmation sprite: hidden on reset, shown once that digit
 * is entered correctly.
 */
using ObleNia.Scene.SceneItems;

namespace MiniGames.SimpleSafe
{
	public class Turn
	{
		public int number;
	
		private readonly SceneItemSprite _codeOk;
	
		public Turn(int number, SceneItemSprite codeOk)
		{
			this.number = number;
			_codeOk = codeOk;
		}

		public void ResetTurn()
		{
			_codeOk.Active = false;
		}
	
		public void ShowSymbol()
		{
			_codeOk.Active = true;
		}
	}
}
