/*
 * Shows one number on a ring as a set of child sprites whose colors it drives. ResetData makes
 * them transparent white, Show and Hide fade their alpha through the handler given by
 * SetAnimationHandler, and Highlight switches between a glow color and white.
 */
using ObleNia;
using UnityEngine;


namespace MiniGames.OldWoodenDoor {

public class Value : MonoBehaviour {
	private	readonly static Color		Glow = new Color32( 240, 255, 0, 255 );
	private                 IAnimationHandler _animationHandler;
	private					SpriteRenderer[] _renderers;
	private					bool			_highlight;

	public bool Highlight {
		get { return _highlight; }
		// Writes an opaque color, replacing any faded alpha, and skips unchanged values; ResetData
		// clears the flag without recoloring.
		set {
			if ( _highlight == value )
				return;

			var col	= value ? Glow : Color.white;

			for ( var i = 0; i < _renderers.Length; ++i )
				_renderers[i].color = col;

			_highlight	= value;
		}
	}
	
	public void ResetData() {
		for ( var i = 0; i < _renderers.Length; ++i ) {
			var r	= _renderers[i];
			var c	= Color.white;
			c.a		= 0;
			r.color	= c;
			_highlight	= false;
		}
	}

	public void SetAnimationHandler(IAnimationHandler animationHandler) {
		_animationHandler = animationHandler;
	}

	public void Show( float timer ) {
		var colorTween = LeanTween.value( gameObject, alpha => {
			for ( var i = 0; i < _renderers.Length; ++i ) {
				var	r	= _renderers[i];
				var c	= r.color;
				c.a		= Mathf.Clamp01( alpha );
				r.color	= c;
			}
		}, 0.0f, 1.0f, timer );

		_animationHandler.RegisterEx(colorTween, "DigitShow");
	}

	public void Hide( float timer ) {
		var colorTween = LeanTween.value( gameObject, alpha => {
			for ( var i = 0; i < _renderers.Length; ++i ) {
				var	r	= _renderers[i];
				var c	= r.color;
				c.a		= Mathf.Clamp01( alpha );
				r.color	= c;
			}
		}, 1.0f, 0.0f, timer );
		
		_animationHandler.RegisterEx(colorTween, "DigitHide");
	}

	/// <summary>
	/// Renderers are collected once here, so sprites added as children later are not colored.
	/// </summary>
	protected void Awake() {
		_renderers = GetComponentsInChildren<SpriteRenderer>();
	}
}

}
