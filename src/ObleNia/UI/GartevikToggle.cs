/*
 * A Toggle whose highlighted, pressed and disabled sprites are named here and loaded from the
 * group and resource type of its GartevikImage target. ApplySprite fills the toggle's SpriteState;
 * while it stays dirty, OnEnable and Update keep calling it. On each state change the target
 * image's material is reset, and for formats other than png it is swapped to the material of that
 * state's sprite.
 */
using ObleNia.ResourceSystem;
using UnityEngine;
using UnityEngine.UI;

namespace ObleNia.UI
{
	[AddComponentMenu("UI/Gartevik/GartevikToggle")]
	[ExecuteInEditMode]
	public class GartevikToggle : Toggle
	{
		[SerializeField] private string _highlightedSpriteName;
		[SerializeField] private string _pressedSpriteName;
		[SerializeField] private string _disabledSpriteName;
		private LoadedSprite _highlightedSprite;
		private LoadedSprite _pressedSprite;
		private LoadedSprite _disabledSprite;

		private bool _isDirty = true;

		//__________________________________________________________________________________________________________________
		public GartevikImage TargetImage
		{
			// Null when the target graphic is not a GartevikImage; sprite swapping and material
			// changes then do nothing.
			get { return targetGraphic as GartevikImage; }
		}

		public string HighlightedSpriteName
		{
			get { return _highlightedSpriteName; }
			set
			{
				// Setting a name does not reload the sprites; call SetDirty so the next Update
				// applies it.
				_highlightedSpriteName = value;
			}
		}

		public string PressedSpriteName
		{
			get { return _pressedSpriteName; }
			set
			{
				_pressedSpriteName = value;
			}
		}

		public string DisabledSpriteName
		{
			get { return _disabledSpriteName; }
			set
			{
				_disabledSpriteName = value;
			}
		}

		public void SetDirty()
		{
			_isDirty = true;
		}

		//! unity callbacks
		protected override void OnEnable()
		{
			base.OnEnable();

			if (_isDirty)
				ApplySprite();
		}

		protected void Update()
		{
			if (_isDirty)
				ApplySprite();
		}

		public void ApplySprite()
		{
			// This returns early and leaves the component dirty, so Update tries again every frame
			// until sprite swapping and a GartevikImage are set up.
			if (transition != Transition.SpriteSwap || TargetImage == null)
				return;

			string groupName = TargetImage.Group;
			if (string.IsNullOrEmpty(groupName))
			{
				// With no group there is nothing to look names up in, so all three state sprites
				// are cleared.
				_highlightedSprite = null;
				_pressedSprite = null;
				_disabledSprite = null;
			}
			else
			{
				IGraphGroupResource resGroup =
					ResManagerProvider.Get<IGraphGroupResource>(TargetImage.ResType)
						.GetResource(groupName);

				// If the group is not found, the state sprites loaded earlier are kept.
				if (resGroup != null)
				{
					_highlightedSprite = resGroup.GetLoadedSprite(_highlightedSpriteName, false);
					_pressedSprite = resGroup.GetLoadedSprite(_pressedSpriteName, false);
					_disabledSprite = resGroup.GetLoadedSprite(_disabledSpriteName, false);
				}
			}

			// A new SpriteState, so any state without a loaded sprite has no sprite set.
			SpriteState spriteState = new SpriteState();
			if (_highlightedSprite != null)
				spriteState.highlightedSprite = _highlightedSprite.sprite;
			if (_pressedSprite != null)
				spriteState.pressedSprite = _pressedSprite.sprite;
			if (_disabledSprite != null)
				spriteState.disabledSprite = _disabledSprite.sprite;
			this.spriteState = spriteState;

			_isDirty = false;
		}

		protected override void DoStateTransition(SelectionState state, bool instant)
		{
			if (TargetImage != null)
			{
				// The default material is set first, so png format keeps it and each state below
				// then overrides it.
				this.TargetImage.material = TargetImage.defaultMaterial;

				if (AppGlobal.GraphResProfile.Format != GraphResourcesFormats.png)
				{
					// Each state uses the material of its own sprite if loaded, else the image's
					// current sprite material, else the default material.
					var loadedSprite = TargetImage.LoadedSprite;
					switch (state)
					{
						case SelectionState.Normal:
							this.TargetImage.material = loadedSprite != null
								? loadedSprite.spriteMaterial
								: this.TargetImage.defaultMaterial;
							break;

						case SelectionState.Highlighted:
							this.TargetImage.material = _highlightedSprite != null
								? _highlightedSprite.spriteMaterial
								: loadedSprite != null
									? loadedSprite.spriteMaterial
									: this.TargetImage.defaultMaterial;
							break;

						case SelectionState.Pressed:
							this.TargetImage.material = _pressedSprite != null
								? _pressedSprite.spriteMaterial
								: loadedSprite != null
									? loadedSprite.spriteMaterial
									: this.TargetImage.defaultMaterial;
							break;

						case SelectionState.Disabled:
							this.TargetImage.material = _disabledSprite != null
								? _disabledSprite.spriteMaterial
								: loadedSprite != null
									? loadedSprite.spriteMaterial
									: this.TargetImage.defaultMaterial;
							break;

						default:
							this.TargetImage.material = loadedSprite != null
								? loadedSprite.spriteMaterial
								: this.TargetImage.defaultMaterial;
							break;
					}
				}


				// On an inactive object the material is set but the base transition is skipped.
				if (!gameObject.activeInHierarchy)
					return;
			}

			base.DoStateTransition(state, instant);
		}
	}
}
