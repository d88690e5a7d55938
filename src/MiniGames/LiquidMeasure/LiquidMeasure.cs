/*
 * Runs a pouring puzzle in which the player moves liquid between beakers until one holds exactly
 * requiredFill units, then drops a tablet on that beaker. Each beaker is drawn as one sprite per
 * fill level, which are looked up by name at init and wrapped in a Beaker with its tablet-related
 * sprites. A source is chosen either by clicking it and then clicking a target, or by dragging it
 * onto a target, and both paths end in TransferLiquid. _curBeaker holds the chosen source (-1 for
 * none) and _filledBeaker the beaker that reached the target (-1 until then); once that is set,
 * beaker clicks and drags are ignored.
 */
using System.Collections.Generic;
using Game.Helpers;
using Game.Scene;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.LiquidMeasure
{
    public class LiquidMeasure : GameLocation
    {
        /// <summary>
        /// Parallel to beakersFill: entry i is beaker i's capacity and also the highest fill level
        /// that has a sprite.
        /// </summary>
        public List<int> beakersCapacity;
        /// <summary>
        /// Starting fill per beaker, applied by InitPuzzle on init and on reset; it needs at least
        /// as many entries as beakersCapacity.
        /// </summary>
        public List<int> beakersFill;
        /// <summary>
        /// A beaker becomes the solved one when either side of a pour ends with exactly this
        /// amount.
        /// </summary>
        public int requiredFill;

        private List<Beaker> _beakers;
        private const string StrBeaker = "beaker";

        /// <summary>
        /// Index of the source beaker chosen by click or drag, or -1 when nothing is selected.
        /// </summary>
        private int _curBeaker;
        /// <summary>
        /// Index of the beaker that reached requiredFill, or -1; FinishPuzzle and the tablet check
        /// use it as an index, so they run only after it is set.
        /// </summary>
        private int _filledBeaker;

        private PolygonsController _polygonsController;

        protected override void _onInit()
        {
            base._onInit();

            var countBeakers = beakersCapacity.Count;

            _beakers = new List<Beaker>(countBeakers);

            for (var i = 0; i < countBeakers; i++)
            {
                var maxCount = beakersCapacity[i];

                var beakers = new List<SceneItemSprite>(maxCount + 1);
                // One sprite per level from 0 to capacity, so a capacity of 3 for the second
                // beaker loads beaker2_0 through beaker2_3; the list index equals the fill amount.
                for (var j = 0; j <= maxCount; j++)
                {
                    beakers.Add((SceneItemSprite) GetItem(StrBeaker + (i + 1) + "_" + j));
                }

                var initFieldSprite = (SceneItemSprite) GetItem("#s_beaker" + (i + 1));

                var nameReqSprite = StrBeaker + (i + 1) + "_" + requiredFill;

                // A beaker smaller than requiredFill can never hold the required amount, so its
                // three tablet-related sprites are not looked up and stay null.
                var tabletSprite = maxCount < requiredFill
                    ? null
                    : (SceneItemSprite) GetItem(nameReqSprite + "_tablet");
                var tabletNaklSprite = maxCount < requiredFill
                    ? null
                    : (SceneItemSprite) GetItem("#n_nakl_" + nameReqSprite + "_tablet");
                var reagentSprite = maxCount < requiredFill
                    ? null
                    : (SceneItemSprite) GetItem(nameReqSprite + "_reagent");

                _beakers.Add(new Beaker(beakers, maxCount, initFieldSprite,
                    tabletSprite, tabletNaklSprite, reagentSprite));
            }

            _polygonsController = GetComponent<PolygonsController>();

            // Runs last because InitPuzzle indexes the finished _beakers list.
            InitPuzzle();
        }

        protected override void _resetState()
        {
            base._resetState();
            InitPuzzle();
        }

        private void InitPuzzle()
        {
            // Restores each beaker to its starting fill and clears the highlight from every level
            // sprite, because SelectBeaker may have left one lit.
            for (var i = _beakers.Count - 1; i >= 0; i--)
            {
                var beaker = _beakers[i];
                beaker.ResetBeaker(beakersFill[i]);
                foreach (var sprite in beaker.beakers)
                {
                    sprite.HighlightIntensity = 0;
                }
            }

            // Input starts with no selection and no solved beaker.
            _curBeaker = -1;
            _filledBeaker = -1;
        }

        protected override void _onActivate()
        {
            base._onActivate();
            // Hands this location's AnimationHandler to Beaker through a static call on every
            // activation.
            Beaker.InitBeakerAnimationHandler(AnimationHandler);
        }

        public override void SetItemOnCursor(ISceneItem item, bool hideChildren = true)
        {
            // Beaker sprites are held by their centre while on the cursor; other items keep their
            // existing hot spot.
            if (item.Name.StartsWith(StrBeaker, System.StringComparison.InvariantCultureIgnoreCase))
            {
                item.HotSpot = 0.5f * item.Size;
            }

            base.SetItemOnCursor(item, hideChildren);
        }

        protected override bool OnClickItem(ISceneItem item)
        {
            if (base.OnClickItem(item)) return true;

            // Clicking works only until a beaker reaches requiredFill: the first beaker click
            // highlights and stores the source, a click on another beaker pours into it, and a
            // click on the source again cancels.
            if (_filledBeaker < 0)
            {
                var num = NumberBeaker(item.Name);
                if (num >= 0)
                {
                    if (_curBeaker < 0)
                    {
                        SelectBeaker(num, true);
                        _curBeaker = num;

                        SoundPlay("beaker_take", 1f);
                    }
                    else if (num != _curBeaker)
                    {
                        SelectBeaker(_curBeaker, false);

                        TransferLiquid(_curBeaker, num);
                        _curBeaker = -1;
                    }
                    else
                    {
                        SkipSelection(true);
                    }

                    // Any beaker click is consumed here, even when the pour moved nothing.
                    return true;
                }
            }

            return false;
        }

        protected override bool OnClickWithItemOnCursor()
        {
            if (ItemOnCursor.NameEquals("tablet"))
            {
                if (_filledBeaker >= 0)
                {
                    var beaker = _beakers[_filledBeaker];
                    // Tests against the sprite for the filled beaker's current level: a tablet
                    // picked by click is tested at the pointer position, and a dragged one by the
                    // overlap of its own polygon.
                    if ((InventoryView.HasItemSelectedByClick &&
                         _polygonsController.IsIntersectWithTouch(
                             ObleNia.InputSystem.InputManager.Instance.PointerPosition,
                             beaker.beakers[beaker.fill].Id)) ||
                        (!InventoryView.HasItemSelectedByClick &&
                         _polygonsController.IsIntersect(ItemOnCursor.PolygonePaths,
                             beaker.beakers[beaker.fill].Id))
                    )
                    {
                        inventory.Remove(ItemOnCursor.Name, false);
                        if (ItemOnCursor.IsQuestItem) GameCursor.RemoveItem();

                        OnPuzzleWin();

                        return true;
                    }
                }

                // Reached when no beaker is filled yet or the tablet missed it; the base handler
                // still runs afterwards.
                PopupConversation.Start("Not5Cups", LuaHelper);
            }

            return base.OnClickWithItemOnCursor();
        }

        protected override void OnDragBegin(ISceneItem item)
        {
            base.OnDragBegin(item);
            // Starting a drag cancels any click-selected inventory item and any click-selected
            // beaker first.
            if (InventoryView.HasItemSelectedByClick) InventoryView.ReturnToInventoryItemOnCursor(false);

            SkipSelection(true);

            if (item == null) return;

            if (_filledBeaker < 0)
            {
                var num = NumberBeaker(item.Name);
                if (num >= 0)
                {
                    // The beaker sprite itself goes onto the cursor and is centred by
                    // SetItemOnCursor above.
                    SetItemOnCursor(item);
                    _beakers[num].SetBeakerOnCursor();
                    _curBeaker = num;

                    SoundPlay("beaker_take", 1f);
                }
            }
        }

        protected override void OnDragEnd(ISceneItem item)
        {
            base.OnDragEnd(item);
            if (_curBeaker < 0) return;

            // The target is the beaker under the release point. If that item is not a beaker and
            // the beaker is still on the cursor, the target is the first other beaker whose
            // current-level sprite overlaps the dragged one, searched from the highest index.
            var num = -1;
            if (item != null)
            {
                num = NumberBeaker(item.Name);
            }

            if (num < 0 && ItemOnCursor != null)
            {
                var beaker = _beakers[_curBeaker];
                var id = beaker.beakers[beaker.fill].Id;
                for (var i = _beakers.Count - 1; i >= 0; i--)
                {
                    var beaker2 = _beakers[i];
                    if (i != _curBeaker &&
                        _polygonsController.IsIntersect(id, beaker2.beakers[beaker2.fill].Id))
                    {
                        num = i;
                        break;
                    }
                }
            }

            if (num >= 0)
            {
                // The dragged sprite returns to its origin before DropBeakerFromCursor and the
                // pour run.
                if (ItemOnCursor != null)
                {
                    DropItemFromCursor(ObleNia.Scene.CursorItemDropTypes.DropToOriginAsActive);
                }

                _beakers[_curBeaker].DropBeakerFromCursor();
                TransferLiquid(_curBeaker, num);
                _curBeaker = -1;

                SoundPlay("beaker_put", 1f);
            }
            else if (ItemOnCursor != null)
            {
                // Released over nothing: the beaker goes back and the selection clears with the
                // put-down sound.
                SkipSelection(true);
            }
        }

        /// <summary>
        /// Marks the beaker at _filledBeaker with stars on its current-level sprite and notifies
        /// Lua; the tablet is then accepted in OnClickWithItemOnCursor.
        /// </summary>
        private void RightFilledBeaker()
        {
            var beaker = _beakers[_filledBeaker];

            MagicStars.Show(beaker.beakers[beaker.fill], "1");

            LuaHelper.CallFunction("extern_OnRightFilledBeaker");
        }

        private void OnPuzzleWin()
        {
            FinishPuzzle();
            LuaHelper.CallFunction("extern_OnPuzzleSolved");
        }

        /// <summary>
        /// Clears the cursor and the selection. If no beaker is filled yet, it sets the first three
        /// beakers to fixed amounts and treats beaker 0 as filled, so at least three beakers must
        /// exist. FinishPuzzle then runs as in a normal win, but extern_OnPuzzleSolved is not
        /// called here.
        /// </summary>
        protected override void _solve()
        {
            if (IsItemOnCursor())
            {
                if (ItemOnCursor.IsQuestItem)
                {
                    GameCursor.RemoveItem();
                }
                else
                {
                    DropItemFromCursor(ObleNia.Scene.CursorItemDropTypes.DropToOriginAsInactive);
                }
            }

            SkipSelection();


            if (_filledBeaker < 0)
            {
                _filledBeaker = 0;
                var task = new[] {5, 2, 3};
                for (var i = 0; i < task.Length; i++)
                {
                    _beakers[i].Fill(task[i]);
                }
            }

            FinishPuzzle();
        }

        /// <summary>
        /// Needs _filledBeaker to be set; hides the stars from RightFilledBeaker and applies the
        /// tablet to that beaker.
        /// </summary>
        private void FinishPuzzle()
        {
            SoundPlay("tablet_put", 1f);
            var beaker = _beakers[_filledBeaker];
            MagicStars.Hide(beaker.beakers[beaker.fill]);
            beaker.UseTablet();
        }

        /// <summary>
        /// A selection is either a dragged beaker on the cursor, which is dropped back to its
        /// origin, or a click selection, which is unhighlighted; both end with _curBeaker at -1.
        /// </summary>
        private void SkipSelection(bool withSound = false)
        {
            if (_curBeaker >= 0)
            {
                if (ItemOnCursor != null)
                {
                    DropItemFromCursor(ObleNia.Scene.CursorItemDropTypes.DropToOriginAsActive);
                    _beakers[_curBeaker].DropBeakerFromCursor();
                }
                else
                {
                    SelectBeaker(_curBeaker, false);
                }

                if (withSound) SoundPlay("beaker_put", 1f);

                _curBeaker = -1;
            }
        }

        private int NumberBeaker(string itemName)
        {
            // Searches from the highest index so that names for beakers 10 and up match before the
            // shorter beaker1 prefix, e.g. beaker12_3 is tried against beaker12 first. Names not
            // starting with beaker plus a number, such as #s_beaker1, give -1.
            for (var i = _beakers.Count - 1; i >= 0; i--)
            {
                if (itemName.StartsWith(StrBeaker + (i + 1),
                    System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        private void SelectBeaker(int n, bool select)
        {
            // Only the sprite for the current fill level is lit or unlit.
            _beakers[n].beakers[_beakers[n].fill].HighlightIntensity = select ? 1 : 0;
        }

        private void TransferLiquid(int scrNumber, int destNumber)
        {
            var beakerScr = _beakers[scrNumber];
            var beakerDest = _beakers[destNumber];

            // Pours as much as the destination can take. The sum goes to the destination, clipped
            // to its capacity, and the surplus stays in the source. Example: destination at 2 of 5
            // and source at 4 give cnt 6, so trans is 1 and cnt is 5; when the sum fits, trans
            // stays 0 and the source is emptied.
            if (beakerDest.fill < beakerDest.maxFill && beakerScr.fill > 0)
            {
                var trans = 0;
                var cnt = beakerDest.fill + beakerScr.fill;
                if (cnt > beakerDest.maxFill)
                {
                    trans = cnt - beakerDest.maxFill;
                    cnt = beakerDest.maxFill;
                }

                beakerScr.Fill(trans);
                beakerDest.Fill(cnt);

                SoundPlay("liquid_pour", 1f);

                // The source is checked first, so when both sides end at requiredFill the source
                // becomes the filled beaker.
                if (trans == requiredFill)
                {
                    _filledBeaker = scrNumber;
                }
                else if (cnt == requiredFill)
                {
                    _filledBeaker = destNumber;
                }

                if (_filledBeaker >= 0)
                {
                    RightFilledBeaker();
                }
            }
            else
            {
                // The destination is full or the source is empty: nothing moves and only the
                // put-down sound plays.
                SoundPlay("beaker_put", 1f);
            }
        }
    }
}
