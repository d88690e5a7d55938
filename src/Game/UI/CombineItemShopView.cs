/*
 * Shows one ingredient of a combine recipe as an icon, a price and an owned/required counter whose
 * color tells whether enough is held. AssignItem must run first. Clicking then opens an item info
 * window, and the counter is redrawn when that window closes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Game.Collections;
using Game.Helpers;
using Game.Windows;
using Game.Windows.Common;
using ObleNia;
using ObleNia.ResourceSystem;
using ObleNia.UI;
using ObleNia.Windows;

namespace Game.UI
{
    public class CombineItemShopView : MonoBehaviour, IPointerClickHandler
    {
        public GartevikText     quantity;
        public GartevikImage    icon;
        public RewardsPanel  price;
        public Color         enoughResColor;
        public Color         insufficientResColor;
        
        ICombineItem _combineItem;

        public void AssignItem(ICombineItem combineItem)
        {
            this._combineItem = combineItem;
            UpdateQuantity();

            price.AddIcon(combineItem.Item.Currency, combineItem.Item.Cost);

            // Icons
            icon.SetSprite("_common_items" + ':' + combineItem.Item.Name, null, ResourceType.Sprite);
            icon.preserveAspect = true;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            WinCollectionItemInfo wInfo;
            WindowsManager.Instance.OpenWindow(out wInfo);

            wInfo.ShowCollectionItem(_combineItem.Item, true /*isActive*/);
            // Assigned with =, so any close handler already set on this window is replaced rather
            // than added to.
            wInfo.onCloseWindow = UpdateQuantity;
        }

        void UpdateQuantity()
        {
            int item_quantity = _combineItem.Item.Quantity;
            quantity.text = Tools.NumberToString(item_quantity) + '/' + Tools.NumberToString(_combineItem.Quantity);
            // Example: 3 owned of 5 required gives "3/5" in insufficientResColor. An owned count
            // equal to or above the required count uses enoughResColor.
            quantity.color = (item_quantity >= _combineItem.Quantity? enoughResColor : insufficientResColor);
        }
    }
}
