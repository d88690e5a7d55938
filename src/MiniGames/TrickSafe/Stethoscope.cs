/*
 * Animates the stethoscope tool on the safe. SetStethoscope flies the stethoscope, its shadow and
 * its cord into their placed positions, and SendSignal plays a ring that fades while it grows.
 * Whether the tool counts as set is read from the stethoscope sprite's Active flag, which
 * ResetStethoscope clears. InitStethoscopeAnimationHandler must run before SetStethoscope or
 * SendSignal, because those methods register their tweens with that handler.
 */
using UnityEngine;

namespace MiniGames.TrickSafe
{
	using ObleNia;
	using ObleNia.Scene.SceneItems;

	public class Stethoscope
	{
		private readonly SceneItemSprite _stethoscope;
		private readonly SceneItemSprite _shadow;
		private readonly SceneItemSprite _cord;
		private readonly SceneItemSprite _signal;
		private readonly float _stethoscopeShowTime;
		private readonly float _signalZoom;
		private readonly float _signalZoomTime;
		private readonly Vector2 _locationSize;
		/// <summary>
		/// Captured once at construction, so every signal starts from the same position and size
		/// however often it has been zoomed.
		/// </summary>
		private readonly Vector2 _signalInitPosition;
		private readonly Vector2 _signalInitSize;
		private IAnimationHandler _animationHandler;


		public Stethoscope(
			SceneItemSprite stethoscope,
			SceneItemSprite shadow,
			SceneItemSprite cord,
			SceneItemSprite signal,
			float stethoscopeShowTime,
			float signalZoom,
			float signalZoomTime,
			Vector2 locationSize)
		{
			_stethoscope = stethoscope;
			_shadow = shadow;
			_cord = cord;
			_signal = signal;
			_stethoscopeShowTime = stethoscopeShowTime;
			_signalZoom = signalZoom;
			_signalZoomTime = signalZoomTime;
			_locationSize = locationSize;
			_signalInitPosition = _signal.Position;
			_signalInitSize = _signal.Size;
		}


		public void InitStethoscopeAnimationHandler(IAnimationHandler animationHandler)
		{
			_animationHandler = animationHandler;
		}


		public void ResetStethoscope()
		{
			_stethoscope.Active = false;
			_shadow.Active = false;
			_cord.Active = false;
			_signal.Active = false;
		}


		public void SetStethoscope()
		{
			_stethoscope.Active = true;

			// The stethoscope fades in, shrinks from 1.5 to 1, and moves to its laid-out position
			// from a point whose x is the location width and whose y is half the location height
			// minus its own height; all three tweens share the group name SetStethoscope.
			var moveFromTop = LeanTween.value(_stethoscope.GameObject, x => { _stethoscope.Alpha = x; }, 0f, 1f,
				_stethoscopeShowTime);
			var distractionZoom = LeanTween.value(_stethoscope.GameObject, x => { _stethoscope.Scale = x * Vector2.one; },
				1.5f, 1f, _stethoscopeShowTime);
			var distractionMove = LeanTween.value(_stethoscope.GameObject, x => { _stethoscope.Position = x; },
					new Vector2(_locationSize.x, _locationSize.y * 0.5f - _stethoscope.Size.y),
					_stethoscope.Position,
					_stethoscopeShowTime);

			_animationHandler.RegisterEx(moveFromTop, "SetStethoscope");
			_animationHandler.RegisterEx(distractionZoom, "SetStethoscope");
			_animationHandler.RegisterEx(distractionMove, "SetStethoscope");

			_shadow.Active = true;

			// The shadow fades in over three times the show time, so it is still appearing after
			// the stethoscope has landed, while it slides in from an offset of (-40,-40).
			var shadowShowAlpha = LeanTween.value(_shadow.GameObject, x => { _shadow.Alpha = x; }, 0f, 1f,
				_stethoscopeShowTime * 3f);
			var shadowZoom = LeanTween.value(_shadow.GameObject, x => { _shadow.Scale = x * Vector2.one; }, 1.2f,
				1f, _stethoscopeShowTime);
			var shadowMove = LeanTween.value(_shadow.GameObject, x => { _shadow.Position = x; },
				_shadow.Position - new Vector2(40f, 40f),	_shadow.Position, _stethoscopeShowTime);

			_animationHandler.RegisterEx(shadowShowAlpha, "SetStethoscope");
			_animationHandler.RegisterEx(shadowZoom, "SetStethoscope");
			_animationHandler.RegisterEx(shadowMove, "SetStethoscope");

			_cord.Active = true;

			// The cord moves from y equal to minus its height to its laid-out position, taking 1.5
			// times the show time.
			var cordMove = LeanTween.value(_cord.GameObject, x => { _cord.Position = x; },
				new Vector2(_cord.Position.x, -_cord.Size.y), _cord.Position, _stethoscopeShowTime * 1.5f);

			_animationHandler.RegisterEx(cordMove, "SetStethoscope");
		}


		public bool StethoscopeIsSet()
		{
			return _stethoscope.Active;
		}


		public void SendSignal()
		{
			// Cancelling a ring still in flight means each new signal starts again at alpha 1 and
			// scale 1.
			if (_animationHandler.IsGroupExists(_signal))
			{
				_animationHandler.CancelGroup(_signal);
			}

			_signal.Active = true;

			var signalHide = LeanTween.value(_signal.GameObject, x => { _signal.Alpha = x; }, 1f, 0f, _signalZoomTime);
			var signalZoom = LeanTween.value(_signal.GameObject, x => { _signal.Scale = x * Vector2.one; }, 1f, _signalZoom, _signalZoomTime);
			// The end point shifts the sprite back by half its size growth: a size of (100,100)
			// and a zoom of 2 give a shift of (-50,-50).
			var signalMove = LeanTween.value(_signal.GameObject, x => { _signal.Position = x; },
				_signalInitPosition, _signalInitPosition - _signalInitSize * 0.5f * (_signalZoom - 1f), _signalZoomTime);

			_animationHandler.RegisterEx(signalHide, _signal, StopSignal);
			_animationHandler.RegisterEx(signalZoom, _signal, StopSignal);
			_animationHandler.RegisterEx(signalMove, _signal, StopSignal);
		}


		/// <summary>
		/// Hides the signal; it is registered on each of the three signal tweens.
		/// </summary>
		private void StopSignal(SceneItemSprite item, bool forced)
		{
			_signal.Active = false;
		}
	}
}
