/*
 * Runs one path of rotating squares: each accepted click turns a square by -90 degrees, and the
 * path is complete when every square sits at a position its bit mask allows. Init puts squares at
 * disallowed positions where any exist, finds each square's pivot and shadow, and hides the
 * highlights. Rotations and light fades, and their cancellation, go through the owner's animation
 * handler under group names built from the Init index. Instances share the static ChangeItemEvent,
 * so a rotation in any path is broadcast. Only the owning path reacts, turning its light off when
 * the new angle is wrong.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using ObleNia;
using ObleNia.Scene.SceneItems;

using Game.Scene;

namespace MiniGames.WoodenSafe
{
    public class ColorPath : MonoBehaviour
    {
        /// <summary>
        /// Durations in seconds for one quarter turn and for fading the highlights in and out.
        /// </summary>
        [SerializeField, HideInInspector]
        float _timeRotation = 0.25F;

        [SerializeField, HideInInspector]
        float _timeLightOn = 0.3F;

        [SerializeField, HideInInspector]
        float _timeLightOff = 0.1F;

        /// <summary>
        /// Squares in path order. CheckLaunchSpark walks them in this order, and Init pairs entry i
        /// with _positions[i].
        /// </summary>
        [SerializeField, HideInInspector]
        List<SceneItemSprite> _squares = null;
        [SerializeField, HideInInspector]
        List<SceneItemSprite> _highlight = null;
        /// <summary>
        /// Bit mask per square: bit k set means the square is correct at k times 90 degrees as
        /// GetPosition reads it. For example, 5 allows 0 and 180.
        /// </summary>
        [SerializeField, HideInInspector]
        List<int> _positions = null;

        IAnimationHandler _animationHandler;
        /// <summary>
        /// Per-square state keyed by scene item id. _rotCenter holds each pivot, and _rotations
        /// holds the ids currently turning, mapped to the rotate group prefix.
        /// </summary>
        Dictionary<int, Item> _map;
        Dictionary<int, Vector2> _rotCenter;
        Dictionary<int, string> _rotations;

        /// <summary>
        /// Index 0 marks a fade-in as requested and index 1 a fade-out. DoLight uses them to skip
        /// repeats and cancel the opposite fade.
        /// </summary>
        int[] _flagLight;
        /// <summary>
        /// Current highlight alpha, driven by the fade tweens.
        /// </summary>
        float _alpha;

        /// <summary>
        /// Animation group names, suffixed with the Init index so several paths can run side by
        /// side. Rotation groups add the square id as well.
        /// </summary>
        string LightOnGroup { get; set; }
        string LightOffGroup { get; set; }
        string RotateGroup { get; set; }

        /// <summary>
        /// Static, so all instances share them. LightEvent reports a path fading in or out, and
        /// ChangeItemEvent announces a square's target angle before it turns.
        /// </summary>
        internal static event Action<ColorPath, bool> LightEvent;
        internal static event Action<int, float, ISceneItem> ChangeItemEvent;

        /// <summary>
        /// Binds a square to its optional shadow and its bit mask.
        /// </summary>
        private class Item
        {
            SceneItemSprite _shadow;
            int _shadowOrder;

            internal SceneItemSprite SceneItem { get; set; }

            internal SceneItemSprite Shadow
            {
                get { return _shadow; }
                // Setting a shadow hides it and remembers its order in layer, or -1 without a
                // shadow, for ResetShadowOrder to restore.
                set
                {
                    _shadow = value;
                    if (_shadow != null)
                    {
                        _shadow.Active = false;
                    }
                    _shadowOrder = value != null ? value.OrderInLayer : -1;
                }
            }

            internal int Mask { get; set; }

            /// <summary>
            /// Restores the remembered order and hides the shadow again. Does nothing without a
            /// shadow.
            /// </summary>
            internal void ResetShadowOrder()
            {
                if (_shadow == null)
                {
                    return;
                }
                _shadow.OrderInLayer = _shadowOrder;
                _shadow.Active = false;
            }
        }

        /// <summary>
        /// Static wrappers that raise the shared events only when a handler is attached.
        /// </summary>
        static void LightEventCallback(ColorPath sender, bool onOff)
        {
            if (LightEvent != null)
            {
                LightEvent(sender, onOff);
            }
        }
        static void ChangeItemEventCallback(int id, float angle, ISceneItem shadow)
        {
            if (ChangeItemEvent != null)
            {
                ChangeItemEvent(id, angle, shadow);
            }
        }

        /// <summary>
        /// Default pivot at the middle of a square, in size-relative units.
        /// </summary>
        static readonly Vector2 Center = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Multiplying by this turns degrees into quarter turns.
        /// </summary>
        static readonly float Denominator = 1F / 90F;
        /// <summary>
        /// Not a plain read: a true result also starts the light-on fade.
        /// </summary>
        public bool IsCompleted { get { return CheckOnCompleted(); } }

        /// <summary>
        /// Must run before Click and the other calls, since it builds the maps. Without an owner,
        /// no pivot items are read and no animation handler is set.
        /// </summary>
        public void Init(GameLocation owner, int index,
            String maskForRect = "{0}", float shadowAlpha = 1F)
        {
            string groupId = index.ToString();
            // Index 2, for example, gives ColorPathLightOn2, ColorPathLightOff2 and
            // ColorPathRotate2.
            LightOnGroup = "ColorPathLightOn" + groupId;
            LightOffGroup = "ColorPathLightOff" + groupId;
            RotateGroup = "ColorPathRotate" + groupId;

            var count = _squares.Count;
            _map = new Dictionary<int, Item>(count);
            _rotCenter = new Dictionary<int, Vector2>(count);
            _rotations = new Dictionary<int, string>(count);

            var maskAny = !String.IsNullOrEmpty(maskForRect);
            var owned = owner != null;

            for (var i = 0; i < count; i++)
            {
                var square = _squares[i];
                var rotCenter = Center;

                if (owned)
                {
                    if (maskAny)
                    {
                        // The pivot item name comes from the format and the square name. For
                        // example, "{0}_rect" and sq1 give sq1_rect.
                        var maskName = String.Format(maskForRect, square.name);
                        var maskItem = owner.GetItem(maskName);

                        if (maskItem != null)
                        {
                            var sqrSize = square.Size;
                            var sqrPosCenter = square.Position + sqrSize * 0.5f;

                            var maskPosCenter = maskItem.Position + maskItem.Size * 0.5f;
                            var dif = sqrPosCenter - maskPosCenter;

                            // Moves the pivot by the center difference measured in square sizes. A
                            // square at (0,0) with size (100,100) and a pivot item centered at
                            // (60,40) give a dif of (-10,10) and a pivot of (0.6,0.4).
                            rotCenter -= new Vector2(dif.x / sqrSize.x, dif.y / sqrSize.y);
                        }
                    }
                }

                _rotCenter.Add(square.Id, rotCenter);
                var arr = new List<int>(4);
                // Collects the quarter turns whose bit is clear, which are the wrong positions.
                // For example, mask 1 gives 1, 2 and 3.
                var mask = _positions[i];

                if ((mask & 1) == 0)
                {
                    arr.Add(0);
                }
                if ((mask & 2) == 0)
                {
                    arr.Add(1);
                }
                if ((mask & 4) == 0)
                {
                    arr.Add(2);
                }
                if ((mask & 8) == 0)
                {
                    arr.Add(3);
                }

                // Starts at a random wrong position, which is 90, 180 or 270 degrees for mask 1. A
                // square with all four bits set keeps its angle.
                var arrCount = arr.Count;
                if (arrCount > 0)
                {
                    square.SetAngleSelf(rotCenter, arr[UnityEngine.Random.Range(0, arrCount)] * 90F);
                }

                SceneItemSprite shadow = null;
                var squareTransform = square.transform;

                // If the first child is a sprite item, it is the shadow, and its alpha is set to
                // shadowAlpha clamped to 0..1.
                if (squareTransform.childCount > 0)
                {
                    shadow = squareTransform.GetChild(0).GetComponent<SceneItemSprite>();

                    if (shadow != null)
                    {
                        var shadowColor = shadow.Color;
                        shadowColor.a = Mathf.Clamp01(shadowAlpha);
                        shadow.Color = shadowColor;
                    }
                }

                _map.Add(square.Id, new Item { SceneItem = square, Shadow = shadow, Mask = mask });
            }

            count = _highlight.Count;
            for (var i = 0; i < count; i++)
            {
                // Highlights start fully transparent. The light-on fade raises them.
                _highlight[i].Alpha = 0F;
            }

            if (owned)
            {
                _animationHandler = owner.AnimationHandler;
            }

            // No fade has been requested yet and the light is off.
            _flagLight = new int[2];
            _alpha = 0F;
        }

        /// <summary>
        /// Returns false for an id not in this path, so a caller can try other paths. A square
        /// already turning swallows the click but still returns true.
        /// </summary>
        public bool Click(int id, Action<int> cb)
        {
            Item item;
            if (!_map.TryGetValue(id, out item))
            {
                return false;
            }
            if (_rotations.ContainsKey(id))
            {
                return true;
            }

            Rotation(item, _timeRotation, cb);
            // The id stays here until the rotation ends unforced. CheckOnCompleted treats any
            // listed id as unfinished.
            _rotations.Add(id, RotateGroup);
            return true;
        }

        /// <summary>
        /// Disables every square in this path, leaving their angles unchanged.
        /// </summary>
        public void Inactive()
        {
            var e = _map.GetEnumerator();
            while (e.MoveNext())
            {
                e.Current.Value.SceneItem.Disabled = true;
            }
        }

        /// <summary>
        /// Solves the path at once: cancels running animations, sets each square to an allowed
        /// angle, disables it and shows the highlights.
        /// </summary>
        public void Cheat()
        {
            var e = _rotations.GetEnumerator();
            while (e.MoveNext())
            {
                var group = RotateGroup + e.Current.Key;
                if (_animationHandler.IsGroupExists(group))
                {
                    _animationHandler.CancelGroup(group);
                }
            }

            if (_animationHandler.IsGroupExists(LightOnGroup))
            {
                _animationHandler.CancelGroup(LightOnGroup);
            }
            if (_animationHandler.IsGroupExists(LightOffGroup))
            {
                _animationHandler.CancelGroup(LightOffGroup);
            }

            // Forced completion callbacks do not remove ids, so the list is cleared here.
            _rotations.Clear();

            var mapEnumerator = _map.GetEnumerator();
            while (mapEnumerator.MoveNext())
            {
                var item = mapEnumerator.Current.Value;
                var index = -1;

                // Later checks overwrite earlier ones, so the highest set bit wins: mask 5 gives
                // index 2, which is 180 degrees.
                if ((item.Mask & 1 << 0) != 0) { index = 0; }
                if ((item.Mask & 1 << 1) != 0) { index = 1; }
                if ((item.Mask & 1 << 2) != 0) { index = 2; }
                if ((item.Mask & 1 << 3) != 0) { index = 3; }

                var square = item.SceneItem;
                if (index > -1)
                {
                    square.SetAngleSelf(_rotCenter[square.Id], index * 90F);
                }

                square.Disabled = true;
                item.ResetShadowOrder();
            }

            var count = _highlight.Count;
            for (var i = 0; i < count; i++)
            {
                _highlight[i].Alpha = 1F;
            }
        }

        /// <summary>
        /// While enabled, this instance hears every path's rotations. OnChangeItemEvent ignores ids
        /// it does not own.
        /// </summary>
        protected void OnEnable()
        {
            ChangeItemEvent += this.OnChangeItemEvent;
        }
        protected void OnDisable()
        {
            ChangeItemEvent -= this.OnChangeItemEvent;
        }

        /// <summary>
        /// Maps an angle to a quarter-turn index. For example, -90 becomes 270 and then 3, -180
        /// gives 2, and 0 and -360 both give 0.
        /// </summary>
        static int GetPosition(float angle)
        {
            if (angle < 0F)
            {
                angle += 360F;
            }
            return Mathf.RoundToInt(angle * Denominator);
        }
        /// <summary>
        /// Turns the square a quarter turn toward lower angles, announcing the target first so the
        /// owning path can react before the tween runs.
        /// </summary>
        private void Rotation(Item item, float time, Action<int> cb)
        {
            var id = item.SceneItem.Id;
            var order = item.SceneItem.OrderInLayer;

            var angle = item.SceneItem.Angle;
            // Rounding keeps the target on whole degrees, so small drift in Angle does not build
            // up over turns.
            var target = Mathf.Round(angle - 90F);

            ChangeItemEventCallback(id, target, item.Shadow);
            var rotCenter = _rotCenter[id];

            LTDescr descr = LeanTween.value(gameObject, (a) =>
            {
                item.SceneItem.SetAngleSelf(rotCenter, a);
            }, angle, target, time);

            // Runs on both normal and forced ends: the shadow and order in layer are restored, and
            // the square is snapped to the target.
            _animationHandler.RegisterEx(descr, RotateGroup + id, (group, forced) =>
            {
                item.ResetShadowOrder();
                item.SceneItem.OrderInLayer = order;
                item.SceneItem.SetAngleSelf(rotCenter, target);
                // Four turns from 0 reach -360, which is set back to 0.
                if (Mathf.Approximately(item.SceneItem.Angle, -360F))
                {
                    item.SceneItem.SetAngleSelf(rotCenter, 0F);
                }

                // Only an unforced end frees the square for new clicks and calls the caller's
                // callback.
                if (!forced)
                {
                    _rotations.Remove(id);
                    cb(id);
                }
            });
        }

        /// <summary>
        /// A square of this path heading to a position its mask does not allow turns the light off.
        /// </summary>
        private void OnChangeItemEvent(int id, float target, ISceneItem shadow)
        {
            Item item;
            if (!_map.TryGetValue(id, out item))
            {
                return;
            }

            var pos = GetPosition(target);
            if ((item.Mask & 1 << pos) == 0)
            {
                DoLight(_timeLightOff, false);
            }
        }

        /// <summary>
        /// A request for a fade whose flag is set is ignored. A request for the other direction
        /// cancels the running fade and clears its flag first.
        /// </summary>
        private void DoLight(float time, bool on)
        {
            if (on && _flagLight[0] != 0)
            {
                return;
            }

            if (on)
            {
                if (_flagLight[1] != 0)
                {
                    if (_animationHandler.IsGroupExists(LightOffGroup))
                    {
                        _animationHandler.CancelGroup(LightOffGroup);
                    }
                    _flagLight[1] = 0;
                }

                _flagLight[0] = 1;
                LightOn(time);
                return;
            }

            if (_flagLight[1] != 0)
            {
                return;
            }

            if (_flagLight[0] != 0)
            {
                if (_animationHandler.IsGroupExists(LightOnGroup))
                {
                    _animationHandler.CancelGroup(LightOnGroup);
                }
                _flagLight[0] = 0;
            }

            _flagLight[1] = 1;
            LightOff(time);
        }

        private void LightOn(float time)
        {
            // If the alpha is already 1, it is pinned there and the flag is cleared with no tween
            // or event.
            if (!Mathf.Approximately(_alpha, 1F))
            {
                LightEventCallback(this, true);

                LTDescr descr = LeanTween.value(gameObject, (a) =>
                {
                    _alpha = a;
                    var n = _highlight.Count;
                    for (int i = 0; i < n; i++)
                    {
                        _highlight[i].Alpha = _alpha;
                    }
                }, _alpha, 1F, time);

                // A forced end leaves _alpha at the value it reached. Either way, the fade-in flag
                // is cleared.
                _animationHandler.RegisterEx(descr, LightOnGroup, (group, forced) =>
                {
                    if (!forced)
                    {
                        _alpha = 1F;
                    }
                    _flagLight[0] = 0;
                });
                return;
            }

            _alpha = 1F;
            _flagLight[0] = 0;
        }

        /// <summary>
        /// Mirrors LightOn toward 0, firing the event only when the alpha is not already 0.
        /// </summary>
        private void LightOff(float time)
        {
            if (!Mathf.Approximately(_alpha, 0F))
            {
                LightEventCallback(this, false);

                LTDescr descr = LeanTween.value(gameObject, (a) =>
                {
                    _alpha = a;
                    
                    var n = _highlight.Count;
                    for (int i = 0; i < n; i++)
                    {
                        this._highlight[i].Alpha = this._alpha;
                    }
                }, _alpha, 0F, time);

                _animationHandler.RegisterEx(descr, LightOffGroup, (group, forced) =>
                {
                    if (!forced)
                    {
                        _alpha = 0F;
                    }
                    _flagLight[1] = 0;
                });
            }
            _alpha = 0F;
            _flagLight[1] = 0;
        }

        /// <summary>
        /// A path counts as done only when no square is turning and every square's angle is
        /// allowed. An empty path counts as done.
        /// </summary>
        private bool CheckOnCompleted()
        {
            var result = true;
            var e = _map.GetEnumerator();

            while (e.MoveNext())
            {
                if (_rotations.ContainsKey(e.Current.Key))
                {
                    result = false;
                    break;
                }

                var rotation = e.Current.Value.SceneItem.Angle;
                var pos = GetPosition(rotation);

                if ((e.Current.Value.Mask & 1 << pos) == 0)
                {
                    result = false;
                    break;
                }
            }

            if (result)
            {
                DoLight(_timeLightOn, true);
            }
            return result;
        }

        /// <summary>
        /// Finds the neighbour of id along a run of correct squares: forward from the start while
        /// squares are correct, or else backward from the end. Returns that neighbour, or null when
        /// id starts the run or is not reached.
        /// </summary>
        public SceneItemSprite CheckLaunchSpark(int id)
        {
            bool result = true;
            Item prev;
            Item item = null;

            var count = _squares.Count;

            for (int i = 0; i < count; i++)
            {
                prev = item;
                item = this.FindItem(_squares[i].Id);
                var pos = GetPosition(item.SceneItem.Angle);

                if ((item.Mask & 1 << pos) != 0)
                {
                    // Returns the previous square in list order. The first square has none.
                    if (item.SceneItem.Id == id)
                    {
                        if (i > 0 && prev != null)
                        {
                            return prev.SceneItem;
                        }
                        return null;
                    }
                }
                else
                {
                    result = false;
                    break;
                }
            }

            // A wrong square stopped the forward walk, so correct squares are walked from the end,
            // where the neighbour is the next square in list order.
            if (!result)
            {
                // For example, with squares A, B, C, D where only B is wrong and the id is C, the
                // forward walk stops at B. The backward walk passes D and returns D for C.
                for (var i = count - 1; i >= 0; i--)
                {
                    prev = item;
                    item = this.FindItem(_squares[i].Id);
                    var pos = GetPosition(item.SceneItem.Angle);

                    if ((item.Mask & 1 << pos) != 0)
                    {
                        if (item.SceneItem.Id == id)
                        {
                            if (i < count - 1)
                            {
                                return prev.SceneItem;
                            }
                            return null;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Linear search over the values. Since the keys are the same ids, it finds what
        /// _map.TryGetValue would find.
        /// </summary>
        private Item FindItem(int id)
        {
            var e = _map.GetEnumerator();
            while (e.MoveNext())
            {
                if (e.Current.Value.SceneItem.Id == id)
                {
                    return e.Current.Value;
                }
            }
            return null;
        }
    }
}
