/*
 * Models a cutting tool turned around the centre of a circular patch sprite. The constructor
 * splits the patch into count pieces laid out on two rows of a thin strip. ResetSteklorez rewinds
 * the angle and rebuilds generatedTexture, so it must run before Rotate cuts. StartRotate, Rotate
 * and StopRotate follow a drag: Rotate turns the handle and thumb with the pointer and, while
 * cutting, reveals the pieces passed over by painting them into the texture. Removal is a
 * two-stage tween chain on the injected animation handler, so InitSteklorezAnimationHandler must
 * come first, and the chain ends by raising FinishRemoveSteklorezEvent.
 */
using System.Collections.Generic;
using Game.Scene;
using ObleNia;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.DisplayStand
{
	public class Steklorez
	{
		public SceneItemSprite thumb;
		public SceneItemSprite patch;
		public List<PatchPiece> patchPieces;
		/// <summary>
		/// Set by StartRotate and cleared by StopRotate, ResetSteklorez and SolveSteklorez; nothing
		/// in this class reads it.
		/// </summary>
		public bool isRotate;
		public Texture2D generatedTexture;
		public SoundStopper soundStopper;

		public readonly SceneItemSprite glass;

		private readonly SceneItemSprite _prisoska;
		private readonly SceneItemSprite _ruchka;
		private readonly SceneItemSprite _groove;
		private readonly SceneItemSprite _glassCutted;
		private readonly SceneItemSprite _glassCutted2;

		/// <summary>
		/// Largest fraction of the ring that a single jump between pieces may skip and still reveal
		/// the pieces in between.
		/// </summary>
		private readonly float _border;
		private readonly Vector2 _center;
		/// <summary>
		/// Accumulated turn, kept in [0, 360).
		/// </summary>
		private float _angle;
		private float _lastAngle;
		/// <summary>
		/// A value of -1 means no piece has been recorded since a reset or StartRotate, so the next
		/// cutting step only records its piece.
		/// </summary>
		private int _lastPiece;

		private readonly float _showHideEffectTime;
		private readonly float _moveEffectTime;
		private readonly float _height;

		private IAnimationHandler _animationHandler;

		public Steklorez(SceneItemSprite thumb, SceneItemSprite steklorezPatch, SceneItemSprite prisoska,
						 SceneItemSprite ruchka, SceneItemSprite glass, SceneItemSprite groove,
						 SceneItemSprite glassCutted, SceneItemSprite glassCutted2, int count, 
						 float border, float height, GameLocation scene, string soundName)
		{
			this.thumb = thumb;
			patch = steklorezPatch;
			_prisoska = prisoska;
			_ruchka = ruchka;
			this.glass = glass;
			_groove = groove;
			_glassCutted = glassCutted;
			_glassCutted2 = glassCutted2;
			_border = border;
			_height = height;
			_center = patch.Position + patch.Size * 0.5f;
			soundStopper = new SoundStopper(scene, soundName);

			_showHideEffectTime = 0.5f;
			_moveEffectTime = 0.5f;

			// Each piece covers the horizontal span between the cosine projections of two
			// consecutive angles; pieces up to 180 degrees sit on the row at y = thick, the rest
			// on row 0. With count 4 and a patch 100 by 20 (radius 50, thick 10), the pieces come
			// out at about x 50 and x 0 on row 10, then x 0 and x 50 on row 0, each 50 wide.
			var angle = 360f / count;
			var thick = patch.Size.y * 0.5f;
			var horizontalRadius = patch.Size.x * 0.5f;
			patchPieces = new List<PatchPiece>(count);
			var h = Mathf.Floor(horizontalRadius);
			for (var p = 1; p <= count; p++)
			{
				var ang = p * angle;
				var curH = Mathf.Floor(horizontalRadius * Mathf.Cos(ang * Mathf.Deg2Rad));
				var x = horizontalRadius + (ang > 180f ? h : curH);
				var y = ang <= 180f ? thick : 0f;
				patchPieces.Add(new PatchPiece(new Rect(x, y, Mathf.Abs(h - curH), thick)));
				h = curH;
			}
		}

		public void InitSteklorezAnimationHandler(IAnimationHandler animationHandler)
		{
			_animationHandler = animationHandler;
		}

		public event System.Action FinishRemoveSteklorezEvent = () => { };


		public void ResetSteklorez()
		{
			thumb.Active = false;

			_prisoska.Active = false;
			_ruchka.Active = false;
			_groove.Active = false;
			_glassCutted.Active = false;
			_glassCutted2.Active = false;
			isRotate = false;
			soundStopper.StopImmediately();

			for (var i = patchPieces.Count - 1; i >= 0; i--)
			{
				patchPieces[i].ResetPatchPiece();
			}

			// Row 1 holds pieces whose rect y is non-zero and row 0 holds the rest, matching the
			// ypos choice in Rotate; every pixel starts clear.
			var width = (int) patch.Size.x;
			var height = 2;
			generatedTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
			for (var y = 0; y < height; y++)
			{
				for (var x = 0; x < width; x++)
				{
					generatedTexture.SetPixel(x, y, Color.clear);
				}
			}
			generatedTexture.Apply();
			_angle = 0f;
			_lastAngle = 0f;
			_lastPiece = -1;

			glass.Alpha = 1f;
			patch.Alpha = 1f;
			_groove.Alpha = 1f;
			_glassCutted.Alpha = 1f;
			_glassCutted2.Alpha = 1f;
		}

		public void StartRotate(Vector2 pos)
		{
			isRotate = true;
			_lastAngle = Helper.FindAngle(_center, pos);
			_lastPiece = -1;
		}

		public void Rotate(Vector2 pos, bool cutting)
		{
			var ang = Helper.FindAngle(_center, pos);
			// The raw difference is wrapped into (-180, 180] so that crossing the 0/360 seam
			// counts as a small step: going from 350 to 10 gives -340, which is corrected to +20.
			var delta = ang - _lastAngle;
			if (delta > 180f)
				delta -= 360f;
			else if (delta <= -180f)
				delta += 360f;
			if (!delta.Equals(0f))
			{
				_angle += delta;
				if (_angle >= 360f)
					_angle -= 360f;
				else if (_angle < 0f)
					_angle += 360f;
				_lastAngle = ang;

				_ruchka.SetAngle(_center, _angle);
				thumb.SetAngle(_center, _angle);
				soundStopper.Start();

				if (!cutting)
					return;

				var n = patchPieces.Count;
				// Index of the sector under the current angle: with 8 pieces each spans 45
				// degrees, so an angle of 100 gives piece 2.
				var piece = (int) (_angle / (360f / n));
				if (_lastPiece >= 0 && _lastPiece != piece)
				{
					// d1 is the forward ring distance from the last piece to the new one and d2
					// the backward distance; with n 8, last 2 and piece 4 they are 2 and 6.
					var d1 = (piece - _lastPiece + n) % n;
					var d2 = (_lastPiece - piece + n) % n;
					// Only a jump whose shorter distance, as a fraction of the ring, is at most
					// _border reveals anything; with 8 pieces and a border of 0.25, up to 2 steps
					// pass.
					if ((float)Mathf.Min(d1, d2) / n <= _border)
					{
						for (var i = piece; i != _lastPiece; )
						{
							// The walk starts at the new piece and steps toward the last one,
							// handling each index after stepping, so the current piece is left out
							// and the last one included: for last 2 and piece 4 the step is -1,
							// visiting 3 then 2.
							i = (i + n + (d1 > d2 ? 1 : -1)) % n;
							var pi = patchPieces[i];
							if (!pi.IsVisible)
							{
								pi.Appearance();
								var c = Color.clear;
								var xmin = (int) pi.pieceRect.x;
								var xmax = xmin + (int) pi.pieceRect.width;
								var ypos = pi.pieceRect.y.Equals(0f) ? 0 : 1;
								for (var x = xmin; x < xmax; x++)
								{
									// The piece's alpha goes into the red channel only, while the
									// pixel's alpha stays 0 from Color.clear.
									c.r = pi.alpha;
									generatedTexture.SetPixel(x, ypos, c);
								}
								generatedTexture.Apply();
							}
						}
					}
				}
				// Recorded even when the jump exceeded _border, so the next step is measured from
				// here.
				_lastPiece = piece;
			}
			else
			{
				// A call with no change in angle stops the sound, so holding the pointer still
				// silences it.
				soundStopper.Stop();
			}
		}

		public void StopRotate()
		{
			isRotate = false;
			soundStopper.Stop();
		}

		public void StartRemoveSteklorez()
		{
			thumb.Disabled = true;

			// These sprites start at alpha 0, so the tweens below fade them in while glass and
			// patch fade out over _showHideEffectTime.
			_groove.Active = true;
			_groove.Alpha = 0f;
			_glassCutted.Active = true;
			_glassCutted.Alpha = 0f;
			_glassCutted2.Active = true;
			_glassCutted2.Alpha = 0f;

			var fd = LeanTween.value(glass.GameObject, (x) => glass.Alpha = x, glass.Alpha, 0f, _showHideEffectTime);
			var st = LeanTween.value(patch.GameObject, (x) => patch.Alpha = x, patch.Alpha, 0f, _showHideEffectTime);
			var gt = LeanTween.value(_groove.GameObject, (x) => _groove.Alpha = x, _groove.Alpha, 1f, _showHideEffectTime);
			var gct = LeanTween.value(_glassCutted.GameObject, 
				(x) => _glassCutted.Alpha = x, _glassCutted.Alpha, 1f, _showHideEffectTime);
			var gc2t = LeanTween.value(_glassCutted2.GameObject, 
				(x) => _glassCutted2.Alpha = x, _glassCutted2.Alpha, 1f, _showHideEffectTime);

			// All five tweens share one group name and the RemoveSteklorez callback, which starts
			// the slide stage.
			_animationHandler.RegisterEx(fd, "StartRemoveSteklorez", RemoveSteklorez);
			_animationHandler.RegisterEx(st, "StartRemoveSteklorez", RemoveSteklorez);
			_animationHandler.RegisterEx(gt, "StartRemoveSteklorez", RemoveSteklorez);
			_animationHandler.RegisterEx(gct, "StartRemoveSteklorez", RemoveSteklorez);
			_animationHandler.RegisterEx(gc2t, "StartRemoveSteklorez", RemoveSteklorez);
		}

		void RemoveSteklorez(string group, bool forced)
		{
			// A forced completion leaves the sprites as they are and starts no slide.
			if (forced)
				return;

			glass.Active = false;
			patch.Active = false;

			// Groove, first cut glass, thumb and _prisoska slide down by _height; _glassCutted2 is
			// not moved and stays active afterwards.
			var gt = LeanTween.value(_groove.GameObject, (x) => _groove.Position = x, _groove.Position,
				_groove.Position - new Vector2(0, _height), _moveEffectTime);
			var gct = LeanTween.value(_glassCutted.GameObject, (x) => _glassCutted.Position = x, _glassCutted.Position,
				_glassCutted.Position - new Vector2(0, _height), _moveEffectTime);
			var st = LeanTween.value(thumb.GameObject, (x) => thumb.Position = x, thumb.Position,
				thumb.Position - new Vector2(0, _height), _moveEffectTime);
			var prt = LeanTween.value(_prisoska.GameObject, (x) => _prisoska.Position = x, _prisoska.Position,
				_prisoska.Position - new Vector2(0, _height), _moveEffectTime);
			var rt = LeanTween.value(_ruchka.GameObject, (x) => _ruchka.Position = x, _ruchka.Position,
				thumb.Position - new Vector2(0, _height), _moveEffectTime);

			_animationHandler.RegisterEx(gt, "RemoveSteklorez", StopRemoveSteklorez);
			_animationHandler.RegisterEx(gct, "RemoveSteklorez", StopRemoveSteklorez);
			_animationHandler.RegisterEx(st, "RemoveSteklorez", StopRemoveSteklorez);
			_animationHandler.RegisterEx(prt, "RemoveSteklorez", StopRemoveSteklorez);
			_animationHandler.RegisterEx(rt, "RemoveSteklorez", StopRemoveSteklorez);
		}

		void StopRemoveSteklorez(string group, bool forced)
		{
			if (forced)
				return;

			_groove.Active = false;
			_glassCutted.Active = false;
			thumb.Active = false;
			_prisoska.Active = false;
			_ruchka.Active = false;

			// The event starts as an empty delegate, so raising it works with no subscribers.
			FinishRemoveSteklorezEvent?.Invoke();
		}

		public void ShowSteklorez()
		{
			thumb.Active = true;
			_prisoska.Active = true;
			_ruchka.Active = true;
		}

		public void SolveSteklorez()
		{
			// Jumps straight to the end state: pending tweens are cancelled, only _glassCutted2
			// stays shown at full alpha, and FinishRemoveSteklorezEvent is not raised.
			_animationHandler.CancelAll();

			glass.Active = false;
			patch.Active = false;
			_groove.Active = false;
			_glassCutted.Active = false;
			thumb.Active = false;
			_prisoska.Active = false;
			_ruchka.Active = false;

			_glassCutted2.Active = true;
			_glassCutted2.Alpha = 1f;

			isRotate = false;
			soundStopper.StopImmediately();
		}
	}
}
