/*
 * Runs a drag-and-drop puzzle where each top fragment of an inscription is dragged onto its
 * matching bottom fragment. InitPuzzle builds one InscriptionPart per item in upItems, pairing it
 * by name with items in downItems. OnDragEnd tests the dropped fragment's polygon against those
 * paired items, fades out the matched bottom item and marks the part completed. Once every part is
 * completed, CheckPuzzleComplete flies each bottom item to its final marker and then calls the
 * script function for a solved puzzle. _solve marks all parts completed directly and goes through
 * the same completion path.
 */
using System;
using System.Collections.Generic;
using Game.Scene;
using ObleNia;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames
{
    /// <summary>
    /// Разшифровка надписи
    /// </summary>
    public class DecodeInscription : GameLocation
    {
        /// <summary>
        /// Draggable fragments; each one becomes an InscriptionPart.
        /// </summary>
        public List<SceneItemSprite> upItems;
        /// <summary>
        /// Drop targets, found by the name "down_" plus the part key.
        /// </summary>
        public List<SceneItemSprite> downItems;
        public List<SceneItemRect> finalItems;
        /// <summary>
        /// Seconds for the fade of a matched bottom item.
        /// </summary>
        public float timeToHide;
        /// <summary>
        /// Seconds for each bottom item's flight to its final marker.
        /// </summary>
        public float timeFly;

        private List<InscriptionPart> _inscriptionParts;
        /// <summary> Компонент для проверки nice-polygon </summary>
        private PolygonsController _polygonsController;

        /// <summary>
        /// Set once the win animation has started, so CheckPuzzleComplete never starts it twice;
        /// InitPuzzle clears it.
        /// </summary>
        private bool _isWin;

        protected override void _onInit()
        {
            base._onInit();
            _polygonsController = GetComponent<PolygonsController>();
            InitPuzzle();
        }

        protected override void _resetState()
        {
            base._resetState();
            InitPuzzle();
        }

        protected override void OnDragBegin(ISceneItem item)
        {
            // Only fragments that belong to a part can be picked up; dragging any other item does
            // nothing here.
            var findPart = _inscriptionParts.Find(x => x.BaseItem == item);
            if (findPart != null)
            {
                SetItemOnCursor(item, true);
            }
        }

        protected override void OnDragEnd(ISceneItem item)
        {
            if (!IsItemOnCursor())
            {
                return;
            }
            // Matched by Id against the item actually on the cursor, which may differ from the
            // item that raised the event.
            var findPart = _inscriptionParts.Find(x => x.BaseItem.Id == ItemOnCursor.Id);
            if (findPart == null)
            {
                return;
            }
            foreach (var associatedItem in findPart.AssociatedItems)
            {
                // A fragment may have two targets (see InscriptionPart); the first target its
                // polygon overlaps counts as the match.
                bool isWin = _polygonsController.IsIntersectExt(ItemOnCursor.PolygonePaths, associatedItem.Id);
                if (isWin)
                {
                    SoundPlay("pair_ok");
                    // The fragment returns to its start as inactive, so it cannot be dragged
                    // again.
                    DropItemFromCursor(CursorItemDropTypes.DropToOriginAsInactive);

                    // скрываем верхнюю часть (ту, которую нельзя больше двигать)
                    string matchKey = "down_" + findPart.Key;
                    // Only the exact-key bottom item is faded, even when the overlap was found
                    // with the second associated item.
                    var itemToHide = findPart.AssociatedItems.Find(x => string.Equals(matchKey, x.Name));
                    if (itemToHide != null)
                    {
                        var descr = LeanTween.alpha(itemToHide.GameObject, 0, timeToHide);
                        // If the tween is cancelled (forced), the item stays active and no
                        // completion check runs from here.
                        AnimationHandler.RegisterEx(descr, "appearance_anim", (id, forced) =>
                        {
                            if (!forced)
                            {
                                itemToHide.Active = false;
                                CheckPuzzleComplete();
                            }
                        });
                        // The part counts as completed only when its exact-key bottom item exists;
                        // otherwise the drop is accepted but the part stays open.
                        findPart.Completed = true;
                    }
                    return;
                }
            }
            // No target overlapped, so the fragment goes back active and can be tried again.
            DropItemFromCursor(CursorItemDropTypes.DropToOriginAsActive);
            SoundPlay("pair_invalid");
        }

        protected override void _solve()
        {
            if (IsItemOnCursor())
            {
                // Quest items are removed from the cursor rather than returned to the scene.
                if (ItemOnCursor.IsQuestItem) GameCursor.RemoveItem();
                else DropItemFromCursor(CursorItemDropTypes.DropToOriginAsActive);
            }

            // скрываем все кроме нижней части
            foreach (var part in _inscriptionParts)
            {
                part.BaseItem.Active = false;
                // Index 0 holds the exact-key bottom item when one was found, because it is added
                // before the base-key one.
                part.AssociatedItems[0].Active = false;
                part.Completed = true;
            }
            CheckPuzzleComplete();
        }

        private void InitPuzzle()
        {
            // Restores white on every target before the parts are rebuilt.
            downItems.ForEach(x => x.Color = Color.white);
            // Parts are recreated, so every Completed flag starts false after a reset.
            _inscriptionParts = new List<InscriptionPart>(upItems.Count);
            upItems.ForEach(x => _inscriptionParts.Add(new InscriptionPart(x, downItems)));
            _isWin = false;
        }

        // определяем конец игры клики на верхнюю часть
        private void CheckPuzzleComplete()
        {
            if (_isWin) return;
            // Any part still open means the puzzle is not finished yet.
            var notCompeled = _inscriptionParts.Find(x => !x.Completed);
            if (notCompeled != null) return;

            _isWin = true;
            foreach (var fItem in finalItems)
            {
                // Strips the seven-character "@final_" prefix; for example a marker "@final_a"
                // pairs with the bottom item "down_a".
                string key = "down_" + fItem.Name.Substring("@final_".Length);
                var destPos = fItem.Position;
                var downItem = downItems.Find(x => string.Equals(x.Name, key));
                if (downItem != null)
                {
                    // The fly animations share the "win_anim" group, so the solved script function
                    // is called once, when the last one ends or the group is cancelled.
                    AnimationHandler.RegisterEx(
                        LeanTween.value(downItem.GameObject, p => downItem.Position = p, downItem.Position, destPos, timeFly),
                        "win_anim",
                        (id, forced) => LuaHelper.CallFunction("extern_OnPuzzleSolved"))
                    ;
                }
                else Debug.LogErrorFormat("DecodeInscription: Can't found item {0}", key);
            }
        }

        /// <summary> класс для хранения частей пазла </summary>
        private class InscriptionPart
        {
            /// <param name="item">верхний элемент</param>
            /// <param name="targetList">список элементов, которые привязаны к верхнему</param>
            public InscriptionPart(ISceneItem item, List<SceneItemSprite> targetList)
            {
                BaseItem = item;

                // нам нужно чтобы hot spot был в центре полигона
                item.HotSpot = item.Size * 0.5f;

                // Drops the first three characters of the fragment name; for example a name
                // "up_e2" gives the key "e2".
                Key = item.Name.Substring(3);
                AssociatedItems = new List<ISceneItem>(2);
                string prefix = "down_" + Key;
                var nextItem = targetList.Find(x => string.Equals(x.Name, prefix));
                if (nextItem != null) AssociatedItems.Add(nextItem);

                // если срабатывает для второй составной части буквы (например буква ё), тогда нужно добавить в список и первую часть при необходимости
                if (Key.EndsWith("2"))
                {
                    // With the key "e2", the first lookup finds "down_e2" and this one finds
                    // "down_e".
                    prefix = "down_" + Key.Substring(0, Key.Length - 1);
                    nextItem = targetList.Find(x => string.Equals(x.Name, prefix));
                    if (nextItem != null) AssociatedItems.Add(nextItem);
                }
            }

            public ISceneItem BaseItem { get; private set; }
            public string Key { get; private set; }
            public List<ISceneItem> AssociatedItems { get; private set; }
            public bool Completed { get; set; }
        }
    }
}
