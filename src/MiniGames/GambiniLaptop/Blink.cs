/*
 * Toggles a sprite's visibility at random intervals while BlinkUpdate is called once per frame.
 * Each wait is drawn from the hide range while the item is hidden and from the show range while it
 * is shown.
 */
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.GambiniLaptop
{
	public class Blink
	{
		public SceneItemSprite item;

		private float _showMinTime;
		private float _showMaxTime;
		private float _hideMinTime;
		private float _hideMaxTime;
		private int _count;
		private float _timer;
		private bool _isBlink;

		public Blink(SceneItemSprite item)
		{
			this.item = item;
		}

		public void ResetBlink(bool isVisible)
		{
			_isBlink = false;
			item.Active = isVisible;
		}

		public void BlinkStart(int count, float showMinTime, float showMaxTime, float hideMinTime, float hideMaxTime)
		{
			_showMinTime = showMinTime;
			_showMaxTime = showMaxTime;
			_hideMinTime = hideMinTime;
			_hideMaxTime = hideMaxTime;
			// count blinks take count*2+1 toggles, so the item ends opposite to how it started:
			// visible with count 1 goes hidden, visible, hidden. A negative count never reaches 0,
			// so the item blinks until BlinkStop.
			_count = count * 2 + 1;
			_isBlink = true;
			_timer = !item.Active
				? Random.Range(_hideMinTime, _hideMaxTime)
				: Random.Range(_showMinTime, _showMaxTime);
		}

		public void BlinkUpdate()
		{
			if (_isBlink)
			{
				_timer -= Time.deltaTime;
				if (_timer <= 0f)
				{
					item.Active = !item.Active;
					_timer = !item.Active 
						? Random.Range(_hideMinTime, _hideMaxTime)
						: Random.Range(_showMinTime, _showMaxTime);
					if (_count > 0)
						_count--;
					if (_count == 0)
						BlinkStop();
				}
			}
		}

		public void BlinkStop()
		{
			_isBlink = false;
		}
	}
}
