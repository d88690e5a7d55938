/*
 * Cursor that carries one inventory item, taken either from a scene item or from an inventory
 * item, and reports its position and the region under it. It also lets callers override the choice
 * priority of the carried item.
 */
using UnityEngine;

using ObleNia.Scene;
using ObleNia.Scene.SceneItems;

namespace ObleNia
{
    public interface IGameCursor 
    {
        IInventoryItem ItemOnCursor { get; }

        void SetItem(ISceneItem sceneItem);

        void SetItem(IInventoryItem inventoryItem, bool isActive);

        void RemoveItem();

        System.Action<ISceneItem> OnSetItemOnCursor { get; set; }

        System.Func<IInventoryItem, InventoryItemChoicePriority> OverrideItemOnCursorChoicePriority { get; set; }

        bool HasCursorItemFromInventory { get; }

        Vector2 Position { get; }

        bool HasCursorOver(CursorOverType cursorOverType);
    }
}
