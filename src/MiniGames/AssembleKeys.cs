/*
 * Runs a puzzle in which scattered parts of four keys are dragged around a bench and snapped
 * together until each key is whole. SpawnPiecesOfKeys builds Key objects from a fixed link table
 * and places their KeyPart items on shuffled markers. Clicking or dragging a part picks it up
 * together with any group it already belongs to, and _onUpdate keeps that group following the
 * cursor. On release, OnClickWithItemOnCursor checks each held part against its linked parts,
 * merges groups on a match and clamps the dropped group into the bench. When every key is a single
 * group, all parts fly to their base positions, and the first glow that starts after that calls
 * the Lua solved hook once.
 */
using System;
using System.Collections.Generic;
using ClipperLib;
using Game.Scene;
using Game.UI;
using ObleNia;
using ObleNia.InputSystem;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames
{
    public class AssembleKeys : GameLocation
    {
        #region AssembleKeys.Key Class
        /// <summary>
        /// One key made of several parts. It holds which parts may join which (LinkParts) and which
        /// parts are already joined (Groups).
        /// </summary>
        public class Key
        {
            #region Public Properties
            /// <summary>
            /// Maps each part's scene item to the parts it may snap to. The lists come from the
            /// link table, whose entries are 1-based part indices.
            /// </summary>
            public IDictionary<ISceneItem, List<KeyPart>> LinkParts { get; set; }
            public List<KeyPart> AllParts { get; set; }
            /// <summary>
            /// Disjoint sets of parts joined so far. A part that is in no group has not been
            /// snapped to anything yet, and GetGroup returns null for it.
            /// </summary>
            public List<List<KeyPart>> Groups { get; set; }
            /// <summary>
            /// Raised whenever any of this key's parts starts its glow. AssembleKeys subscribes
            /// OnPuzzleWin here.
            /// </summary>
            public event Action StartAssembleEffectEvent = delegate { };
            #endregion

            #region Constructors and Destructors
            /// <summary>
            /// Part items are looked up as "key{templateId}_{n}" with n counted from 1, and shadows
            /// as the same name prefixed by "#s_". For templateId 3 and the third link entry, the
            /// names are "key3_3" and "#s_key3_3".
            /// </summary>
            public Key(int templateId, AssembleKeys scene, int[][] links)
            {
                LinkParts = new Dictionary<ISceneItem, List<KeyPart>>(links.Length);
                AllParts = new List<KeyPart>(links.Length);
                Groups = new List<List<KeyPart>>();

                // First pass: create a KeyPart per link entry and forward its glow event to this
                // key's event.
                for (int i = 0, ii = links.Length; i < ii; i++)
                {
                    string itemName = "key" + templateId + '_';
                    string itemNameIndex = itemName + (i + 1);
                    ISceneItem item = scene.GetItem(itemNameIndex);
                    if (item == null)
                    {
                        Debug.LogErrorFormat("Can't found key part by name \"{0}\"", itemNameIndex);
                        continue;
                    }

                    itemNameIndex = "#s_" + itemNameIndex;
                    ISceneItem itemShadow = scene.GetItem(itemNameIndex);
                    if (itemShadow == null)
                    {
                        Debug.LogErrorFormat("Can't found key part shadow by name \"{0}\"", itemNameIndex);
                        continue;
                    }

                    KeyPart keyPart = new KeyPart(item, itemShadow, scene);
                    keyPart.StartAssembleEffectEvent += StartAssembleEffect;
                    AllParts.Add(keyPart);
                }

                // Second pass resolves the 1-based link indices into part references, so it needs
                // every part from the first pass. For key 1, entry { 1, 3, 4 } at i = 1 links part
                // 2 to parts 1, 3 and 4.
                for (int i = 0, ii = links.Length; i < ii; i++)
                {
                    List<KeyPart> linkParts = new List<KeyPart>(links[i].Length);
                    foreach (int linkIndex in links[i])
                    {
                        linkParts.Add(AllParts[linkIndex - 1]);
                    }
                    LinkParts.Add(AllParts[i].Item, linkParts);
                }
            }
            #endregion

            #region Methods
            public void StartAssembleEffect()
            {
                StartAssembleEffectEvent();
            }

            /// <summary>
            /// Matches by Id, so an inventory item that represents a part's scene item finds that
            /// part.
            /// </summary>
            public KeyPart GetPart(IInventoryItem item)
            {
                if (item == null) return null;
                return AllParts.Find(x => x.Item.Id == item.Id);
            }

            public KeyPart GetPart(ISceneItem item)
            {
                if (item == null) return null;
                return AllParts.Find(x => x.Item.Id == item.Id);
            }

            /// <summary>
            /// Compares scene items by reference, unlike GetPart, which compares Ids.
            /// </summary>
            public List<KeyPart> GetGroup(ISceneItem item)
            {
                return Groups.Find(g => g.Find(x => x.Item == item) != null);
            }

            /// <summary>
            /// Joins two parts and returns the group that now holds both. If only one part is
            /// grouped, the other joins that group. If both are grouped, the two groups are
            /// replaced by a new merged list. If neither is grouped, a new two-part group is
            /// created.
            /// </summary>
            public List<KeyPart> AddItemToGroup(KeyPart item1, KeyPart item2)
            {
                List<KeyPart> group1 = FindGroupByKeyPart(item1);
                List<KeyPart> group2 = FindGroupByKeyPart(item2);

                if (group1 != null && group2 == null)
                {
                    group1.Add(item2);
                    return group1;
                }

                if (group1 == null && group2 != null)
                {
                    group2.Add(item1);
                    return group2;
                }

                // Reached only when both parts are grouped. The merged list replaces both
                // originals in Groups, so any caller still holding an old group list has a stale
                // reference.
                if (group1 != null)
                {
                    List<KeyPart> group = new List<KeyPart>(group1.Count + group2.Count);
                    foreach (KeyPart keyPart in group1)
                    {
                        group.Add(keyPart);
                    }
                    foreach (KeyPart keyPart in group2)
                    {
                        group.Add(keyPart);
                    }
                    Groups.Remove(group1);
                    Groups.Remove(group2);
                    Groups.Add(group);
                    return group;
                }

                List<KeyPart> newGroup = new List<KeyPart> { item1, item2 };
                Groups.Add(newGroup);
                return newGroup;
            }

            private List<KeyPart> FindGroupByKeyPart(KeyPart part)
            {
                foreach (List<KeyPart> group in Groups)
                {
                    foreach (KeyPart keyPart in group)
                    {
                        if (keyPart == part) return group;
                    }
                }
                return null;
            }
            #endregion
        }
        #endregion

        #region AssembleKeys.KeyPart Class
        /// <summary>
        /// One draggable piece of a key, paired with its shadow item. It runs its own fly-back and
        /// glow tweens through the puzzle's animation handler.
        /// </summary>
        public class KeyPart
        {
            #region Private Fields
            private readonly AssembleKeys _puzzle;
            #endregion
            
            #region Public Properties
            public ISceneItem Item { get; private set; }
            public ISceneItem Shadow { get; private set; }
            /// <summary>
            /// The item position taken when the part is built. The snap test, group following and
            /// final animation all measure relative to it, so the differences between BasePositions
            /// define the assembled layout.
            /// </summary>
            public Vector2 BasePosition { get; private set; }
            public LTDescr MoveEffect { get; set; }
            public LTDescr AssembleEffect { get; set; }
            public bool Picked { get; set; }
            public event Action StartAssembleEffectEvent = delegate { };
            #endregion

            #region Constructors and Destructors
            public KeyPart(ISceneItem item, ISceneItem shadow, AssembleKeys puzzle)
            {
                Item = item;
                BasePosition = item.Position;
                Shadow = shadow;
                _puzzle = puzzle;
            }
            #endregion

            #region Methods
            public override string ToString()
            {
                return Item == null ? "null" : Item.Name;
            }

            /// <summary>
            /// Only one fly-back tween runs at a time. While one is active, MoveEffect is non-null
            /// and further calls are ignored.
            /// </summary>
            public void StartMoveAnitmationToBasePosition()
            {
                if (MoveEffect == null)
                {
                    // Tweens the item from its current position to BasePosition over the puzzle's
                    // flightTime.
                    MoveEffect = LeanTween.value(Item.GameObject, x => Item.Position = x, Item.Position, BasePosition, _puzzle.flightTime);
                    _puzzle.AnimationHandler.RegisterEx(MoveEffect, ToString(), (id, forced) =>
                    {
                        MoveEffect = null;
                        // A forced completion only clears the tween. The glow runs only when the
                        // flight finishes normally.
                        if (forced == false)
                        {
                            StartAssembleEffect();
                        }
                    });
                }
            }

            public void StartAssembleEffect()
            {
                // Guard against starting a second glow while one is still running. The completion
                // callback clears AssembleEffect.
                if (AssembleEffect != null) return;

                SceneItemSprite sprite = Item as SceneItemSprite;
                // Parts whose item is not a sprite get no glow and do not raise
                // StartAssembleEffectEvent.
                if (sprite == null) return;

                // Ramps HighlightIntensity from 0 to 1 and back once (one ping-pong loop), each
                // half taking glowTime.
                AssembleEffect = LeanTween.value(Item.GameObject,
                    x => { sprite.HighlightIntensity = x; }, 0f, 1f,
                    _puzzle.glowTime).setLoopPingPong(1);
                _puzzle.AnimationHandler.RegisterEx(
                    AssembleEffect, ToString(),
                    (id, forced) => { AssembleEffect = null; });

                StartAssembleEffectEvent();
            }

            /// <summary>
            /// The Picked flag makes Pick and Drop each apply once, so the shadow offset is added
            /// and removed symmetrically. The item is lifted into the "OverUI" sort layer and
            /// rendered by the top camera while held.
            /// </summary>
            public void Pick()
            {
                if (!Picked)
                {
                    Picked = true;
                    Shadow.LocalPosition += _puzzle.shadowOffset;
                    _puzzle.BringItemToFront(Item, "OverUI");
                    SceneTools.SetLayerForCamera(Item.GameObject.transform, "_topCamera");
                }
            }

            /// <summary>
            /// Undoes Pick. It restores the shadow offset, default sorting and the active camera
            /// layer, then puts the shadow and then the item at the top of the order.
            /// </summary>
            public void Drop()
            {
                if (Picked)
                {
                    Picked = false;
                    Shadow.LocalPosition -= _puzzle.shadowOffset;
                    _puzzle.BringItemToDefault(Item);
                    _puzzle.SetItemTopOrder(Shadow);
                    _puzzle.SetItemTopOrder(Item);
                    SceneTools.SetActiveCameraLayer(Item.GameObject.transform);
                }
            }

            #endregion
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Spawn points for parts. They are shuffled in place on every spawn, and a part is placed
        /// centred on its marker.
        /// </summary>
        public List<SceneItemRect> markers;
        private readonly List<Key> _keys = new List<Key>();
        private PolygonsController _polygonsController;
        /// <summary>
        /// Largest allowed gap between two parts' offsets from their base positions for a snap to
        /// happen. It is measured in the same units as item positions.
        /// </summary>
        public float distanceToFix;
        private Rect _spawnArea;
        private Key _keyOnCursor;
        private List<KeyPart> _groupOnCursor;
        /// <summary>
        /// Added to a held part's shadow local position while it is lifted.
        /// </summary>
        public Vector2 shadowOffset;
        public float flightTime;
        public float glowTime;
        private bool _puzzleFinished;
        private bool _startAssembleEffect;
        #endregion

        #region Scene Overrides
        protected override void _onInit()
        {
            base._onInit();

            _polygonsController = GetComponent<PolygonsController>();

            // The "@bench" item only defines the bench rectangle and is hidden. Without it,
            // _spawnArea keeps its default value, and both spawn scatter and drop clamping use
            // that.
            ISceneItem spawnArea = GetItem("@bench");
            if (spawnArea != null)
            {
                spawnArea.Active = false;
                _spawnArea = new Rect(spawnArea.Position, spawnArea.Size);
            }

            SpawnPiecesOfKeys();
        }

        protected override void _resetState()
        {
            base._resetState();
            SpawnPiecesOfKeys();
        }

        /// <summary>
        /// Pausing animations while a part is held releases it through the normal drop path, which
        /// may also snap it.
        /// </summary>
        public override void SetAnimationPause(bool flag)
        {
            base.SetAnimationPause(flag);

            if (_keyOnCursor != null)
            {
                OnClickWithItemOnCursor();
            }
        }
        #endregion

        #region Location Overrides
        /// <summary>
        /// Cheat solve. It drops anything held, treats each key as one group that is its AllParts
        /// list, and then triggers completion and the fly-back.
        /// </summary>
        protected override void _solve()
        {
            if (_keyOnCursor != null)
            {
                KeyPart key = _keyOnCursor.GetPart(ItemOnCursor);
                DropKey(_groupOnCursor ?? new List<KeyPart> { key });
            }

            foreach (Key key in _keys)
            {
                key.Groups = new List<List<KeyPart>> { key.AllParts };
            }

            CheckPuzzleComplete();
            StartFinalAnimation();
        }

        protected override void OnDragBegin(ISceneItem item)
        {
            OnClickItem(item);
        }

        protected override void OnDragEnd(ISceneItem item)
        {
            OnClickWithItemOnCursor();
        }

        /// <summary>
        /// Ignored once the puzzle is finished. _groupOnCursor stays null when the clicked part has
        /// not been joined to anything.
        /// </summary>
        protected override bool OnClickItem(ISceneItem item)
        {
            if (_puzzleFinished) return false;

            Key key = _keys.Find(x => x.GetPart(item) != null);
            if (key != null)
            {
                _keyOnCursor = key;
                _groupOnCursor = key.GetGroup(item);

                PickKey(item);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Release handler. Each held part is tested against its linked parts that are not held. A
        /// link snaps when their polygons intersect and both parts are displaced from their bases
        /// by nearly the same vector. The first match wins and the method returns. Otherwise the
        /// held parts are simply dropped and clamped into the bench.
        /// </summary>
        protected override bool OnClickWithItemOnCursor()
        {
            if (_keyOnCursor == null || _puzzleFinished)
            {
                return base.OnClickWithItemOnCursor();
            }

            Vector2 cursorPosition = ItemOnCursor.Position;
            KeyPart keyPartOnCursor = _keyOnCursor.GetPart(ItemOnCursor);
            Vector2 keyOnCursorPosition = keyPartOnCursor.BasePosition;
            // An ungrouped part is handled as a one-element group, so the same loop covers single
            // parts and groups.
            List<KeyPart> keyPartsOnCursor = _groupOnCursor ?? new List<KeyPart> { keyPartOnCursor };
            List<KeyPart> tempOtherKeyParts = new List<KeyPart>();

            foreach (KeyPart keyPart in keyPartsOnCursor)
            {
                List<KeyPart> linkParts = _keyOnCursor.LinkParts[keyPart.Item];

                // Links to parts already in the held group are left out, since they are already
                // joined.
                tempOtherKeyParts.Clear();
                foreach (KeyPart linkPart in linkParts)
                {
                    if (!IsKeyPartExists(keyPartsOnCursor, linkPart))
                    {
                        tempOtherKeyParts.Add(linkPart);
                    }
                }

                foreach (KeyPart linkPart in tempOtherKeyParts)
                {
                    if (_polygonsController.IsIntersectExt(keyPart.Item.Id, linkPart.Item.Id))
                    {
                        // Example: held part at base+(100,50) and linked part at base+(103,48)
                        // gives dist = |(3,-2)| ≈ 3.6. That snaps if distanceToFix is 10.
                        Vector2 targetDir = linkPart.Item.Position - linkPart.BasePosition;
                        Vector2 dir = keyPart.Item.Position - keyPart.BasePosition;
                        float dist = Vector2.Distance(targetDir, dir);
                        if (dist < distanceToFix)
                        {
                            // keyPartOnCursor and keyPart are always in the same held set, so
                            // passing keyPartOnCursor joins the whole held group with the linked
                            // part's group.
                            List<KeyPart> linkedGroup = _keyOnCursor.AddItemToGroup(keyPartOnCursor, linkPart);

                            // Completion is checked before the glow loop. Once the puzzle is
                            // finished, glows are left to the fly-back started by
                            // StartFinalAnimation.
                            CheckPuzzleComplete();

                            foreach (KeyPart keypart in linkedGroup)
                            {
                                if (!_puzzleFinished)
                                    keypart.StartAssembleEffect();

                                // Every part except the cursor item is moved to the cursor
                                // position plus its base offset from the cursor part, which aligns
                                // the newly joined parts exactly.
                                if (keypart.Item.Id == ItemOnCursor.Id) continue;
                                keypart.Item.Position = cursorPosition + keypart.BasePosition - keyOnCursorPosition;
                            }

                            DropKey(linkedGroup);

                            SoundPlay("piece_placed_ok");
                            StartFinalAnimation();
                            return true;
                        }
                    }
                }
            }

            DropKey(keyPartsOnCursor);

            SoundPlay("piece_put");

            return true;
        }

        /// <summary>
        /// Each frame, the other parts of a held group follow the cursor item at their
        /// base-position offsets. Example: cursor part base (200,100), other part base (260,100),
        /// cursor item at (500,300), so the other part goes to (560,300).
        /// </summary>
        protected override void _onUpdate()
        {
            base._onUpdate();

            if (_groupOnCursor != null && _keyOnCursor != null)
            {
                Vector2 cursorPosition = ItemOnCursor.Position;
                KeyPart keyPartOnCursor = _keyOnCursor.GetPart(ItemOnCursor);
                Vector2 keyOnCursorPosition = keyPartOnCursor.BasePosition;
                foreach (KeyPart part in _groupOnCursor)
                {
                    if (part == keyPartOnCursor) continue;
                    part.Item.Position = cursorPosition + part.BasePosition - keyOnCursorPosition;
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds the puzzle from scratch on init and reset. It clears the held-key and finish
        /// flags, recreates all keys, and places parts on shuffled markers.
        /// </summary>
        private void SpawnPiecesOfKeys()
        {
            _keyOnCursor = null;
            _puzzleFinished = false;
            _startAssembleEffect = false;

            // Link table per key template. Entry n lists the 1-based parts that part n may snap
            // to. Keys 1–3 have four parts and key 4 has three, so there are 15 parts in all.
            var keysLinks = new[]
            {
                new { Id = 1, Links = new[] { new[] { 2 }, new[] { 1, 3, 4 }, new[] { 2, 4 }, new[] { 2, 3 } } },
                new { Id = 2, Links = new[] { new[] { 2 }, new[] { 1, 3, 4 }, new[] { 2, 4 }, new[] { 2, 3 } } },
                new { Id = 3, Links = new[] { new[] { 3 }, new[] { 3, 4 }, new[] { 1, 2, 4 }, new[] { 2, 3 } } },
                new { Id = 4, Links = new[] { new[] { 2, 3 }, new[] { 1, 3 }, new[] { 1, 2 } } }
            };

            // In-place Fisher–Yates shuffle. Position i swaps with a random index in [i, Count).
            for (int i = 0; i < markers.Count; i++)
            {
                var temp = markers[i];
                int randomIndex = UnityEngine.Random.Range(i, markers.Count);
                markers[i] = markers[randomIndex];
                markers[randomIndex] = temp;
            }

            _keys.Clear();
            foreach (var keyLinks in keysLinks)
            {
                Key key = new Key(keyLinks.Id, this, keyLinks.Links);
                // Each new key is subscribed to OnPuzzleWin. The previous keys are discarded by
                // the Clear above.
                key.StartAssembleEffectEvent += OnPuzzleWin;
                _keys.Add(key);
            }

            // Markers are used in key order. Parts left over once markers run out are hidden and
            // placed at a random spot inside the bench.
            int spawnMarkerIndex = 0;
            foreach (var key in _keys)
            {
                foreach (var keyPart in key.AllParts)
                {
                    ISceneItem item = keyPart.Item;

                    if (spawnMarkerIndex < markers.Count)
                    {
                        SceneItemRect marker = markers[spawnMarkerIndex++];
                        // Subtracts half the item size so the marker position becomes the part's
                        // centre.
                        Vector2 pos = marker.Position - item.Size * 0.5f;
                        item.Position = pos;
                        item.Active = true;
                    }
                    else
                    {
                        item.Active = false;
                        Vector2 pos = new Vector2(UnityEngine.Random.Range(0, _spawnArea.width - item.Size.x), UnityEngine.Random.Range(0, _spawnArea.height - item.Size.y)) + _spawnArea.position;
                        item.Position = pos;
                    }
                }
            }
        }

        private static bool IsKeyPartExists(List<KeyPart> list, KeyPart item)
        {
            return list.Find(x => x == item) != null;
        }

        private void PickKey(ISceneItem item)
        {
            SetItemOnCursor(item, false);

            KeyPart key = _keyOnCursor.GetPart(item);
            List<KeyPart> keyGroupFromCursor = _groupOnCursor ?? new List<KeyPart> { key };

            item.HotSpot = item.Size * 0.5f;
            foreach (KeyPart keyOnCursor in keyGroupFromCursor)
            {
                keyOnCursor.Pick();
            }

            SoundPlay("piece_take");
        }

        /// <summary>
        /// Null-safe. It releases the cursor, drops each part, clamps the group into the bench and
        /// clears the held-key state. Callers pass the held group or the single held part.
        /// </summary>
        private void DropKey(List<KeyPart> keyPartsList)
        {
            if (keyPartsList == null)
                return;

            DropItemFromCursor();
            foreach (KeyPart keyPart in keyPartsList)
            {
                keyPart.Drop();
            }
            SettingKeyToBench(keyPartsList);
            _groupOnCursor = null;
            _keyOnCursor = null;
        }

        /// <summary>
        /// Shifts the group as one so its bounding box fits in the bench. Example: bench x from 0
        /// to 1000 and box x from 950 to 1100 (width 150) give offset.x = 1000 − 150 − 950 = −100,
        /// so the box ends up from 850 to 1000. The right or top edge is checked first, so a box
        /// wider than the bench ends up aligned to that edge.
        /// </summary>
        private void SettingKeyToBench(List<KeyPart> keyParts)
        {
            // Starts as an inverted rectangle so the first part's bounds replace it through the
            // Min/Max updates.
            Rect commonRect = Rect.MinMaxRect(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
            Rect keySpawnRect = _spawnArea;

            foreach (KeyPart keyPart in keyParts)
            {
                Vector2 pos = keyPart.Item.Position;
                Vector2 size = keyPart.Item.Size;

                commonRect.xMin = Mathf.Min(pos.x, commonRect.xMin);
                commonRect.xMax = Mathf.Max(pos.x + size.x, commonRect.xMax);
                commonRect.yMin = Mathf.Min(pos.y, commonRect.yMin);
                commonRect.yMax = Mathf.Max(pos.y + size.y, commonRect.yMax);
            }

            Vector2 moveOffset = Vector2.zero;
            if (commonRect.x + commonRect.width > keySpawnRect.x + keySpawnRect.width)
            {
                moveOffset.x = (keySpawnRect.x + keySpawnRect.width) - commonRect.width - commonRect.x;
            }
            else if (commonRect.x < keySpawnRect.x)
            {
                moveOffset.x = keySpawnRect.x - commonRect.x;
            }
            if (commonRect.y + commonRect.height > keySpawnRect.y + keySpawnRect.height)
            {
                moveOffset.y = (keySpawnRect.y + keySpawnRect.height) - commonRect.height - commonRect.y;
            }
            else if (commonRect.y < keySpawnRect.y)
            {
                moveOffset.y = keySpawnRect.y - commonRect.y;
            }

            foreach (KeyPart keyPart in keyParts)
            {
                keyPart.Item.Position += moveOffset;
            }
        }

        /// <summary>
        /// A key counts as solved when it has exactly one group holding all of its parts. This can
        /// also reset _puzzleFinished to false.
        /// </summary>
        private void CheckPuzzleComplete()
        {
            int resolveCount = 0;
            foreach (Key key in _keys)
            {
                if (key.Groups.Count == 1 && key.Groups[0].Count == key.AllParts.Count)
                {
                    resolveCount++;
                }
            }
            _puzzleFinished = resolveCount == _keys.Count;
        }

        private void StartFinalAnimation()
        {
            if (_puzzleFinished)
            {
                foreach (Key key in _keys)
                {
                    foreach (KeyPart keyPart in key.AllParts)
                    {
                        keyPart.StartMoveAnitmationToBasePosition();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every glow start of any key, but acts only after completion and only once per
        /// spawn. The _startAssembleEffect flag is cleared in SpawnPiecesOfKeys.
        /// </summary>
        private void OnPuzzleWin()
        {
            if (!_puzzleFinished || _startAssembleEffect) return;

            _startAssembleEffect = true;
            LuaHelper.CallFunction("extern_OnPuzzleSolved");
            SoundPlay("complete");
        }
        #endregion
    }
}
