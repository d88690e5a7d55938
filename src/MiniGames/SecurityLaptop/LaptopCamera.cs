/*
 * Drives one camera tile of a laptop mini-game: it swaps between two indicator sprites and uses
 * LeanTween tweens to animate a symbol centred in the tile, its glow and a faint duplicate of it.
 * Initialize must run first, and SetAnimationHandler before any effect starts, because every tween
 * is registered through that handler under a group named by effect kind plus camera id. Only one
 * effect is tracked at a time in _effect, and starting another cancels the tracked group if it
 * still exists. A finished turn effect raises the static OnTurn event and a finished good effect
 * raises OnMatch, while the fail effect returns the tile to its hidden starting pose and unlocks
 * it.
 */
using System;
using ObleNia;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.SecurityLaptop
{
    public class LaptopCamera : MonoBehaviour
    {
        public delegate void TurnEventHandler(LaptopCamera sender, bool off);
        public delegate void MatchEventHandler(LaptopCamera sender);

        private const string TurnEffectGroup = "TurnEffect";
        private const string FailEffectGroup = "FailEffect";
        private const string GoodEffectGroup = "GoodEffect";
        private const float ZoomTime = 0.2f;
        private const float FailZoomTime = 0.3f;
        private const float GoodZoomTime = 0.6f;
        private const float PauseFailTime = 0.5f;
        /// <summary>
        /// Hidden pose of the symbol: twice as wide and zero high, paired with fully transparent
        /// white, so a turn-on tween grows it from a flat line to scale one.
        /// </summary>
        private readonly Vector2 _turnZoom = new Vector2(2f, 0f);
        private readonly Color _turnColor = new Color(1f, 1f, 1f, 0f);
        private readonly Vector2 _failZoom = new Vector2(1f, 0f);
        private readonly Color _failColor = new Color(1f, 0f, 0f, 1f);
        private readonly Vector2 _goodZoom = new Vector2(3f, 3f);
        private readonly Color _goodColor = new Color(0.98f, 0.94f, 0f, 1f);
        /// <summary>
        /// Resting alpha of the duplicate between effects; the good effect fades from this value to
        /// zero.
        /// </summary>
        private readonly float _duplicateAlpha = 0.2f;

        private SceneItemRect _item;
        private int _id;
        private ISceneItem[] _indicators;
        private SceneItemSprite _glow;
        private SceneItemSprite _symbol;
        private SceneItemSprite _duplicate;
        private int _symbolid;
        private Rect _rect;
        private bool _init;
        /// <summary>
        /// Index into _indicators, 0 or 1; 0 is what TurnOff reports as true.
        /// </summary>
        private int _state;
        /// <summary>
        /// Set by the fail, good and cheat paths; only the fail effect's completion clears it
        /// again.
        /// </summary>
        private bool _lock;
        /// <summary>
        /// Group name of the tween currently running for this camera, or empty once its completion
        /// callback has run.
        /// </summary>
        private String _effect;
        private Vector2 _symbolPosition;
        private Vector2 _symbolSize;
        private Vector2 _duplicatePosition;

        /// <summary>
        /// Static, so a single subscription hears every camera; the sender argument tells them
        /// apart.
        /// </summary>
        public static event TurnEventHandler OnTurn;
        public static event MatchEventHandler OnMatch;

        public IAnimationHandler AnimationHandler { get; private set; }

        public SceneItemSprite camOff;
        public SceneItemSprite camOn;
        public SceneItemSprite glow;

        public int ID
        {
            get { return _id; }
        }
        public int symbolID
        {
            get { return _symbolid; }
        }
        public bool locked
        {
            get { return _lock; }
        }
        /// <summary>
        /// Built from the item's position and size on first read and cached, so a later move of the
        /// item is not reflected.
        /// </summary>
        public Rect Rect
        {
            get
            {
                if (!_init)
                {
                    _rect = new Rect(_item.Position, _item.Size);
                    _init = true;
                }
                return _rect;
            }
        }
        public bool TurnOff
        {
            get { return _state == 0; }
            // Flips the Active flag of the indicators at the old and new index instead of
            // assigning it; with index 1 shown and index 0 hidden, as after ShowDisplay, turning
            // on (state 0 to 1) shows index 0 and hides index 1. A running effect is cancelled
            // before the new turn tween starts.
            set
            {
                int newState = value ? 0 : 1;
                if (_state == newState)
                {
                    return;
                }
                _indicators[_state].Active = !_indicators[_state].Active;
                _indicators[newState].Active = !_indicators[newState].Active;
                _state = newState;
                if (!String.IsNullOrEmpty(_effect) && AnimationHandler.IsGroupExists(_effect))
                {
                    AnimationHandler.CancelGroup(_effect);
                }
                _effect = TurnEffect(!value);
            }
        }
        /// <summary>
        /// Centres the symbol in the item: with an item of 100x80 and a symbol of 40x20, the symbol
        /// sits 30 right and 30 down from the item's position. The symbol starts hidden in its flat
        /// transparent pose, and the duplicate is centred the same way with its hot spot at its
        /// middle and alpha 0.2.
        /// </summary>
        public void Initialize(int id, ISceneItem sym, ISceneItem dup, int symid)
        {
            _id = id;
            _item = this.GetComponent<SceneItemRect>();
            _indicators = new ISceneItem[] { camOff, camOn };
            _indicators[0].Active = false;
            _indicators[1].Active = false;
            _glow = glow;
            _glow.Active = false;
            _symbol = sym as SceneItemSprite;
            _symbolSize = sym.Size;
            _symbolid = symid;
            _symbol.Active = false;
            _symbolPosition = _item.Position + (_item.Size - _symbolSize) * .5f;
            _symbol.Position = _symbolPosition;
            _symbol.Scale = _turnZoom;
            _symbol.Color = _turnColor;
            _duplicate = dup as SceneItemSprite;
            _duplicate.HotSpot = dup.Size * .5f;
            _duplicate.Active = false;
            _duplicatePosition = _item.Position + (_item.Size - dup.Size) * .5f;
            _duplicate.Position = _duplicatePosition;
            _duplicate.Scale = Vector2.one;
            _duplicate.Color = Color.white;
            _duplicate.Alpha = _duplicateAlpha;
            _state = 0;
            _lock = false;
        }

        public void SetAnimationHandler(IAnimationHandler animationHandler)
        {
            AnimationHandler = animationHandler;
        }

        public void ShowDisplay()
        {
            _indicators[1].Active = true;
        }

        /// <summary>
        /// Locks the camera, logs an error if another effect is still tracked and cancels that
        /// group before starting the fail tween.
        /// </summary>
        public void PlayFailEffect()
        {
            _lock = true;
            if (!String.IsNullOrEmpty(_effect))
            {
                Debug.LogError("Effect exists on PlayFailEffect!!!");
                if (AnimationHandler.IsGroupExists(_effect))
                {
                    AnimationHandler.CancelGroup(_effect);
                }
            }
            _effect = FailEffect();
        }

        public void PlayGoodEffect()
        {
            _lock = true;
            if (!String.IsNullOrEmpty(_effect))
            {
                Debug.LogError("Effect exists on PlayGoodEffect!!!");
                if (AnimationHandler.IsGroupExists(_effect))
                {
                    AnimationHandler.CancelGroup(_effect);
                }
            }
            _effect = GoodEffect();
        }

        /// <summary>
        /// Jumps straight to the solved look without a tween: glow and gold symbol at rest,
        /// duplicate hidden, camera locked. _effect is only cleared when the tracked group still
        /// exists, and _state is left as it was.
        /// </summary>
        public void Cheat()
        {
            if (!String.IsNullOrEmpty(_effect) && AnimationHandler.IsGroupExists(_effect))
            {
                AnimationHandler.CancelGroup(_effect);
                _effect = String.Empty;
            }
            _indicators[0].Active = true;
            _indicators[1].Active = false;
            _lock = true;
            _glow.Active = true;
            _glow.Alpha = 1f;
            _symbol.Active = true;
            _symbol.Position = _symbolPosition;
            _symbol.Scale = Vector2.one;
            _symbol.Color = _goodColor;
            _duplicate.Active = false;
        }

        private void OnTurnCallback(bool off)
        {
            // Copies the event to a local so the null check and the call use the same delegate.
            TurnEventHandler callback = OnTurn;
            if (callback != null)
            {
                callback(this, off);
            }
        }

        private void OnMatchCallback()
        {
            MatchEventHandler callback = OnMatch;
            if (callback != null)
            {
                callback(this);
            }
        }

        /// <summary>
        /// Tweens the symbol's scale between the hidden pose and one; rgb comes from the starting
        /// colour and only alpha moves toward the target. When turning on, symbol and glow are
        /// shown first so the growth is visible.
        /// </summary>
        private string TurnEffect(bool turnOn)
        {
            if (turnOn && !_symbol.Active)
            {
                _symbol.Active = true;
                _glow.Active = true;
            }
            Vector2 zoomDst = !turnOn ? _turnZoom : Vector2.one;
            Vector2 zoomSrc = _symbol.Scale;
            Color colorDst = !turnOn ? _turnColor : Color.white;
            Color colorSrc = _symbol.Color;
            Vector2 offsetPosition = Vector2.zero;
            Vector2 size = _symbolSize * .5f;
            // Scale distance along x still to cover, times factor, gives the fraction of the tween
            // left: turning on from x=2 to x=1, factor is 1, so at x=1.5 f is 0.5 and alpha is
            // halfway from 0 to 1.
            float factor = 1f / Mathf.Abs(zoomDst.x - zoomSrc.x);
            Color color = colorSrc;
            LTDescr effect = LeanTween.value(gameObject, (Vector2 zoom) =>
            {
                // Moves the sprite by half its size for each unit of scale change so it grows and
                // shrinks about its middle; at the hidden zoom (2,0) the offset is minus half the
                // width in x and plus half the height in y.
                offsetPosition.x = -(zoom.x - 1) * size.x;
                offsetPosition.y = (1 - zoom.y) * size.y;
                float f = Mathf.Clamp01(Mathf.Abs(zoomDst.x - zoom.x) * factor);
                color.a = Mathf.Lerp(colorSrc.a, colorDst.a, 1f - f);
                _symbol.Position = _symbolPosition + offsetPosition;
                _symbol.Scale = zoom;
                _symbol.Color = color;
                _glow.Color = color;
            }, zoomSrc, zoomDst, ZoomTime);
            string group = TurnEffectGroup + _id;
            // When the tween did not finish, the end values are set directly so a cancelled turn
            // still lands in its final pose; turning off then hides symbol and glow, and OnTurn
            // reports off as the opposite of turnOn.
            AnimationHandler.RegisterEx(effect, group, (string effectGroup, bool finished) =>
            {
                if (!finished)
                {
                    _symbol.Position = _symbolPosition;
                    _symbol.Scale = zoomDst;
                    _symbol.Color = colorDst;
                    _glow.Color = colorDst;
                }
                if (!turnOn && _symbol.Active)
                {
                    _symbol.Active = false;
                    _glow.Active = false;
                }
                _effect = String.Empty;
                OnTurnCallback(!turnOn);
            });
            return group;
        }

        private string FailEffect()
        {
            // Setting the red colour makes the symbol's alpha 1, so alphaSrc read below starts the
            // fade from 1.
            _symbol.Color = _failColor;
            _duplicate.Active = true;
            _duplicate.Color = _failColor;
            Vector2 zoomDst = _failZoom;
            Vector2 zoomSrc = _symbol.Scale;
            float alphaDst = 0f;
            float alphaSrc = _symbol.Color.a;
            Vector2 offsetPosition = Vector2.zero;
            Vector2 size = _symbolSize * .5f;
            // Progress and offset use y here because the fail zoom only collapses height, toward
            // (1,0), after a 0.5 s pause and over 0.3 s.
            float factor = 1f / Mathf.Abs(zoomDst.y - zoomSrc.y);
            {
                LTDescr effect = LeanTween.value(gameObject, (Vector2 zoom) =>
                {
                    offsetPosition.y = (1 - zoom.y) * size.y;
                    float f = Mathf.Clamp01(Mathf.Abs(zoomDst.y - zoom.y) * factor);
                    float alpha = Mathf.Lerp(alphaSrc, alphaDst, 1f - f);
                    _symbol.Position = _symbolPosition + offsetPosition;
                    _symbol.Scale = zoom;
                    _symbol.Alpha = alpha;
                    _glow.Alpha = alpha;
                    // The duplicate is placed from _symbolPosition, not its own resting position,
                    // so it moves exactly with the symbol during the collapse.
                    _duplicate.Position = _symbolPosition + offsetPosition;
                    _duplicate.Scale = zoom;
                    _duplicate.Alpha = alpha;
                }, zoomSrc, zoomDst, FailZoomTime).setDelay(PauseFailTime);
                {
                    string group = FailEffectGroup + _id;
                    // Runs whether or not the tween finished: symbol, duplicate and glow return to
                    // their Initialize values, index 1 is shown, state goes back to 0 and the lock
                    // is released; no event is raised.
                    AnimationHandler.RegisterEx(effect, group, (string effectGroup, bool finished) =>
                    {
                        _symbol.Active = false;
                        _symbol.Position = _symbolPosition;
                        _symbol.Scale = _turnZoom;
                        _symbol.Color = _turnColor;
                        _duplicate.Active = false;
                        _duplicate.Position = _duplicatePosition;
                        _duplicate.Scale = Vector2.one;
                        _duplicate.Color = Color.white;
                        _duplicate.Alpha = _duplicateAlpha;
                        _glow.Active = false;
                        _glow.Alpha = alphaDst;
                        _indicators[0].Active = false;
                        _indicators[1].Active = true;
                        _state = 0;
                        _effect = String.Empty;
                        _lock = false;
                    });
                    return group;
                }
            }
        }

        /// <summary>
        /// Only the duplicate animates here; the symbol is left gold and visible and the lock stays
        /// set afterwards.
        /// </summary>
        private string GoodEffect()
        {
            _duplicate.Active = true;
            _symbol.Color = _goodColor;
            _duplicate.Color = _goodColor;
            Vector2 zoomDst = _goodZoom;
            Vector2 zoomSrc = _duplicate.Scale;
            float alphaDst = 0f;
            float alphaSrc = _duplicate.Alpha;
            Vector2 offsetPosition = Vector2.zero;
            Vector2 size = _duplicate.Size * .5f;
            // From scale one to three the y distance is 2, so factor is 0.5; at zoom 2 the
            // remaining fraction is 0.5 and alpha is halfway from 0.2 to 0, that is 0.1.
            float factor = 1f / Mathf.Abs(zoomDst.y - zoomSrc.y);
            LTDescr effect = LeanTween.value(gameObject, (Vector2 zoom) =>
            {
                offsetPosition.x = -(zoom.x - 1) * size.x;
                offsetPosition.y = (1 - zoom.y) * size.y;
                float f = Mathf.Clamp01(Mathf.Abs(zoomDst.y - zoom.y) * factor);
                float alpha = Mathf.Lerp(alphaSrc, alphaDst, 1f - f);
                _duplicate.Position = _duplicatePosition + offsetPosition;
                _duplicate.Scale = zoom;
                _duplicate.Alpha = alpha;
            }, zoomSrc, zoomDst, GoodZoomTime);
            string group = GoodEffectGroup + _id;
            // Hides the duplicate, clears the tracked effect and raises OnMatch for this camera.
            AnimationHandler.RegisterEx(effect, group, (string effectGroup, bool finished) =>
            {
                _duplicate.Active = false;
                _effect = String.Empty;
                OnMatchCallback();
            });
            return group;
        }
    }
}
