/*
 * Holds the click and drag callbacks that PanelInventoryItem invokes, each receiving the slot and
 * the pointer data; one instance can be passed to many slots.
 */
using System;
using UnityEngine.EventSystems;

namespace ObleNia.TaskSystem
{
    public class PanelInventoryItemEvents
    {
        public Action<PanelInventoryItem, PointerEventData> OnClickEvent { get; set; }

        public Action<PanelInventoryItem, PointerEventData> OnBeginDragEvent { get; set; }

        public Action<PanelInventoryItem, PointerEventData> OnDragEvent { get; set; }

        public Action<PanelInventoryItem, PointerEventData> OnEndDragEvent { get; set; }
    }
}
