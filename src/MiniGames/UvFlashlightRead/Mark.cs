/*
 * Records whether the mask circle has ever come strictly within its radius of a fixed point, until
 * ResetMark clears it.
 */
using UnityEngine;

namespace MiniGames.UvFlashlightRead
{
	public class Mark
	{
		public bool isFound;

		private Vector2 _pos;

		public Mark(Vector2 pos)
		{
			_pos = pos;
		}

		public void ResetMark()
		{
			isFound = false;
		}

		public void Check(Vector2 maskCenter, float maskRadius)
		{
			if (isFound)
			{
				return;
			}

			if ((maskCenter - _pos).magnitude < maskRadius)
			{
				isFound = true;
			}
		}
	}
}
