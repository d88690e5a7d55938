/*
 * Shows one ingredient of a combine recipe as an icon with an owned/required count, and dims and
 * recolours both when owned falls short. Initialize binds the collection, the ingredient and a
 * refresh callback, builds the sprite key from the item name, records the icon's starting scale
 * and shows the count with the spinner hidden. WaitLoading sets the icon to unit scale and white
 * and shows the spinner. OnIconResourceLoaded hides the spinner, restores the recorded scale,
 * reapplies the dimming and assigns the sprite by key. A click opens the shop window with the
 * collection's ingredients. Hide clears every bound reference, so Initialize must run again before
 * any refresh or click.
 */
using Game.Collections;
using Game.Helpers;
using Game.Windows;
using ObleNia.ResourceSystem;
using ObleNia.ResourceSystem.Internal;
using ObleNia.UI;
using ObleNia.Windows;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.UI
{
    /// <summary>
    /// 合成素材显示视图
    /// </summary>
    public class CombineItemIconView : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        protected GartevikImage icon;
        [SerializeField]
        protected GartevikText quantity;
        [SerializeField]
        protected ImageSpinner spinner;
        [SerializeField]
        protected Color enoughResColor;
        [SerializeField]
        protected Color insufficientResColor;

        private ICollection _collection;
        private ICombineItem _combineItem;
        private ICompositeKey _iconKey;
        /// <summary>
        /// Nullable so only the first Initialize records the icon's scale from the editor; later
        /// calls keep it even after WaitLoading has set the scale to one.
        /// </summary>
        private Vector3? _defScale;
        private Action _refreshViewAction;

        /// <summary>
        /// 初始化
        /// </summary>
        public void Initialize(ICollection collection, ICombineItem combineItem, Action refreshViewAction)
        {
            gameObject.SetActive(true);

            _refreshViewAction = refreshViewAction;
            _collection = collection;
            _combineItem = combineItem;
            // OnIconResourceLoaded passes this key's FullKey to the icon.
            _iconKey = new CompositeKey("_common_items" + "_icon", _combineItem.Item.Name);

            if (!_defScale.HasValue)
            {
                _defScale = icon.transform.localScale;
            }

            ResetView();
        }

        /// <summary>
        /// 隐藏
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
            _refreshViewAction = null;
            _collection = null;
            _combineItem = null;
            _iconKey = null;
        }

        /// <summary>
        /// 等待
        /// </summary>
        public void WaitLoading()
        {
            icon.transform.localScale = Vector3.one;
            icon.color = Color.white;
            //loading
            spinner.Show();
        }

        /// <summary>
        /// 刷新页面
        /// </summary>
        public void UpdateView()
        {
            RefreshQuantity();
            RefreshIconColor();
        }

        /// <summary>
        /// 清除页面数据
        /// </summary>
        public void DestroyView()
        {
            spinner.Hide();
        }

        /// <summary>
        /// 图片加载成功
        /// </summary>
        public void OnIconResourceLoaded()
        {
            spinner.Hide();
            //是否显示
            if (_defScale.HasValue)
            {
                icon.transform.localScale = _defScale.Value;
            }

            RefreshIconColor();
            icon.SetSprite(_iconKey.FullKey, null, ResourceType.Sprite);
        }

        /// <summary>
        /// 图片卸载
        /// </summary>
        public void OnIconResourceUnLoaded()
        {
            icon.ResetSprite();
        }

        /// <summary>
        ///  更新数量
        /// </summary>
        private void RefreshQuantity()
        {
            var itemQuantity = _combineItem.Item.Quantity;
            var targetItemQuantity = _combineItem.Quantity;
            // For example, 3 owned of 5 needed reads "3/5" in the insufficient colour; equal
            // counts use the enough colour.
            quantity.text = Tools.NumberToString(_combineItem.Item.Quantity) + '/' + Tools.NumberToString(_combineItem.Quantity);
            quantity.color = itemQuantity < targetItemQuantity ? insufficientResColor : enoughResColor;
        }

        private void RefreshIconColor()
        {
            // Alpha 0.4 dims the icon while owned is below required, using the same comparison as
            // the count colour.
            icon.color = new Color(1, 1, 1, _combineItem.Item.Quantity < _combineItem.Quantity ? 0.4f : 1f);
        }

        /// <summary>
        /// 重置页面
        /// </summary>
        private void ResetView()
        {
            // The icon colour is not reset here; it is set later by UpdateView or
            // OnIconResourceLoaded.
            spinner.Hide();
            RefreshQuantity();
        }

        /// <summary>
        /// 鼠标点击
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // The window opens with no arguments; its list and close callback are set afterwards,
            // so the bound refresh action runs when the shop closes.
            WindowsManager.Instance.OpenWindow(out WinCollectionItemsShop winCollectionItemsShop, new object[0]);
            winCollectionItemsShop.ShowCollectionItems(_collection.CombineItems);
            winCollectionItemsShop.onCloseWindow = _refreshViewAction;
        }
    }
}
