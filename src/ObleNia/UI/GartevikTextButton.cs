/*
 * A GartevikButton that also recolours a linked Text for each selection state. The colour the text
 * has when the button is enabled is kept as the Normal colour, and the other states use the
 * colours set in the inspector.
 */
using ObleNia.ResourceSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ObleNia.UI
{
	[AddComponentMenu("UI/Gartevik/GartevikTextButton")]
	public class GartevikTextButton : GartevikButton
	{
		[SerializeField] private Text _text;

		[SerializeField] private bool _useDifferentColorsForStates;
		private Color _baseColor;
		[SerializeField] private Color _highlightedColor = Color.white;
		[SerializeField] private Color _pressedColor = Color.white;
		[SerializeField] private Color _disabledColor = Color.white;

		public string Text
		{
			get { return _text.text; }
			set { _text.text = value; }
		}

		protected override void OnEnable()
		{
			// Taken before base.OnEnable, so a transition run during enabling can already go back
			// to this colour.
			if(_text != null)
				_baseColor = _text.color;

			base.OnEnable();
		}

		protected override void DoStateTransition(SelectionState state, bool instant)
		{
			if (_text != null && _useDifferentColorsForStates)
			{
				switch (state)
				{
					case SelectionState.Normal:
						_text.color = _baseColor;
						break;

					case SelectionState.Highlighted:
						_text.color = _highlightedColor;
						break;

					case SelectionState.Pressed:
						_text.color = _pressedColor;
						break;
						
					case SelectionState.Disabled:
						_text.color = _disabledColor;
						break;
				}
				
				// Marks the text's mesh for rebuilding so the new colour is drawn.
				_text.SetVerticesDirty();
			}
				
			// Any state not listed above leaves the text colour unchanged.
			base.DoStateTransition(state, instant);
		}
	}
}
