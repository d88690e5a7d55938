/*
 * Drives one code indicator whose letter sprites drop and unfold into a slot when shown and slide
 * out flattened when hidden. The constructor fixes each letter's resting position as the indicator
 * position plus an offset. ShowLetter tweens a letter in from above and HideLetter tweens the
 * current one out below. Both use one animation handler shared by all instances, which
 * InitIndicatorsAnimationHandler must set first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MiniGames.TrickSafe
{
	using ObleNia;
	using ObleNia.Scene.SceneItems;

	public class Indicator
	{
		private SceneItemAnimation _indicator;
		private SceneItemAnimation _indicatorLight;
		private float _indicatorRotateTime;
		private List<SceneItemSprite> _letters;
		/// <summary>
		/// Resting position for each letter, in the same order as _letters.
		/// </summary>
		private List<Vector2> _initPositions;
		/// <summary>
		/// Index of the shown letter, or -1 when none is shown; HideLetter needs it to be a valid
		/// index into _letters.
		/// </summary>
		private int _curLetter;
		private static IAnimationHandler _animationHandler;


		public Indicator(
			SceneItemAnimation indicator,
			SceneItemAnimation indicatorLight,
			float indicatorRotateTime,
			List<SceneItemSprite> letters,
			List<Vector2> offs)
		{
			_indicator = indicator;
			_indicatorLight = indicatorLight;
			_indicatorRotateTime = indicatorRotateTime;
			_letters = letters;

			// offs must hold at least as many entries as there are letters.
			var sz = _letters.Count;
			_initPositions = new List<Vector2>(sz);

			for (var i = 0; i < sz; i++)
			{
				_initPositions.Add(_indicator.Position + offs[i]);
			}
		}


		public static void InitIndicatorsAnimationHandler(IAnimationHandler animationHandler)
		{
			_animationHandler = animationHandler;
		}


		public void ResetIndicator()
		{
			for (var i = _letters.Count - 1; i >= 0; i--)
			{
				var letter = _letters[i];
				letter.Position = _initPositions[i];
				letter.Active = false;
			}

			_curLetter = -1;
		}


		public void ShowLetter(int n)
		{
			_indicator.Play();
			_indicatorLight.Play();

			var letter = _letters[n];

			// Cancelling a tween group still running on this letter and restoring full scale stops
			// old and new tweens from both writing Position and Scale.
			if (_animationHandler.IsGroupExists(letter))
			{
				_animationHandler.CancelGroup(letter);
				letter.Scale = Vector2.one;
			}

			letter.Active = true;

			var toPosition = _initPositions[n];
			var fromPosition = new Vector2(toPosition.x, _indicator.Position.y + _indicator.Size.y + letter.Size.y * 0.5f);

			var letterMove = LeanTween.value(letter.GameObject, x => { letter.Position = x; },
				fromPosition, toPosition, _indicatorRotateTime);

			// Scale goes from (1,0) to (1,1), so the letter grows vertically from a flat line
			// while it drops into place.
			var letterZoom = LeanTween.value(letter.GameObject, x => { letter.Scale = x; },
				Vector2.right, Vector2.one, _indicatorRotateTime);

			_animationHandler.RegisterEx(letterMove, letter);
			_animationHandler.RegisterEx(letterZoom, letter);

			_curLetter = n;
		}


		public void HideLetter()
		{
			_indicator.Play();
			_indicatorLight.Play();

			var letter = _letters[_curLetter];

			if (_animationHandler.IsGroupExists(letter))
			{
				_animationHandler.CancelGroup(letter);
				letter.Scale = Vector2.one;
				letter.Active = true;
			}

			var fromPosition = _initPositions[_curLetter];
			var toPosition = new Vector2(fromPosition.x, _indicator.Position.y - letter.Size.y * 0.5f);

			var letterMove = LeanTween.value(letter.GameObject, x => { letter.Position = x; },
				fromPosition, toPosition, _indicatorRotateTime);

			var letterZoom = LeanTween.value(letter.GameObject, x => { letter.Scale = x; },
				Vector2.one, Vector2.right, _indicatorRotateTime);

			// Only the move tween's callback deactivates the letter, so it is hidden once it has
			// left the slot.
			_animationHandler.RegisterEx(letterMove, letter, (group, forced) => { letter.Active = false; });
			_animationHandler.RegisterEx(letterZoom, letter);

			_curLetter = -1;
		}
	}
}
