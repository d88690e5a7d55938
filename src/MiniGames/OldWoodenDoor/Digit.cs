using UnityEngine;

namespace MiniGames.OldWoodenDoor
{
	/// <summary>
	/// One digit glyph prefab (a SpriteRenderer beside it); width is the advance the number layout
	/// gives it.
	/// </summary>
	public class Digit : MonoBehaviour
	{
		public float width;
	}
}
