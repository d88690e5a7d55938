/*
 * Runs a puzzle on a grid of niches where each bottle has one home cell: the layout is shuffled,
 * and the player moves bottles by click, by drag or from the inventory. InkSamples holds the grid,
 * the current selection in _qurNiche and the input handlers, and each Niche animates bottles
 * flying to its home spot. Each finished flight raises StopFlyEvent, which runs
 * CheckLinesAndColumns to lock completed rows and columns and start a flash. Each flash end calls
 * OnAllLinesAndColumnsFound, which reports the win to Lua once all are locked. Niche's static
 * state must be set by Init and InitNicheAnimationHandler before any animated move.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Game.Scene;
using ObleNia;
using ObleNia.InputSystem;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using ObleNia.Types;

namespace MiniGames.InkSamples
{
    /// <summary>
    /// Rows are called lines here, and every grid list is indexed [line][column] with 0-based
    /// indices, while the serialized ButtleNumber values and writeRow are 1-based.
    /// </summary>
    public class InkSamples : GameLocation
    {
        /// <summary>
        /// Serialized cell address used by lockButtles and inventoryButtles; both fields are
        /// 1-based, so the code subtracts one before indexing the grid.
        /// </summary>
        [Serializable]
        public struct ButtleNumber
        {
            public int line;
            public int column;
        }

        public int lines;
        public int columns;
        /// <summary>
        /// Niches locked at start with their own bottle in place; they are left out of the shuffle.
        /// </summary>
        public List<ButtleNumber> lockButtles;
        /// <summary>
        /// Bottles taken from the grid into the inventory at start, leaving their niches empty;
        /// those empty slots are then shuffled like bottles.
        /// </summary>
        public List<ButtleNumber> inventoryButtles;
        /// <summary>
        /// 1-based row whose bottles HideWriteBottles hides.
        /// </summary>
        public int writeRow;
        /// <summary>
        /// Duration of each bottle flight, handed to the static Niche.Init and used as the
        /// LeanTween time.
        /// </summary>
        public float flyTime;
        /// <summary>
        /// Duration handed to each FlashRect.
        /// </summary>
        public float effectTime;

        /// <summary>
        /// _inks[i][j] is the bottle whose home is cell (i, j) and never changes; _niches[i][j]
        /// holds whichever bottle currently sits there, and comparing the two drives the row and
        /// column checks.
        /// </summary>
        private List<List<Niche>> _niches;
        private List<List<Ink>> _inks;
        /// <summary>
        /// Only x is tested for the empty state; both coordinates are always set to -1 together.
        /// </summary>
        private Point _qurNiche; //Выбранная ниша. Если -1, то выбранной ниши нет.
        private const string StrInk = "bottle";

        /// <summary>
        /// Both lists are filled by CheckLinesAndColumns and recreated by each InitPuzzle; once
        /// every column is locked, all lines are added as well.
        /// </summary>
        private List<int> _lockLines; //Список запертых линий.
        private List<int> _lockColumns; //Лист запертых столбцов.

        /// <summary>
        /// Set only when OnClickItem selects a niche; SetItemOnCursor and OnUiClick read it to tell
        /// a click selection from a drag.
        /// </summary>
        private bool _inkByClick; //True, если бутылек не был брошен на курсоре. 
        /// <summary>
        /// Gates CheckLinesAndColumns so that a flight which only returns a bottle to its own niche
        /// runs no check; the check clears it after one pass, so the second flight of a swap does
        /// nothing.
        /// </summary>
        private bool _inkIsChange; //True, если бутылек был переставлен. FALSE, если нет.

        /// <summary>
        /// [0] holds the two horizontal flashers used for lines and [1] the two vertical ones used
        /// for columns; the second flasher is used when the first is still running.
        /// </summary>
        private List<List<FlashRect>> _flashRects; //Массив эффектов. Подсвечивает запертые линии и столбцы.

        /// <summary>
        /// Set by Win(); it makes InitPuzzle leave the grid as it is on later resets.
        /// </summary>
        private bool _isWin; // Выигрыш

        protected override void _onInit()
        {
            base._onInit();
            // Gives all niches the fly time and the draw order of this mask item, which bottles
            // take while flying so they sit above the others.
            Niche.Init(flyTime, ((SceneItemMask)GetItem("#m_italian_bottles")).OrderInLayer);

            _inks = new List<List<Ink>>(lines);
            _niches = new List<List<Niche>>(lines);
            for (int i = 0; i < lines; i++) {
                List<Ink> innerInks = new List<Ink>(columns);
                List<Niche> innerNiches = new List<Niche>(columns);
                for (int j = 0; j < columns; j++) {
                    // The 1-based indices are joined without a separator, e.g. i = 0, j = 2 gives
                    // "bottle_13"; the shadow, lock sprite and niche mask use the same suffix.
                    string inkName = string.Concat("bottle_", i + 1, j + 1);
                    // The Ink records Point(i, j) as its home cell, which is what
                    // CheckLinesAndColumns compares against.
                    Ink ink = new Ink(
                        (SceneItemSprite)GetItem(inkName),
                        (SceneItemSprite)GetItem(inkName + "_shadow"),
                        new Point(i, j),
                        (SceneItemSprite)GetItem(inkName + "_lock")
                    );
                    // The Niche constructor reads the bottle's scene position and order as the
                    // slot's home placement, so it must run before anything moves the bottle; the
                    // niche's bottle itself is assigned later by InitPuzzle.
                    Niche niche = new Niche((SceneItemMask)GetItem("mask_niche_" + (i + 1) + (j + 1)), ink);
                    // Every flight into this niche that finishes without being cancelled runs the
                    // row and column check.
                    niche.StopFlyEvent += CheckLinesAndColumns;
                    innerInks.Add(ink);
                    innerNiches.Add(niche);
                }

                _inks.Add(innerInks);
                _niches.Add(innerNiches);
            }

            _flashRects = new List<List<FlashRect>>(2);
            for (int i = 0; i < 2; i++) {
                List<FlashRect> innerFlashers = new List<FlashRect>(2);
                string weaverName = i == 0 ? "flash_horiz" : "flash_vert";
                SceneItemSprite weaver = (SceneItemSprite)GetItem(weaverName);
                // Offset of the flash sprite from the first niche mask; StartEffect later receives
                // the mask position of the row or column to flash.
                Vector2 offset = weaver.Position - _niches[0][0].nicheMask.Position;
                for (int j = 0; j < 2; j++) {
                    FlashRect flasher = new FlashRect(j == 0 ? weaver : (SceneItemSprite)GetItem(weaverName + "_1"), offset, effectTime);
                    // Each flash end tests for a full win, so the win fires when the last lock
                    // flash completes.
                    flasher.StopFlashEvent += OnAllLinesAndColumnsFound;
                    innerFlashers.Add(flasher);
                }
                _flashRects.Add(innerFlashers);
            }

            _isWin = false;
            InitPuzzle();
        }

        protected override void _resetState()
        {
            base._resetState();
            // A reset rebuilds a shuffled layout unless the puzzle was marked won.
            InitPuzzle();
        }

        //ИНИЦИАЛИЗАЦИЯ ГОЛОВОЛОМКИ
        private void InitPuzzle()
        {
            if (_isWin) return;

            // Puts every bottle back in its home niche and unlocks it, so the locking and
            // shuffling below start from a known layout.
            for (int i = 0; i < lines; i++) {
                for (int j = 0; j < columns; j++) {
                    Ink ink = _inks[i][j];
                    ink.ResetInk();
                    _niches[i][j].ResetNiche(ink);
                }
            }

            // Clears the shared flight counter that OnClickItem and OnDragBegin use to ignore
            // input.
            Niche.effectsCount = 0;

            for (int i = lockButtles.Count - 1; i >= 0; i--) {
                // Locked niches keep their own bottle, since every niche holds its home bottle at
                // this point.
                _niches[lockButtles[i].line - 1][lockButtles[i].column - 1].LockNiche();
            }
            // Removes bottles left from a previous round first, so the adds below do not duplicate
            // inventory entries.
            RemoveInksFromInventory();
            // Прячем бутыльки в инвентарь
            for (int i = 0; i < inventoryButtles.Count; i++) {
                // The niche's bottle is hidden and added as an inventory item, and the niche is
                // emptied.
                Niche niche = _niches[inventoryButtles[i].line - 1][inventoryButtles[i].column - 1];
                inventory.Add(new InventoryItem(niche.nicheInk.bottle));
                niche.nicheInk.HideBottle();
                niche.nicheInk = null;
            }

            // Collects the contents of every unlocked niche, including null for niches emptied
            // above, so empty slots are shuffled along with bottles.
            List<Ink> allInk = new List<Ink>(lines * columns);
            for (int i = 0; i < lines; i++) {
                for (int j = 0; j < columns; j++) {
                    if (_niches[i][j].IsLock) continue;
                    allInk.Add(_niches[i][j].nicheInk);
                }
            }

            for (int i = 0; i < lines; i++) {
                for (int j = 0; j < columns; j++) {
                    if (_niches[i][j].IsLock) continue;
                    // Draw without replacement: allInk holds one entry per unlocked niche, so it
                    // never runs out here. E.g. with 9 unlocked niches the first draw is from
                    // 0..8, the next from 0..7 and so on, giving a random permutation.
                    int rnd = UnityEngine.Random.Range(0, allInk.Count);
                    Ink ink = allInk[rnd];
                    // Without fly, PutTheInkInTheNiche snaps the bottle to this niche's home
                    // position and order at once.
                    if (ink != null)
                        _niches[i][j].PutTheInkInTheNiche(ink);
                    else
                        _niches[i][j].nicheInk = null;
                    allInk.RemoveAt(rnd);
                }
            }

            for (int i = 0; i < 2; i++) {
                for (int j = 0; j < 2; j++) {
                    _flashRects[i][j].ResetFlashRect();
                }
            }

            _qurNiche = new Point(-1, -1);

            // Fresh lock lists start empty even if the shuffle happens to place a full row
            // correctly, because checks only run after a player move.
            _lockLines = new List<int>(lines);
            _lockColumns = new List<int>(columns);

            _inkByClick = false;
            _inkIsChange = false;
        }

        protected override void _onActivate()
        {
            base._onActivate();
            // Animated moves and flashes use these static handlers, so they must be set before any
            // flight; InitPuzzle's moves are instant and do not need them.
            Niche.InitNicheAnimationHandler(AnimationHandler);
            FlashRect.InitFlashRectAnimationHandler(AnimationHandler);
        }

        protected override void _onFocus()
        {
            base._onFocus();
            // While this location has focus, bottle items on the cursor get Scene choice priority
            // and other items keep the default.
            GameCursor.OverrideItemOnCursorChoicePriority = invItem => {
                return invItem.Name.StartsWith(StrInk, StringComparison.OrdinalIgnoreCase)
                    ? InventoryItemChoicePriority.Scene
                    : InventoryItemChoicePriority.Default;
            };
        }

        protected override void _onFocusLost()
        {
            base._onFocusLost();
            // Restores the default priority and puts any pending selection back into its niche.
            GameCursor.OverrideItemOnCursorChoicePriority = null;
            SkipSelection();
        }

        public override void SetItemOnCursor(ISceneItem item, bool hideChildren = true)
        {
            // Centering the hotspot makes ItemOnCursor.Position + HotSpot the bottle's center,
            // which OnDragEnd and OnClickWithItemOnCursor hit-test against the niches.
            if (item.Name.StartsWith(StrInk, StringComparison.OrdinalIgnoreCase)) {
                //Если это бутылек, то хот спот пердвигаем в центр.
                item.HotSpot = 0.5f * item.Size;
            }
            // A bottle selected by click is deselected when another item is put on the cursor,
            // unless the inventory holds a click selection.
            if (_inkByClick && !InventoryView.HasItemSelectedByClick)
                SkipSelection(false, false);
            base.SetItemOnCursor(item, hideChildren);
        }

        protected override bool OnClickItem(ISceneItem item)
        {
            if (base.OnClickItem(item))
                return true;

            // While any bottle is flying, clicks on niches are ignored.
            if (Niche.effectsCount > 0)
                return false;

            // Each click starts with no pending change and no click selection; only a first click
            // that selects a niche sets _inkByClick again.
            _inkIsChange = false;

            _inkByClick = false;
            for (int i = 0; i < lines; i++) {
                for (int j = 0; j < columns; j++) {
                    Niche qurNiche = _niches[i][j];
                    // Niches are matched by mask name, case-insensitively.
                    if (string.Equals(item.Name, qurNiche.nicheMask.Name, StringComparison.OrdinalIgnoreCase)) {
                        if (_qurNiche.x < 0) {
                            //Если выбранной ниши нет
                            if (qurNiche.nicheInk != null) {
                                //Если в нише есть бутылек
                                _qurNiche = new Point(i, j);
                                qurNiche.SelectNiche(true);
                                _inkByClick = true;
                                SoundPlay("bottle_take");
                                return true;
                            }
                            // Clicking an empty niche with nothing selected does nothing.
                            return false;
                        }
                        //Если уже есть нажатая ниша
                        Niche qurNiche2 = _niches[_qurNiche.x][_qurNiche.y];
                        // The earlier selection's highlight is removed in every second-click case.
                        qurNiche2.SelectNiche(false);
                        if (qurNiche.nicheInk != null) {
                            // Clicking the selected niche again only deselects it; clicking a
                            // different filled niche swaps the two bottles, both flying.
                            if (i != _qurNiche.x || j != _qurNiche.y) {
                                //МЕНЯЕМ БУТЫЛЬКИ МЕСТАМИ
                                Ink ink = qurNiche.nicheInk;
                                qurNiche.PutTheInkInTheNiche(qurNiche2.nicheInk, true);
                                qurNiche2.PutTheInkInTheNiche(ink, true);
                                _inkIsChange = true;
                                SoundPlay("bottle_swap");
                            }
                            else {
                                SoundPlay("bottle_put");
                            }
                        }
                        else {
                            //Бутылька нет - переносим
                            qurNiche.PutTheInkInTheNiche(qurNiche2.nicheInk, true);
                            // Moving into an empty niche empties the source, so the number of
                            // bottles on the grid stays the same.
                            qurNiche2.nicheInk = null;
                            _inkIsChange = true;
                            SoundPlay("bottle_put");
                        }
                        _qurNiche = new Point(-1, -1);
                        return true;
                    }
                }
            }

            // A click that hits no niche cancels any selection.
            SkipSelection();
            return false;
        }

        protected override bool OnClickWithItemOnCursor()
        {
            if (ItemOnCursor.Name.StartsWith(StrInk, StringComparison.OrdinalIgnoreCase)) {
                // The pointer is used when the item was picked by click; for a drag the bottle's
                // center is used.
                Vector2 position = InputManager.Instance.PointerPosition;
                if (!InventoryView.HasItemSelectedByClick) {
                    position = GameCursor.ItemOnCursor.Position + GameCursor.ItemOnCursor.HotSpot;
                }

                for (int i = 0; i < lines; i++) {
                    for (int j = 0; j < columns; j++) {
                        Niche qurNiche = _niches[i][j];
                        // Locked niches have inactive masks and are skipped, so they never accept
                        // a bottle.
                        if (qurNiche.nicheMask.Active) {
                            Rect rnNiche = new Rect(qurNiche.nicheMask.Position, qurNiche.nicheMask.Size);
                            if (rnNiche.Contains(position)) {
                                // Maps the cursor item's name back to its Ink; a name matching no
                                // bottle gives null and falls through to the base handler.
                                Ink ink = DefineInk(ItemOnCursor.Name);
                                if (ink != null) {
                                    DropItemFromCursor();
                                    _inkIsChange = true;
                                    if (qurNiche.nicheInk != null) {
                                        //Если в нише есть бутылек
                                        Ink tempInk = qurNiche.nicheInk;
                                        // The niche's bottle is hidden and takes over the
                                        // inventory entry of the placed bottle, while the placed
                                        // bottle flies in.
                                        tempInk.HideBottle();
                                        qurNiche.PutTheInkInTheNiche(ink, true);
                                        inventory.Replace(ink.bottle.Name,
                                            new InventoryItem(tempInk.bottle));
                                        SoundPlay("bottle_swap");
                                    }
                                    else {
                                        qurNiche.PutTheInkInTheNiche(ink, true);
                                        SoundPlay("bottle_put");
                                        // With an empty target the placed bottle leaves the
                                        // inventory entirely.
                                        InventoryView.RemoveSelectedItem();
                                    }
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return base.OnClickWithItemOnCursor();
        }

        protected override void OnDragBegin(ISceneItem item)
        {
            base.OnDragBegin(item);
            // Drags are ignored while bottles fly; otherwise any existing selection is dropped
            // silently first.
            if (Niche.effectsCount > 0)
                return;
            SkipSelection(false, true);
            if (item == null)
                return;
            if (InventoryView.HasItemSelectedByClick)
                InventoryView.ReturnToInventoryItemOnCursor(false, true);
            for (int i = 0; i < lines; i++) {
                for (int j = 0; j < columns; j++) {
                    Niche qurNiche = _niches[i][j];
                    if (string.Equals(item.Name, qurNiche.nicheMask.Name, StringComparison.OrdinalIgnoreCase) && qurNiche.nicheInk != null) {
                        _qurNiche = new Point(i, j);
                        // The niche stays recorded in _qurNiche while its bottle rides the cursor,
                        // until OnDragEnd or SkipSelection places the bottle.
                        SetItemOnCursor(qurNiche.nicheInk.bottle);
                        SoundPlay("bottle_take");
                        return;
                    }
                }
            }
        }

        protected override void OnDragEnd(ISceneItem item)
        {
            base.OnDragEnd(item);

            // Does nothing unless OnDragBegin picked up a niche bottle.
            if (_qurNiche.x < 0)
                return;

            // The hit point is the bottle's center, read from the cursor item before it is
            // dropped.
            Vector2 position = GameCursor.ItemOnCursor.Position + GameCursor.ItemOnCursor.HotSpot;
            DropItemFromCursor();
            Niche curNiche = _niches[_qurNiche.x][_qurNiche.y];
            // _inkIsChange stays false when the bottle returns to its own niche, so that flight
            // runs no check.
            _inkIsChange = false;
            for (int i = 0; i < lines; i++) {
                for (int j = 0; j < columns; j++) {
                    Niche niche = _niches[i][j];
                    if (niche.nicheMask.Active) {
                        Rect rnNiche = new Rect(niche.nicheMask.Position, niche.nicheMask.Size);
                        if (rnNiche.Contains(position)) {
                            if (niche.nicheInk != null) {
                                if (i != _qurNiche.x || j != _qurNiche.y) {
                                    //МЕНЯЕМ БУТЫЛИ МЕСТАМИ
                                    Ink ink = _niches[i][j].nicheInk;
                                    _niches[i][j].PutTheInkInTheNiche(curNiche.nicheInk, true);
                                    curNiche.PutTheInkInTheNiche(ink, true);
                                    _inkIsChange = true;
                                    SoundPlay("bottle_swap");
                                }
                                else {
                                    // Dropping on its own niche flies the bottle back to its home
                                    // position.
                                    curNiche.PutTheInkInTheNiche(curNiche.nicheInk, true);
                                    SoundPlay("bottle_put");
                                }
                            }
                            else {
                                //Бутылька нет - переносим
                                _niches[i][j].PutTheInkInTheNiche(curNiche.nicheInk, true);
                                curNiche.nicheInk = null;
                                _inkIsChange = true;
                                SoundPlay("bottle_put");
                            }
                            _qurNiche = new Point(-1, -1);
                            return;
                        }
                    }
                }
            }
            // Dropped outside every active niche, the bottle flies back to the niche it came from.
            curNiche.PutTheInkInTheNiche(curNiche.nicheInk, true);
            _qurNiche = new Point(-1, -1);
            SoundPlay("bottle_put");
        }

        protected override bool OnClickWithItemOnCursorInInventory()
        {
            // A bottle dragged from a niche and clicked onto the inventory becomes an inventory
            // item, and its niche is left empty.
            if (ItemOnCursor.Name.StartsWith(StrInk, StringComparison.OrdinalIgnoreCase) && _qurNiche.x >= 0) {
                Niche curNiche = _niches[_qurNiche.x][_qurNiche.y];
                inventory.Add(new InventoryItem(curNiche.nicheInk.bottle));
                curNiche.nicheInk = null;
                _qurNiche = new Point(-1, -1);
                SoundPlay("bottle_put");
                return true;
            }

            return base.OnClickWithItemOnCursorInInventory();
        }

        protected override void OnUiClick(Vector2 position)
        {
            // Handles a UI click on the inventory while a niche is selected by click rather than
            // by drag: the selected bottle is hidden, removed from its niche and added to the
            // inventory.
            if (GameCursor.HasCursorOver(CursorOverType.Inventory) && _qurNiche.x >= 0 && _inkByClick) {
                if (InventoryView.HasItemSelectedByClick) {
                    InventoryView.ReturnToInventoryItemOnCursor(false, true);
                }
                Niche qurNiche = _niches[_qurNiche.x][_qurNiche.y];
                Ink ink = qurNiche.nicheInk;
                // SkipSelection runs before the niche is emptied, because it uses nicheInk when
                // clearing the highlight or returning the bottle.
                SkipSelection(false, true);
                ink.HideBottle();
                qurNiche.nicheInk = null;
                inventory.Add(new InventoryItem(ink.bottle));
                SoundPlay("bottle_put");
            }
            else
            {
                base.OnUiClick(position);
            }
        }

        //Метод ОКИНУТОГО НА КУРСОРЕ ПРЕДМЕТА
        private void SkipSelection(bool withEffect = false, bool withoutSound = false)
        {
            // When a bottle is on the cursor (a drag), it is dropped and put back into its niche,
            // flying only if withEffect; otherwise the click highlight is removed. The selection
            // is cleared either way.
            if (_qurNiche.x >= 0) {
                Niche qurouNiche = _niches[_qurNiche.x][_qurNiche.y];
                if (ItemOnCursor != null) {
                    DropItemFromCursor();
                    qurouNiche.PutTheInkInTheNiche(qurouNiche.nicheInk, withEffect);
                }
                else {
                    qurouNiche.SelectNiche(false);
                    _inkByClick = false;
                }
                _qurNiche = new Point(-1, -1);
                if (!withoutSound) SoundPlay("bottle_put");
            }
        }

        //ОПРЕДЕЛЯЕТ НАЗВАНИЕ БУТЫЛЬКА
        private Ink DefineInk(string inkName)
        {
            // Linear, case-insensitive search over all bottles by name; returns null when none
            // matches.
            for (int i = _inks.Count - 1; i >= 0; i--) {
                for (int j = _inks[i].Count - 1; j >= 0; j--) {
                    if (string.Equals(inkName, _inks[i][j].bottle.Name, StringComparison.OrdinalIgnoreCase))
                        return _inks[i][j];
                }
            }
            return null;
        }

        //ПРОВЕРКА РЯДОВ И ЗАМОКОВ
        private void CheckLinesAndColumns()
        {
            // Runs only after a move that changed which bottle sits where.
            if (_inkIsChange) {
                // A column is complete when every row j holds the bottle whose home is (j, i); an
                // empty niche fails it.
                for (int i = 0; i < columns; i++) {
                    if (!_lockColumns.Contains(i)) {
                        bool allRightInkColumn = true;
                        for (int j = 0; j < lines; j++) {
                            Niche niche = _niches[j][i];
                            if (niche.nicheInk == null || new Point(j, i) != niche.nicheInk.number) {
                                allRightInkColumn = false;
                                break;
                            }
                        }
                        if (allRightInkColumn) {
                            for (int j = 0; j < lines; j++) {
                                // Locking deactivates each niche mask, and the drop hit tests skip
                                // inactive masks.
                                _niches[j][i].LockNiche();
                            }
                            _lockColumns.Add(i);
                            SoundPlay("line_locked");
                            FlashRect fr = _flashRects[1][0];
                            // Two vertical flashers let two columns flash at once; if the first is
                            // busy, the second gets StartEffect whether or not it is running.
                            if (fr.IsEffect()) {
                                fr = _flashRects[1][1];
                            }
                            fr.StartEffect(_niches[0][i].nicheMask.Position);
                        }
                    }
                }

                // Once every column is locked, every niche holds its home bottle, so all lines are
                // recorded as locked without flashes of their own.
                if (_lockColumns.Count == columns) {
                    //Если все столбцы сошлись, то все линии закрываем автоматически.
                    for (int i = 0; i < lines; i++) {
                        if (!_lockLines.Contains(i)) _lockLines.Add(i);
                    }
                }
                
                // Rows are checked the same way using the horizontal flashers in _flashRects[0]; a
                // complete row may already have niches locked by column checks, and LockNiche
                // simply runs on them again.
                for (int i = 0; i < lines; i++) {
                    if (!_lockLines.Contains(i)) {
                        bool allRightInkLine = true;
                        for (int j = 0; j < columns; j++) {
                            Niche niche = _niches[i][j];
                            if (niche.nicheInk == null || new Point(i, j) != niche.nicheInk.number) {
                                allRightInkLine = false;
                                break;
                            }
                        }
                        if (allRightInkLine) {
                            for (int j = 0; j < columns; j++) {
                                _niches[i][j].LockNiche();
                            }
                            _lockLines.Add(i);
                            SoundPlay("line_locked");
                            FlashRect fr = _flashRects[0][0];
                            if (fr.IsEffect()) {
                                fr = _flashRects[0][1];
                            }
                            fr.StartEffect(_niches[i][0].nicheMask.Position);
                        }
                    }
                }
                // Cleared after one pass, so the second flight of a swap does not repeat the
                // check.
                _inkIsChange = false;
            }
        }

        //ВСЕ ЛИНИИ И СТОЛБЦЫ СОШЛИСЬ
        private void OnAllLinesAndColumnsFound()
        {
            // Called at the end of every lock flash; the win is reported only when every line and
            // column is locked.
            if (_lockLines.Count == lines && _lockColumns.Count == columns) {
                SoundPlay("puzzle_completed");
                OnPuzzleWin();
            }
        }

        private void OnPuzzleWin()
        {
            // Win handling is passed to a Lua function.
            LuaHelper.CallFunction("extern_OnPuzzleSolved");
        }

        public void Win()
        {
            // Only stops later InitPuzzle resets; the grid itself is not changed.
            _isWin = true;
        }

        public void HideWriteBottles()
        {
            for (int i = 0; i < columns; i++) {
                // writeRow is 1-based, and every niche in that row must hold a bottle when this
                // runs.
                _niches[writeRow - 1][i].nicheInk.HideBottle();
            }
        }

        protected override void _solve()
        {
            // A quest item is removed from the cursor; any other item is dropped.
            if (IsItemOnCursor()) {
                if (ItemOnCursor.IsQuestItem) {
                    GameCursor.RemoveItem();
                }  else {
                    DropItemFromCursor();
                }
            }

            // Clears the selection silently, then cancels running flights and flashes; a forced
            // StopFly skips StopFlyEvent, so no check runs while solving.
            SkipSelection(false, true);
            for (int i = 0; i < lines; i++) {
                for (int j = 0; j < columns; j++) {
                    _niches[i][j].SkipFly();
                }
            }

            for (int i = _flashRects.Count - 1; i >= 0; i--) {
                for (int j = _flashRects[i].Count - 1; j >= 0; j--) {
                    _flashRects[i][j].SkipEffect();
                }
            }

            // Places every bottle in its home niche, shown and locked, including bottles that were
            // in the inventory, whose entries are removed afterward.
            for (int lineIndex = 0; lineIndex < lines; lineIndex++) {
                for (int columnIndex = 0; columnIndex < columns; columnIndex++) {
                    Niche qurNiche = _niches[lineIndex][columnIndex];
                    Ink ink = _inks[lineIndex][columnIndex];
                    ink.ShowBottle();
                    qurNiche.PutTheInkInTheNiche(ink);
                    qurNiche.LockNiche();
                }
            }
            RemoveInksFromInventory();
        }

        // Удаляем все бутылочки из инвенторя
        private void RemoveInksFromInventory()
        {
            for (int i = 0; i < lines; i++) {
                for (int j = 0; j < columns; j++) {
                    // Removes by name for each of the grid's bottles; names not found in the
                    // inventory are skipped.
                    int index = inventory.IndexOf(_inks[i][j].bottle.Name);
                    if (index != -1)
                        inventory.Remove(index);
                }
            }
        }
    }

    /// <summary>
    /// One slot of the grid: it keeps the home position and draw order of the bottle first placed
    /// there and moves any assigned bottle to that spot. The static fields are shared by all
    /// niches.
    /// </summary>
    public class Niche
    {
        public SceneItemMask nicheMask; //Ниша.
        public Ink nicheInk; //бутылек внутри ниши.
        /// <summary>
        /// Number of flights in progress across all niches; StartFly increments it and StopFly
        /// decrements it, and InkSamples ignores clicks and drags while it is above zero.
        /// </summary>
        public static int effectsCount = 0; //Перемещение бутылей

        /// <summary>
        /// Home placement captured from the bottle at construction; every bottle put here is moved
        /// to it.
        /// </summary>
        private readonly Vector2 _inkPosition; //Позиция бутылька на сцене.
        private readonly int _inkOrderInLayer; //Глубина бутылька на сцене.

        private static float _flyTime; //Время перемещения бутылька.
        private static int _topOrderInLayer; //Глубина бутылька во время перетаскивания (больше всех остальных)
        private static IAnimationHandler _animationHandler;

        /// <summary>
        /// Starts as an empty delegate, so OnStopFly() can be invoked without a null check.
        /// </summary>
        private Action OnStopFly = () => { };
        public event Action StopFlyEvent
        {
            add { OnStopFly += value; }
            remove { OnStopFly -= value; }
        }

        public Niche(SceneItemMask mask, Ink ink)
        {
            nicheMask = mask;
            _inkPosition = ink.bottle.Position;
            _inkOrderInLayer = ink.bottle.OrderInLayer;
        }

        /// <summary>
        /// Set by LockNiche and cleared by ResetNiche; InitPuzzle skips locked niches when
        /// shuffling.
        /// </summary>
        public bool IsLock { get; private set; } // Замок на нише

        /// <summary>
        /// Also clears effectsCount.
        /// </summary>
        public static void Init(float flyTime, int topOrderInLayer)
        {
            _flyTime = flyTime;
            _topOrderInLayer = topOrderInLayer;
            effectsCount = 0;
        }

        public static void InitNicheAnimationHandler(IAnimationHandler animationHandler)
        {
            _animationHandler = animationHandler;
        }

        public void ResetNiche(Ink ink)
        {
            // Only assigns the bottle and unlocks the niche; it does not change the bottle's
            // position.
            nicheInk = ink;
            IsLock = false;
            nicheMask.Active = true;
        }

        public void LockNiche() //Замыкает нишу.
        {
            IsLock = true;
            // Requires a bottle in the niche.
            nicheInk.Lock();
            nicheMask.Active = false;
        }

        public void SelectNiche(bool select) //Подсвечивает нишу. 
        {
            // The highlight is set on the current bottle, so the niche must not be empty.
            nicheInk.bottle.HighlightIntensity = select ? 1 : 0;
        }

        public void PutTheInkInTheNiche(Ink ink, bool withFly = false) //Перемещает бутылек в нишу.
        {
            nicheInk = ink;
            // Without fly, the bottle is snapped to the home position and order at once, and no
            // events fire.
            if (!withFly) {
                nicheInk.bottle.Position = _inkPosition;
                nicheInk.bottle.OrderInLayer = _inkOrderInLayer;
                return;
            }
            // Tweens the bottle from wherever it is to the home position over _flyTime; StartFly
            // runs when the tween begins, and StopFly runs when the handler ends the group keyed
            // by the bottle.
            LTDescr d = LeanTween.value(nicheInk.bottle.GameObject, x => nicheInk.bottle.Position = x, nicheInk.bottle.Position, _inkPosition, _flyTime);
            d.setOnStart(StartFly);
            _animationHandler.RegisterEx(d, nicheInk.bottle, StopFly);
        }

        private void StartFly()
        {
            nicheInk.ShadowActive(false);
            nicheInk.bottle.OrderInLayer = _topOrderInLayer;
            effectsCount++;
        }

        private void StopFly(SceneItemSprite item, bool forced)
        {
            nicheInk.ShadowActive(true);
            nicheInk.bottle.OrderInLayer = _inkOrderInLayer;
            effectsCount--;
            // Only a natural finish raises StopFlyEvent; forced stops from SkipFly do not.
            if (!forced)
                OnStopFly();
        }

        public void SkipFly()
        {
            // Cancels a running flight, decrements effectsCount through a forced StopFly and snaps
            // the bottle home.
            if (nicheInk != null && _animationHandler.IsGroupExists(nicheInk.bottle)) {
                _animationHandler.CancelGroup(nicheInk.bottle);
                StopFly(nicheInk.bottle,true);
                nicheInk.bottle.Position = _inkPosition;
            }
        }
    }
}
