/*
 * A Button that takes its highlighted, pressed and disabled sprites by name from the group of its
 * GartevikImage target, gives them to Unity's SpriteSwap, and on each state change puts the
 * material of the matching sprite onto that image. With haButtonBehavior set, the highlight is
 * drawn on a child helper image, created on first use and faded in and out, instead of through
 * SpriteState. Entering Pressed can move shiftedTransform by shiftAmount, and leaving Pressed
 * moves it back. SetDirty sets a flag that OnEnable and Update check, and ApplySprite clears it
 * once the sprites are resolved. Left-button down and up raise two extra events, and a click can
 * play a sound.
 */
using ObleNia.Audio;
using ObleNia.ResourceSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObleNia.UI
{
    /// <summary>
    /// GartevikButton component.
    /// </summary>
    [AddComponentMenu("UI/Gartevik/GartevikButton")]
    [ExecuteInEditMode]
    public class GartevikButton : Button
    {
        /// <summary>
        /// The _highlighted sprite name.
        /// </summary>
        [SerializeField]
        string _highlightedSpriteName;

        /// <summary>
        /// The _pressed sprite name.
        /// </summary>
        [SerializeField]
        string _pressedSpriteName;

        /// <summary>
        /// The _disabled sprite name.
        /// </summary>
        [SerializeField]
        string _disabledSpriteName;

        /// <summary>
        /// The ha button behavior.
        /// </summary>
        [SerializeField]
        protected bool haButtonBehavior;

        /// <summary>
        /// The transition time.
        /// </summary>
        [SerializeField]
        protected float transitionTime;

        /// <summary>
        /// The shifted transform.
        /// </summary>
        [SerializeField]
        protected Transform shiftedTransform;

        /// <summary>
        /// The shift amount.
        /// </summary>
        [SerializeField]
        protected Vector3 shiftAmount;

        /// <summary>
        /// The sound click.
        /// </summary>
        [SerializeField]
        public string soundClick;

        /// <summary>
        /// The _helper gartevik image.
        /// </summary>
        GartevikImage _helperGartevikImage;

        /// <summary>
        /// The _highlighted sprite.
        /// </summary>
        LoadedSprite _highlightedSprite;

        /// <summary>
        /// The _pressed sprite.
        /// </summary>
        LoadedSprite _pressedSprite;

        /// <summary>
        /// The _disabled sprite.
        /// </summary>
        LoadedSprite _disabledSprite;

        /// <summary>
        /// The _prev state.
        /// </summary>
        Selectable.SelectionState _prevState;

        /// <summary>
        /// The on pointer down event.
        /// </summary>
        public readonly ButtonClickedEvent onPointerDownEvent = new ButtonClickedEvent();

        /// <summary>
        /// The on pointer up event.
        /// </summary>
        public readonly ButtonClickedEvent onPointerUpEvent = new ButtonClickedEvent();

        /// <summary>
        /// The _is dirty.
        /// </summary>
        bool _isDirty = true;

        /// <summary>
        /// Gets the helper gartevik image.
        /// </summary>
        /// <value>
        /// The helper gartevik image.
        /// </value>
        GartevikImage HelperGartevikImage
        {
            get
            {
                // The helper is created on first access only. DontSave keeps this runtime child
                // out of saved scenes and prefabs.
                if (_helperGartevikImage == null)
                {
                    GameObject helperGameObject = new GameObject("_buttonHighlightHelper", typeof (RectTransform), typeof (CanvasRenderer),
                        typeof (GartevikImage))
                    {
                        hideFlags = HideFlags.DontSave
                    };

                    // Passing false keeps the helper's local layout relative to the button. Being
                    // first sibling, it is drawn before the other children, so it sits behind
                    // them.
                    helperGameObject.transform.SetParent(gameObject.transform, false);
                    helperGameObject.transform.SetAsFirstSibling();

                    _helperGartevikImage = helperGameObject.GetComponent<GartevikImage>();
                    // The helper copies blend and highlight settings from TargetImage, so this
                    // getter needs a GartevikImage target graphic, or it throws here.
                    _helperGartevikImage.Blend = TargetImage.Blend;
                    _helperGartevikImage.HighlightIntensity = TargetImage.HighlightIntensity;
                    // The helper does not take raycasts, so pointer events still reach the button.
                    // It starts disabled, and DoStateTransition enables it on highlight.
                    _helperGartevikImage.raycastTarget = false;
                    _helperGartevikImage.enabled = false;
                }

                return _helperGartevikImage;
            }
        }

        /// <summary>
        /// Gets the target image.
        /// </summary>
        /// <value>
        /// The target image.
        /// </value>
        public GartevikImage TargetImage
        {
            // The 'as' cast gives null for any other Graphic type, which is why ApplySprite and
            // DoStateTransition check for null before doing their own work.
            get { return targetGraphic as GartevikImage; }
        }

        /// <summary>
        /// Gets or sets the name of the highlighted sprite.
        /// </summary>
        /// <value>
        /// The name of the highlighted sprite.
        /// </value>
        public string HighlightedSpriteName
        {
            get { return _highlightedSpriteName; }
            set { _highlightedSpriteName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the pressed sprite.
        /// </summary>
        /// <value>
        /// The name of the pressed sprite.
        /// </value>
        public string PressedSpriteName
        {
            get { return _pressedSpriteName; }
            set { _pressedSpriteName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the disabled sprite.
        /// </summary>
        /// <value>
        /// The name of the disabled sprite.
        /// </value>
        public string DisabledSpriteName
        {
            get { return _disabledSpriteName; }
            set { _disabledSpriteName = value; }
        }

        /// <summary>
        /// Only marks the sprites as stale; they are resolved again on the next OnEnable or Update,
        /// not here.
        /// </summary>
        public void SetDirty()
        {
            _isDirty = true;
        }

        /// <summary>
        /// Raises the enable event.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            // Touching HelperGartevikImage creates the helper if it does not exist yet, so with
            // haButtonBehavior an enabled button always has one, hidden unless it is highlighted.
            if (currentSelectionState != SelectionState.Highlighted && haButtonBehavior)
            {
                HelperGartevikImage.enabled = false;
            }

            if (_isDirty)
            {
                ApplySprite();
            }
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        protected void Update()
        {
            // Polled every frame and, with ExecuteInEditMode, in the editor as well.
            if (_isDirty)
            {
                ApplySprite();
            }
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            // The sound plays only for a left-button click on an active, interactable button, and
            // before base.OnPointerClick raises onClick.
            if (!string.IsNullOrEmpty(soundClick) && eventData.button == PointerEventData.InputButton.Left && IsActive() &&
                IsInteractable())
            {
                SoundPlayer.Instance.Play(soundClick);
            }

            base.OnPointerClick(eventData);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            // Base runs first for every mouse button, so Selectable's own press handling is kept;
            // only left-button presses reach onPointerDownEvent.
            base.OnPointerDown(eventData);

            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            onPointerDownEvent.Invoke();
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            // Same pattern as OnPointerDown: base handling always runs, and only left-button
            // releases raise onPointerUpEvent.
            base.OnPointerUp(eventData);

            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            onPointerUpEvent.Invoke();
        }

        /// <summary>
        /// Applies the sprite.
        /// </summary>
        public void ApplySprite()
        {
            // Sprites are only resolved for the SpriteSwap transition with a GartevikImage target;
            // otherwise the dirty flag stays set and this runs again on every Update.
            if (transition != Transition.SpriteSwap || TargetImage == null)
            {
                return;
            }

            // The target image's group chooses which group resource supplies all three sprite
            // names.
            string group = TargetImage.Group;

            if (string.IsNullOrEmpty(group))
            {
                // With no group, all three sprites are cleared, so SpriteSwap falls back to the
                // image's own sprite in every state.
                _highlightedSprite = null;
                _pressedSprite = null;
                _disabledSprite = null;
            }
            else
            {
                // The manager is chosen by the target's ResType, and HasResource is checked before
                // GetResource so that a group that was never loaded gives null.
                IResManager<IGraphGroupResource> targetImage = ResManagerProvider.Get<IGraphGroupResource>(TargetImage.ResType);
                IGraphGroupResource graphRes = !targetImage.HasResource(group, null)
                    ? null
                    : targetImage.GetResource(group);

                // If the group resource is missing, the three fields keep whatever was resolved
                // before.
                if (graphRes != null)
                {
                    _highlightedSprite = graphRes.GetLoadedSprite(_highlightedSpriteName);
                    _pressedSprite = graphRes.GetLoadedSprite(_pressedSpriteName);
                    _disabledSprite = graphRes.GetLoadedSprite(_disabledSpriteName);
                }
            }

            // Starting from a new SpriteState leaves any sprite that was not found as null, so
            // that state shows the image's base sprite.
            var state = new SpriteState();

            // With haButtonBehavior the highlighted sprite is left out, because the helper image
            // draws the highlight on top.
            if (!haButtonBehavior && _highlightedSprite != null)
            {
                state.highlightedSprite = _highlightedSprite.sprite;
            }

            if (_pressedSprite != null)
            {
                state.pressedSprite = _pressedSprite.sprite;
            }

            if (_disabledSprite != null)
            {
                state.disabledSprite = _disabledSprite.sprite;
            }

            spriteState = state;

            // The flag is cleared only after the new SpriteState is assigned.
            _isDirty = false;
        }

        /// <summary>
        /// Sets the material of the current sprite first, then changes it per state, keeps the
        /// helper image and the shifted transform in step, and records the state so the next call
        /// can tell where it came from.
        /// </summary>
        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            if (TargetImage != null)
            {
                // With no loaded sprite on the target, the custom work and the _prevState update
                // are skipped and only the base transition runs.
                LoadedSprite targetImageLoadedSprite = TargetImage.LoadedSprite;

                if (targetImageLoadedSprite != null)
                {
                    // Resetting to the base sprite's material first means each case starts from
                    // the same material.
                    ApplyMaterialToTargetImage(targetImageLoadedSprite);

                    switch (state)
                    {
                        case SelectionState.Highlighted:
                        {
                            if (haButtonBehavior)
                            {
                                if (_highlightedSprite != null)
                                {
                                    HelperGartevikImage.enabled = true;
                                    HelperGartevikImage.LoadedSprite = _highlightedSprite;
                                    HelperGartevikImage.SetNativeSize();

                                    // Coming back from Pressed, where the helper was hidden at
                                    // once, it reappears at full alpha. From any other state it
                                    // starts at alpha 0 and fades to 1 over transitionTime.
                                    if (_prevState == SelectionState.Pressed)
                                    {
                                        Color col = HelperGartevikImage.canvasRenderer.GetColor();
                                        col.a = 1;
                                        HelperGartevikImage.canvasRenderer.SetColor(col);
                                    }
                                    else
                                    {
                                        Color col = HelperGartevikImage.canvasRenderer.GetColor();
                                        col.a = 0;
                                        HelperGartevikImage.canvasRenderer.SetColor(col);
                                        HelperGartevikImage.CrossFadeAlpha(1, transitionTime, false);
                                    }
                                }
                            }
                            else
                            {
                                // Without haButtonBehavior the highlight shows only as a material
                                // change, falling back to the base sprite's material when no
                                // highlighted sprite was resolved.
                                ApplyMaterialToTargetImage(_highlightedSprite != null
                                    ? _highlightedSprite
                                    : targetImageLoadedSprite);
                            }

                            break;
                        }

                        case SelectionState.Pressed:
                        {
                            ApplyMaterialToTargetImage(_pressedSprite != null ? _pressedSprite : targetImageLoadedSprite);

                            if (haButtonBehavior)
                            {
                                // A duration of 0 hides the highlight helper at once while the
                                // button is held.
                                HelperGartevikImage.CrossFadeAlpha(0, 0, false);
                            }

                            // The offset is added on entering Pressed and taken off below on the
                            // first change to another state. For example, with shiftAmount
                            // (0,-2,0) a y of 10 goes to 8 when pressed and back to 10 after.
                            if (shiftedTransform != null && shiftAmount != Vector3.zero)
                            {
                                shiftedTransform.localPosition += shiftAmount;
                            }

                            break;
                        }
                        case SelectionState.Disabled:
                        {
                            ApplyMaterialToTargetImage(_disabledSprite != null ? _disabledSprite : targetImageLoadedSprite);

                            break;
                        }
                        // Covers Normal and any other state not handled above, and restores the
                        // base sprite's material.
                        default:
                        {
                            ApplyMaterialToTargetImage(targetImageLoadedSprite);

                            if (haButtonBehavior)
                            {
                                // The helper fades out only when the previous state was
                                // Highlighted; from other states it is already hidden.
                                if (_prevState == SelectionState.Highlighted)
                                {
                                    HelperGartevikImage.CrossFadeAlpha(0, transitionTime, false);
                                }
                            }

                            break;
                        }
                    }

                    // This undoes the Pressed offset and runs for any state that follows Pressed,
                    // such as Highlighted or Normal.
                    if (shiftedTransform != null && shiftAmount != Vector3.zero && state != SelectionState.Pressed &&
                        _prevState == SelectionState.Pressed)
                    {
                        shiftedTransform.localPosition -= shiftAmount;
                    }

                    // Recorded after all the checks above, which compare against the previous
                    // state.
                    _prevState = state;
                }

                // On an inactive object, base.DoStateTransition is skipped after the material and
                // helper updates above.
                if (!gameObject.activeInHierarchy)
                {
                    return;
                }
            }

            // Base performs the Unity transition, such as the SpriteSwap built from spriteState in
            // ApplySprite.
            base.DoStateTransition(state, instant);
        }

        protected void ApplyMaterialToTargetImage(LoadedSprite sprite)
        {
            // UISprite resources give their uiMaterial and every other type gives its
            // spriteMaterial. Both TargetImage and sprite must be non-null.
            TargetImage.MaterialExtension.Apply(sprite.type == ResourceType.UISprite ? sprite.uiMaterial : sprite.spriteMaterial);
        }
    }
}
