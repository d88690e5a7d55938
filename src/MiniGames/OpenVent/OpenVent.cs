/*
 * Runs a screw-removal puzzle: the player takes a screwdriver from the inventory, drops it in the
 * scene, and if its head lands near an unfinished screw it is seated there and the screw is turned
 * by circling the pointer. _onInit builds one Screwdriver, four Screw objects and a
 * ScrewdriverHelp hint from named scene items, then InitPuzzle resets them all. Pointer down and
 * up start and stop turning, and _onUpdate feeds the pointer position to the current screw each
 * frame. _curScrew (-1 when nothing is seated) and _isUnscrewing gate every input handler. When
 * the last screw's fall animation ends, OnPuzzleWin finishes the puzzle and calls a Lua function.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Scene;
using ObleNia;
using ObleNia.InputSystem;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using ObleNia.Scene.SceneItems.Animation;
using UnityEngine;
using UnityEngine.Events;
namespace MiniGames.OpenVent {
    public class OpenVent : GameLocation {
        #region settings params

        /// <summary>
        /// Largest distance from a screw center that counts as a hit, measured to the screwdriver
        /// head on a drop and to the pointer on a press.
        /// </summary>
        public float screwdriverRadius;
        public float screwdriverZoom;
        public Vector2 screwdriverOffsetShadow;
        /// <summary>
        /// Full turns needed to free a screw; Screw turns this into degrees, so 3 turns need 1080
        /// degrees of pointer circling.
        /// </summary>
        public int screwTurns;
        public Vector2 screwOffsetShadow;
        public float screwMaxZoom;
        /// <summary>
        /// These four timings are passed unchanged to ScrewdriverHelp.
        /// </summary>
        public float helpTimeWaiting;
        public float helpTimeAppearance;
        public float helpTimeMovement;
        public float helpTimeRotate;

        #endregion

        private const string StrScrewdriver = @"screwdriver";

        private Screwdriver _screwdriver;
        private List<Screw> _screws;
        private ScrewdriverHelp _screwdriverHelp;

        /// <summary>
        /// Index into _screws of the screw the screwdriver is seated on, or -1; code must check for
        /// -1 before using it as an index.
        /// </summary>
        private int _curScrew;
        /// <summary>
        /// True from a press that hits the seated screwdriver or screw until release or until that
        /// screw is done.
        /// </summary>
        private bool _isUnscrewing;
        /// <summary>
        /// Set only once every screw is done, so OnPuzzleWin ignores fall events until then.
        /// </summary>
        private bool _isWin;

        private PolygonsController _polygonsController;

        protected override void _onInit() {
            base._onInit();

            _screwdriver = new Screwdriver(GetItem(StrScrewdriver) as SceneItemSprite,
                                           GetItem(@"shadow_screwdriver") as SceneItemSprite, screwdriverRadius,
                                           screwdriverZoom, screwdriverOffsetShadow);

            Screw.Init(this, @"screw_fall", @"screw_twisting", @"screw_untwisting", @"screw_twisting_max");

            // The offset is measured once from the first screw and its shadow and reused for all
            // four, so every shadow must sit at the same offset from its screw in the scene.
            var offs = Vector2.zero;
            const int screwCount = 4;
            _screws = new List<Screw>(screwCount);
            for(var i = 0; i < screwCount; i++) {
                // The first screw's shadow and fallen item have unsuffixed names, while the others
                // carry suffixes 2 to 4.
                var rotatedScrew = GetItem(@"@screw_" + (i + 1)) as ISceneItemAnimation;
                var shadowName = (i == 0) ? @"shadow" : @"shadow_" + (i + 1);
                var shadow = GetItem(shadowName) as SceneItemSprite;

                if(i == 0) {
                    offs = shadow.Position - rotatedScrew.Position;
                }

                var fallenScrewName = (i == 0) ? @"@m_screw_out" : @"@m_screw_out_" + (i + 1);
                var fallenScrew = GetItem(fallenScrewName) as ISceneItemAnimation;

                var screw = new Screw(rotatedScrew, shadow, fallenScrew, screwTurns, offs, screwOffsetShadow,
                                      screwMaxZoom);
                // InitPuzzle, called at the end of this method, removes and re-adds this handler,
                // so the handler is still attached only once.
                screw.OnEndFallenEvent += OnPuzzleWin;
                _screws.Add(screw);
            }

            var pointMove = GetItem(@"@m_point_move") as SceneItemRect;
            // Center of the rect as Position plus half Size, e.g. position (100, 200) and size
            // (40, 20) give (120, 210).
            var helpPointMove = pointMove.Position + 0.5f * pointMove.Size;

            var pointRotate = GetItem(@"@m_point_rotate") as SceneItemRect;
            var helpPointRotate = pointRotate.Position + 0.5f * pointRotate.Size;

            _screwdriverHelp =
                new ScrewdriverHelp(GetItem(@"screwdriver1") as SceneItemSprite,
                                    GetItem(@"screwdriver2") as SceneItemSprite, helpTimeWaiting, helpTimeAppearance,
                                    helpTimeMovement, helpTimeRotate, _screws[0].unscrewingCenter, helpPointMove,
                                    _screwdriver.screwdriver.Size.y, helpPointRotate);

            // Used by OnPointerDown to hit-test a press against the screwdriver's shape.
            _polygonsController = GetComponent<PolygonsController>();

            InitPuzzle();
        }

        protected override void _resetState() {
            base._resetState();

            InitPuzzle();
        }

        private void InitPuzzle() {
            _screwdriver.ResetScrewdriver();
            // Removing before adding keeps exactly one subscription per screw, and it re-attaches
            // the handlers that FinishPuzzle detached.
            for(var i = _screws.Count - 1; i >= 0; --i) {
                _screws[i].ResetScrew();
                _screws[i].OnEndFallenEvent -= OnPuzzleWin;
                _screws[i].OnEndFallenEvent += OnPuzzleWin;
            }
            _screwdriverHelp.ResetScrewdriverHelp();

            // -1 means no screw is seated, the state every pickup and drop check expects at the
            // start.
            _curScrew = -1;
            _isUnscrewing = false;
            _isWin = false;
        }

        protected override void _onActivate() {
            base._onActivate();

            // These listeners are removed in _onDeactivate; the two must stay paired or each press
            // would be handled twice.
            InputManager.Events.OnPointerDownEvent.AddListener(OnPointerDown);
            InputManager.Events.OnPointerUpEvent.AddListener(OnPointerUp);

            // A single delegate slot rather than an event, cleared again on deactivate.
            InventoryView.OnEndDragItemInInventory = OnEndDragItemInInventory;
            _screwdriverHelp.InitScrewdriverHelpAnimationHandler(AnimationHandler);
            // Points the hint at the first unfinished screw, since nothing is seated yet.
            _screwdriverHelp.ShowEffectScrewdriver(GetPointForHelp(), true);
        }

        protected override void _onDeactivate() {
            base._onDeactivate();

            InputManager.Events.OnPointerDownEvent.RemoveListener(OnPointerDown);
            InputManager.Events.OnPointerUpEvent.RemoveListener(OnPointerUp);

            InventoryView.OnEndDragItemInInventory = null;
        }

        protected override void _onFocus() {
            base._onFocus();

            // While focused, a screwdriver on the cursor gets scene priority; the override is
            // cleared on focus lost.
            GameCursor.OverrideItemOnCursorChoicePriority = invItem =>
                invItem.NameEquals(StrScrewdriver) ? InventoryItemChoicePriority.Scene : InventoryItemChoicePriority.Default;

            // The hint is shown again only when the screwdriver is in the inventory and no effect
            // is already playing.
            if(inventory.HasItem(StrScrewdriver) && !_screwdriverHelp.IsEffect()) {
                _screwdriverHelp.ShowEffectScrewdriver(GetPointForHelp(), false);
            }
        }

        protected override void _onFocusLost() {
            base._onFocusLost();

            GameCursor.OverrideItemOnCursorChoicePriority = null;

            // Losing focus stops any turning, lifts the screwdriver off its screw or the cursor
            // and puts it back in the inventory.
            ReturnScrewdriverToInventory();

            _screwdriverHelp.HideEffect(false);
        }

        protected override bool OnClickItem(ISceneItem item) {
            if(base.OnClickItem(item)) {
                return true;
            }

            // The screwdriver can be picked up from the scene only while it is not seated on a
            // screw.
            if(_curScrew < 0 && string.Equals(item.Name, StrScrewdriver, StringComparison.OrdinalIgnoreCase)) {
                SetItemOnCursor(item, false);
                return true;
            }

            return false;
        }

        protected override void OnDragBegin(ISceneItem item) {
            base.OnDragBegin(item);

            // A drag on an item is handled as a click, so dragging picks up the screwdriver the
            // same way clicking does.
            if(item == null) return;

            OnClickItem(item);
        }

        public override void SetItemOnCursor(ISceneItem item, bool hideChildren = true) {
            if(string.Equals(item.Name, StrScrewdriver, StringComparison.OrdinalIgnoreCase)) {
                // For the screwdriver, its children stay visible and the hint is hidden while it
                // is carried.
                hideChildren = false;
                _screwdriverHelp.HideEffect(true);
            }

            base.SetItemOnCursor(item, hideChildren);
        }

        protected override bool OnClickWithItemOnCursor() {
            if(ItemOnCursor.NameEquals(StrScrewdriver)) {
                // The screwdriver is dropped into the scene here, and the code below clamps its
                // position into the location.
                DropItemFromCursor(CursorItemDropTypes.Drop);

                var pos = _screwdriver.screwdriver.Position;
                var size = _screwdriver.screwdriver.Size;

                // Horizontally the sprite may stick out by half its width, while vertically it
                // must fit fully; with location width 1000 and screwdriver width 80, x is clamped
                // to the range -40 to 960.
                size.x = size.x * 0.5f;

                if(pos.x < -size.x) {
                    pos.x = -size.x;
                }
                else if(pos.x > Size.x - size.x) {
                    var size2 = Size;
                    pos.x = size2.x - size.x;
                }

                if(pos.y < 0) {
                    pos.y = 0;
                }
                else if(pos.y > Size.y - size.y) {
                    pos.y = Size.y - size.y;
                }

                _screwdriver.screwdriver.Position = pos;

                // The first unfinished screw within radius of the screwdriver head is chosen; if
                // none matches, the loop leaves _curScrew unchanged.
                for(int j = _screws.Count, i = 0; i < j; ++i) {
                    var screw = _screws[i];
                    // With the default isUnscrewing of false, IsOnScrew measures from the
                    // screwdriver head and does not use its second argument.
                    if(!screw.isDone && _screwdriver.IsOnScrew(screw.unscrewingCenter, Vector2.zero)) {
                        _curScrew = i;
                        break;
                    }
                }

                if(_curScrew >= 0) {
                    _screwdriver.SetUpScrewdriver(_screws[_curScrew].unscrewingCenter);
                    SoundPlay(@"screwdriver_fix");

                    _screwdriverHelp.ShowEffectFinger(GetPointForHelp(), false);
                }
                else {
                    // The screwdriver lies loose, so the hint overload that takes its position is
                    // used.
                    _screwdriverHelp.ShowEffectScrewdriver(GetPointForHelp(), _screwdriver.screwdriver.Position);
                }

                // The screwdriver now lies in the scene, so it leaves the inventory.
                InventoryView.RemoveSelectedItem();

                return true;
            }

            return base.OnClickWithItemOnCursor();
        }

        protected override void OnDragEnd(ISceneItem item) {
            base.OnDragEnd(item);

            // A drag that ends with an item on the cursor takes the same path as a click drop.
            if(ItemOnCursor == null) return;

            OnClickWithItemOnCursor();
        }

        protected override bool OnClickWithItemOnCursorInInventory() {
            if(ItemOnCursor.NameEquals(StrScrewdriver)) {
                _screwdriverHelp.ShowEffectScrewdriver(GetPointForHelp(), false);
                return true;
            }

            return base.OnClickWithItemOnCursorInInventory();
        }

        protected void OnEndDragItemInInventory(IInventoryItem item) {
            if(ItemOnCursor.NameEquals(StrScrewdriver)) {
                _screwdriverHelp.ShowEffectScrewdriver(GetPointForHelp(), false);
            }
        }

        protected void OnPointerDown(Vector2 position) {
            // A press counts only while a screw is seated, and only if it hits the visible
            // screwdriver's polygon or falls within radius of the screw center.
            if(_curScrew >= 0) {
                if(((_screwdriver.screwdriver.Active) &&
                    _polygonsController.IsIntersectWithTouch(position, _screwdriver.screwdriver.Id))
                   ||
                   _screwdriver.IsOnScrew(_screws[_curScrew].unscrewingCenter, position, true)) {
                    _isUnscrewing = true;
                    _screws[_curScrew].StartUnscrewing(position);

                    _screwdriverHelp.HideEffect(true);
                }
            }
        }

        protected void OnPointerUp(Vector2 position) {
            // Releasing mid-turn keeps the angle reached so far, since StopUnscrewing only pauses
            // the screw.
            if(_curScrew >= 0 && _isUnscrewing) {
                _isUnscrewing = false;
                _screws[_curScrew].StopUnscrewing();

                OnStopUnscrewing();
            }
        }

        protected override void _onUpdate() {
            base._onUpdate();

            if(_curScrew >= 0 && _isUnscrewing) {
                // The screw sets isDone itself once its accumulated angle reaches the maximum.
                _screws[_curScrew].Unscrewing(InputManager.Instance.PointerPosition);
                if(_screws[_curScrew].isDone) {
                    _isUnscrewing = false;
                    OnStopUnscrewing();
                }
            }

            var dt = Time.deltaTime;
            // The sound stoppers are static and shared by all screws, so they are ticked once per
            // frame here.
            Screw.soundStopperTwisting.Update(dt);
            Screw.soundStopperUntwisting.Update(dt);
        }

        private void OnStopUnscrewing() {
            // A finished screw frees the screwdriver and the win check runs; a release before
            // completion points the finger hint back at the same screw.
            if(_screws[_curScrew].isDone) {
                _screwdriver.TakeOffScrewdriver();
                _curScrew = -1;
                SoundPlay(@"screwdriver_unfix");

                // The win holds only if no screw is left undone.
                var allScrewsDone = true;
                for(var i = _screws.Count - 1; i >= 0; --i) {
                    if(!_screws[i].isDone) {
                        allScrewsDone = false;
                        break;
                    }
                }
                _isWin = allScrewsDone;

                if(!_isWin) {
                    _screwdriverHelp.ShowEffectScrewdriver(GetPointForHelp(), _screwdriver.screwdriver.Position);
                }
            }
            else {
                _screwdriverHelp.ShowEffectFinger(GetPointForHelp(), true);
            }
        }

        private Vector2 GetPointForHelp() {
            // With nothing seated, the hint targets the first unfinished screw in list order.
            if(_curScrew < 0) {
                for(int j = _screws.Count, i = 0; i < j; ++i) {
                    if(!_screws[i].isDone) {
                        return _screws[i].unscrewingCenter;
                    }
                }
            }

            return _screws[_curScrew].unscrewingCenter;
        }

        private void ReturnScrewdriverToInventory() {
            // Active means the screwdriver is out of the inventory, either seated or loose in the
            // scene.
            if(_screwdriver.screwdriver.Active) {
                if(_curScrew >= 0) {
                    _isUnscrewing = false;
                    _screws[_curScrew].StopUnscrewing();

                    _curScrew = -1;

                    _screwdriver.TakeOffScrewdriver();
                }
                else if(IsItemOnCursor()) {
                    // Quest items are removed from the cursor and other items are dropped, so the
                    // cursor is empty before the screwdriver goes back.
                    if(ItemOnCursor.IsQuestItem) {
                        GameCursor.RemoveItem();
                    }
                    else {
                        DropItemFromCursor(CursorItemDropTypes.Drop);
                    }
                }

                _screwdriver.HideScrewdriver();
                // A new inventory item is created from the scene sprite, which was just hidden.
                inventory.Add(new InventoryItem(_screwdriver.screwdriver));
            }
        }

        private void OnPuzzleWin() {
            // Fall events from screws that finish before the last one pass through here without
            // effect.
            if(_isWin) {
                FinishPuzzle();

                LuaHelper.CallFunction(@"extern_OnPuzzleSolved");
            }
        }

        /// <summary>
        /// An instant solve hides every screw without fall animations and finishes without calling
        /// the Lua function.
        /// </summary>
        protected override void _solve() {
            for(var i = _screws.Count - 1; i >= 0; --i) {
                _screws[i].HideScrew();
            }
            _screwdriverHelp.HideEffect(false);
            _isWin = true;
            FinishPuzzle();
        }

        private void FinishPuzzle() {
            // Detaching the handlers at the end keeps later fall events from reaching OnPuzzleWin
            // after the puzzle is over.
            Screw.soundStopperTwisting.StopImmediately();
            Screw.soundStopperUntwisting.StopImmediately();

            _screwdriver.HideScrewdriver();

            for(var i = _screws.Count - 1; i >= 0; --i) {
                _screws[i].OnEndFallenEvent -= OnPuzzleWin;
            }
        }
    }
}
