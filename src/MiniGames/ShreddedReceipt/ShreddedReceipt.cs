/*
 * Lets the player reorder a row of strips by dragging them sideways until they stand in the order
 * of the `strips` list. InitPuzzle takes each strip's starting scene position as a fixed slot,
 * shuffles the strips into those slots and records, for every strip, which slot it holds. Picking
 * a strip up turns its slot into a gap. Each update finds the slot under the strip's centre and
 * tweens the strips in between one slot toward the gap, so the gap follows the pointer. Dropping
 * fills the gap, and the puzzle is won once every strip's slot index equals its position in
 * `strips`.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ObleNia;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using ObleNia.InputSystem;
using Game.Scene;

namespace MiniGames.ShreddedReceipt
{
    public class ShreddedReceipt : GameLocation
    {
        /// <summary>
        /// Tween duration is distance divided by this value: a 50-unit shift at speed 10 lasts 5
        /// seconds.
        /// </summary>
        [Range(0, 1000)]
        public float shiftSpeed = 10f;
        /// <summary>
        /// Local position of the shadow child while its strip is held; offsetDown is set when it is
        /// dropped.
        /// </summary>
        public Vector2 offsetUp = new Vector2(-10f, -5f);
        public Vector2 offsetDown = new Vector2(-5f, -9f);
        /// <summary>
        /// Colour given to the shadow while its strip is held; the shadow's own colour is saved and
        /// restored in DropStrip.
        /// </summary>
        public Color shadowColorOnCursor = new Color32(255, 255, 255, 170);

        // Порядок квадратиков в том виде, в котором они располагаются в исходном состоянии, слева направо
        public List<SceneItemSprite> strips;

        // Словарь для быстрого доступа к визуальному представлению квадратика 
        private Dictionary<int, ISceneItem> _stripsMap;

        // Словарь позиции квадратика, где значение является его текущим индексом в массиве позиций
        private Dictionary<int, int> _stripsIndexMap;

        // Словарь для учета твинов квадратиков, где ключ - id квадратика, значение - название группы для твина
        private Dictionary<int, string> _stripsTweak;

        // Массив при проверке победных условий
        private ISceneItem[] _strips;

        // Массив поситций квадратиков
        private Vector2[] _positions;

        // Прямоугольник обобщенного квадратика, состоящего из всех квадратиков
        private Rect _rectStrips;

        // Текущий "перетаскиваемый" квадратик
        private ISceneItem _captureItem;
        // Спрайт текущего "перетаскиваемого" квадратика
        private GartevikSprite _captureMarlo;

        // Порядковый номер "перетаскиваемого" квадратика
        private int _captureOrder;
        // Индекс "перетаскиваемого" квадратика
        private int _captureIndex;

        // Трансформ теней квадратиков
        private Transform _captureShadowTransform;
        // Спрайт тени "перетаскиваемого" квадратика
        private SceneItemSprite _captureShadowSprite;
        // Тень у квадратика которая во время дрэга становится полностью видимой.
        private Color _captureShadowColor;
        // Порядковый тени у квадратика для дроп функции.
        private int _captureShadowOrder;

        // Смещения "перетаскиваемого" квадратика относительно курсора
        private Vector2 _offsetOnCursor;
        // Смещения "перетаскиваемого" квадратика до середины
        private Vector2 _offsetCenter;

        // Позиция данного квадратика
        private Vector2 _alignment;

        /// <summary>
        /// Set once solved; it blocks new drags, the drop on focus loss and a second _solve.
        /// </summary>
        private bool _winPuzzle;

        protected override void _onInit()
        {
            base._onInit();

            InitPuzzle();
        }

        protected override void _resetState()
        {
            base._resetState();

            InitPuzzle();
        }

        protected override void _solve()
        {
            if (_winPuzzle) return;

            // A held strip is dropped first so its gap is filled and the cursor released before
            // the layout is overwritten.
            if (_captureIndex >= 0 && _captureItem != null)
                DropStrip();

            // Раздать по порядку итемы (без твинак)
            for (int i = 0, count = strips.Count; i < count; i++)
            {
                // Each strip goes straight to its solved slot with no tween, and the array and
                // index map are rewritten to match.
                SceneItemSprite strip = strips[i];
                strip.Position = _positions[i];
                _strips[i] = strip;
                _stripsIndexMap[strip.Id] = i;
            }

            _winPuzzle = true;

            OnPuzzleWin();
        }

        /// <summary>
        /// Needs at least one strip, ordered left to right with increasing x, because slot lookup
        /// and the bounding rect rely on that order.
        /// </summary>
        private void InitPuzzle()
        {
            int count = strips.Count;

            _stripsMap = new Dictionary<int, ISceneItem>(count);
            _stripsTweak = new Dictionary<int, string>(count);

            _positions = new Vector2[count];
            for (int i = 0; i < count; i++)
            {
                SceneItemSprite strip = strips[i];
                _stripsMap.Add(strip.Id, strip);
                _stripsTweak.Add(strip.Id, null);
                _positions[i] = strip.Position;
            }

            SceneItemSprite lastStrip = strips[strips.Count - 1];
            // Spans from the first strip's corner to the far corner of the last: first at (0,0),
            // last at (300,0) sized (100,200) gives a rect (0,0,400,200).
            Vector2 size = lastStrip.Position + lastStrip.Size - strips[0].Position;
            _rectStrips = new Rect(strips[0].Position, size);
            // Only x of this probe changes during a drag; y stays at the rect's vertical middle
            // (100 in the example above), so the probe never leaves the rect vertically.
            _alignment = new Vector2(0, _rectStrips.y + _rectStrips.height * .5f);

            _stripsIndexMap = new Dictionary<int, int>(count);
            _strips = new ISceneItem[count];
            // _strips receives a shuffled order, and each strip is then moved to the slot it
            // landed in.
            Shuffle(strips, ref _strips);
            for (int i = 0; i < count; i++)
            {
                ISceneItem strip = _strips[i];
                strip.Position = _positions[i];
                _stripsIndexMap.Add(strip.Id, i);
            }

            // -1 means no strip is held.
            _captureIndex = -1;

            _winPuzzle = false;
        }

        protected override void _onFocusLost()
        {
            base._onFocusLost();

            // Losing focus mid-drag drops the strip into the current gap, so no slot stays empty.
            if (_winPuzzle) return;

            if (_captureIndex >= 0 && _captureItem != null)
                DropStrip();
        }

        protected override void OnDragBegin(ISceneItem item)
        {
            if (_winPuzzle || item == null) return;

            ISceneItem strip;
            // Only items from `strips` can be dragged; anything else is ignored.
            bool result = _stripsMap.TryGetValue(item.Id, out strip);
            if (!result)
                return;

            Transform tShadowStrip, pStrip;
            pStrip = strip.GameObject.GetComponent<Transform>();
            // The first child, if any, is used as the shadow; a strip without children is dragged
            // without one.
            tShadowStrip = pStrip.childCount > 0 ? pStrip.GetChild(0) : null;
            _captureShadowTransform = tShadowStrip;
            if (tShadowStrip != null)
            {
                // Переносим тень далеко вверх, иначе проигрует коллизия с итемом и овелей курсора снова, из за этого бегают тудо-сюдо
                tShadowStrip.localPosition = offsetUp;

                // ставим прозрачность, что бы как будто её нет.
                _captureShadowSprite = tShadowStrip.GetComponent<SceneItemSprite>();
                _captureShadowColor = _captureShadowSprite.Color;
                _captureShadowSprite.Color = shadowColorOnCursor;

                // Хитрый момент, что бы тень ломала итемы.
                _captureShadowOrder = _captureShadowSprite.OrderInLayer;
                // The shadow's order is saved before it is raised to the top, so DropStrip can put
                // it back.
                SetItemTopOrder(_captureShadowSprite);
            }

            _captureItem = strip;
            _captureMarlo = strip.GameObject.GetComponent<GartevikSprite>();
            _captureMarlo.HighlightIntensity = 1;

            _captureOrder = _captureItem.OrderInLayer;

            // Offset between the strip and the pointer at pickup, added to the strip's position in
            // _onUpdate.
            _offsetOnCursor = _captureItem.Position - InputManager.Instance.PointerPosition;
            _offsetCenter = _captureItem.Size * 0.5f;
            SetItemTopOrder(_captureItem);

            // The held strip's slot becomes the gap: its map entry is -1 and its array cell null,
            // while _captureIndex tracks where the gap is.
            if (_stripsIndexMap.TryGetValue(_captureItem.Id, out _captureIndex))
            {
                // Помечаем отсутствующий элемент
                _stripsIndexMap[_captureItem.Id] = -1;
                _strips[_captureIndex] = null;
            }
            else
            {
                _captureIndex = -1;
            }

            SoundPlay("strip_take", 1, false, false, false);
            SetItemOnCursor(strip, true);
            // вывод тени полностью.
            if (_captureShadowSprite != null)
                _captureShadowSprite.GameObject.SetActive(true);
        }

        protected override void OnDragEnd(ISceneItem item)
        {
            if (_captureItem != null)
            {
                // DropStrip fills the gap; the loop below then checks every strip against its
                // solved slot.
                DropStrip();

                SoundPlay("strip_put", 1, false, false, false);

                _winPuzzle = true;
                // For strips A,B,C with the map A→0, B→2, C→1, the check fails at B and the puzzle
                // stays unsolved.
                for (int i = 0, count = strips.Count; i < count; i++)
                {
                    int index = _stripsIndexMap[strips[i].Id];
                    if (index != i)
                    {
                        _winPuzzle = false;
                        break;
                    }
                }

                if (_winPuzzle)
                {
                    SoundPlay("strip_ok", 1, false, false, false);

                    // Если мы тут, то все квадратики на своих местах - игра пройдена
                    OnPuzzleWin();
                }
            }
        }

        protected override void _onUpdate()
        {
            base._onUpdate();

            if (_captureItem != null)
            {
                _captureItem.Position += _offsetOnCursor;

                Vector2 center = _captureItem.Position + _offsetCenter;
                _alignment.x = center.x;

                // Slot under the strip's centre, or -1 when the centre is outside the row or on a
                // slot boundary; then nothing moves.
                int newIndex = GetPlaceStrip(_alignment);
                if (newIndex >= 0 && newIndex != _captureIndex)
                {
                    // Флипаем полоски
                    int i = _captureIndex;
                    // The gap walks toward the target one slot at a time: with the gap at 3 and
                    // the target at 1, ShiftStrip(2,3) and then ShiftStrip(1,2) run, and the gap
                    // ends at 1.
                    if (newIndex < i)
                    {
                        while (newIndex < i)
                        {
                            ShiftStrip(i - 1, i);
                            i--;
                        }
                    }
                    else
                    {
                        while (newIndex > i)
                        {
                            ShiftStrip(i + 1, i);
                            i++;
                        }
                    }
                    _captureIndex = i;
                }
            }
        }

        private void OnPuzzleWin()
        {
            LuaHelper.CallFunction("extern_OnPuzzleSolved");
        }

        /// <summary>
        /// Needs a held strip and a valid gap index; it restores the shadow, draw order and
        /// highlight, snaps the strip into the gap and writes it back into the array and index map.
        /// </summary>
        private void DropStrip()
        {
            DropItemFromCursor(CursorItemDropTypes.Drop);
            if (_captureShadowTransform != null)
            {
                // Возвращаем тенюшку обратно
                _captureShadowSprite.Color = _captureShadowColor;
                _captureShadowSprite.OrderInLayer = _captureShadowOrder;
                _captureShadowSprite = null;
                _captureShadowTransform.localPosition = offsetDown;
                _captureShadowTransform = null;
            }
            _captureItem.OrderInLayer = _captureOrder;
            _captureMarlo.HighlightIntensity = 0;
            _captureItem.Position = _positions[_captureIndex];
            _strips[_captureIndex] = _captureItem;
            _stripsIndexMap[_captureItem.Id] = _captureIndex;
            _captureItem = null;
        }

        /// <summary>
        /// ПеремешЫвает порядок элементов в массиве
        /// </summary>
        private static void Shuffle<T1, T2>(List<T1> original, ref T2[] receiver) where T1 : T2
        {
            // The T1 : T2 constraint lets a list of sprites fill an ISceneItem array; only the
            // shorter of the two lengths is filled.
            int itemsLength = Mathf.Min(original.Count, receiver.Length);
            if (itemsLength <= 0)
                return;

            int[] randomData = new int[itemsLength];
            for (int i = 0; i < itemsLength; i++)
                randomData[i] = i;

            // Reseeds Unity's global generator from the whole seconds of Time.time, so shuffles
            // started within the same second of game time give the same order.
            UnityEngine.Random.InitState(Mathf.FloorToInt(Time.time));

            int n = randomData.Length;
            while (n > 1)
            {
                --n;
                // The int overload of Range excludes n, so position n always swaps with a lower
                // index, working from the end down.
                int k = UnityEngine.Random.Range(0, n);
                int temp = randomData[k];
                randomData[k] = randomData[n];
                randomData[n] = temp;
            }

            for (int i = 0; i < itemsLength; i++)
                receiver[i] = original[randomData[i]];
        }

        /// <summary>
        /// Slot i covers x strictly between its own x and the next slot's x; the last slot ends at
        /// its own width. With slots at x 0, 100 and 200, each 100 wide, x 150 gives 1 and x 250
        /// gives 2, while x 100 gives -1.
        /// </summary>
        private int GetPlaceStrip(Vector2 position)
        {
            if (!_rectStrips.Contains(position))
                return -1;

            for (int i = 0, count = _positions.Length; i < count; i++)
            {
                if (i != count - 1)
                {
                    if (_positions[i].x < position.x && position.x < _positions[i + 1].x)
                        return i;
                }
                else
                if (_positions[i].x < position.x)
                {
                    if (position.x < _positions[i].x + strips[i].Size.x)
                        return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Moves the strip in slot `from` to slot `to`, cancelling its running shift tween first;
        /// cell `from` keeps the old reference until a later shift or the drop overwrites it, which
        /// makes `from` the new gap.
        /// </summary>
        private void ShiftStrip(int from, int to)
        {
            ISceneItem strip = _strips[from];
            int id = strip.Id;
            var tweak = _stripsTweak[id];
            if (!string.IsNullOrEmpty(tweak))
            {
                if (AnimationHandler.IsGroupExists(tweak))
                    AnimationHandler.CancelGroup(tweak);
            }

            _stripsTweak[id] = TweakShift(id, strip, _positions[to]);
            _stripsIndexMap[id] = to;
            _strips[to] = strip;
        }

        private string TweakShift(int id, ISceneItem item, Vector2 target)
        {
            // One group name per strip id, so a strip has at most one shift tween that can be
            // looked up and cancelled.
            string group = "Shift" + id;

            float speed = Vector2.Distance(item.Position, target) / shiftSpeed;
            LTDescr tweak = LeanTween.value(item.GameObject, (x) => { item.Position = x; }, item.Position, target, speed);
            AnimationHandler.RegisterEx(tweak, group, (group_, f) =>
            {
                item.Position = target;
                // An empty name marks the tween as finished, so ShiftStrip skips cancelling it.
                _stripsTweak[item.Id] = string.Empty;
            });

            return group;
        }
    }
}
