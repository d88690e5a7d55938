/*
 * Interactive inventory panel that handles item selection and dragging, returns the cursor item to
 * the inventory, places captions and takes per-item sound keys for picking up and putting down
 * items.
 */
using System;
using UnityEngine;

namespace ObleNia
{
    public interface IInventoryView 
    {
        void ReturnToInventoryItemOnCursor(bool onlyItemsFromInventory = false, bool playReturnSound = true);

        IInventoryItem GetItemUnderCursor();

        void RemoveSelectedItem();

        bool Active { get; set; }

        Action OnDragBeginItemFromInventory { get; set; }

        Action OnDrageEndItemFromInventory { get; set; }

        bool HasSelectedInventoryItem { get; }

        /// <summary>
        /// This callback receives the dragged item, while the drag begin and drag end callbacks
        /// take no parameters.
        /// </summary>
        Action<IInventoryItem> OnEndDragItemInInventory { get; set; }

        Func<IInventoryItem, string> ItemTakeSoundKey { get; set; }

        Func<IInventoryItem, string> ItemPutSoundKey { get; set; }

        void SetCaptionTextPosition(Vector2 position);

        void SkipSelection();

        bool HasItemSelectedByClick { get; }

    }
}
