/*
 * Shows details for one collection item. Initialize caches the current chapter's locale group and
 * Lua helper. ShowCollectionItem then loads and scales the icon, fills the description, quantity
 * and buy controls, and asks chapter Lua where the item drops. Items without a collection are
 * common items: they use a shared icon group and can be bought, and OnClickBuy increments their
 * quantity. The icon load task is kept so OnDestroy can release it.
 */
using System;
using System.Collections.Generic;
using Game.Analytics;
using Game.Collections;
using Game.Helpers;
using static LocaleManager;
using ObleNia;
using ObleNia.Chapters;
using ObleNia.ResourceSystem;
using ObleNia.ResourceSystem.Internal;
using ObleNia.ResourceSystem.Loading;
using ObleNia.UI;
using ObleNia.Windows;
using NLua;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    public class WinCollectionItemInfo : WinBase
    {
        [SerializeField] protected GartevikImage icon;

        [SerializeField] protected GartevikText info;
        [SerializeField] protected GartevikText quantityValue;
        [SerializeField] protected GameObject rooms;
        [SerializeField] protected GartevikText roomsValue;
        [SerializeField] protected GameObject tasks;
        [SerializeField] protected GartevikText tasksValue;
        [SerializeField] protected GartevikText buyeable;
        [SerializeField] protected GartevikText extraInfo;
        [SerializeField] protected GartevikButton buyButton;
        [SerializeField] protected Common.RewardsPanel buyButtonPrice;
        private ICompositeKey _iconKey;

        private ResourceLoadTask _task;
        private ICollectionItem _item;

        private LocaleGroup _chapterLocaleGroup;
        private LuaScriptHelper _chapterLua;


        /// <summary>
        /// ShowCollectionItem and GetFindInInfo read these cached values, so this must run before
        /// an item is shown.
        /// </summary>
        protected override void Initialize(params object[] args)
        {
            _chapterLocaleGroup = LocaleManager.Instance.GetGroup(ChaptersManager.Instance.CurChapter.Name);
            _chapterLua = ChaptersManager.Instance.CurChapter.LuaHelper;
        }

        public void ShowCollectionItem(ICollectionItem item, bool showBuyButton = true)
        {
            _item = item;
            // Common items have no collection, so their icon group is the shared "_common_items"
            // group instead of the collection name.
            _iconKey = new CompositeKey(item.Collection != null ? item.Collection.Name : "_common_items", item.Name);

            // The task is stored so UnloadResources can release the same sprite when the window is
            // destroyed.
            _task = new ResourceLoadTask(ResourceType.Sprite, _iconKey.FullKey, this);
            _task.Load();

            var icons = ResManagerProvider.Get<IGraphSpriteResource>().GetResource(_iconKey.FullKey);
            var iconSprite = icons.LoadedSprite.sprite;
            var iconSpriteSize = new Vector2(iconSprite.rect.width / iconSprite.pixelsPerUnit,
                iconSprite.rect.height / iconSprite.pixelsPerUnit);
            // Подогнать иконку под максимальную сторону
            var iconRect = icon.rectTransform.sizeDelta;
            // The scale is the rect's longer side over the sprite's longer side in units, and it
            // is never below 1. A 256x256 rect and a 128x64 px sprite at 100 px per unit give 256
            // / 1.28 = 200; a ratio under 1 is clamped to 1.
            float iconScale = Mathf.Max(1.0f, Mathf.Max(iconRect.x, iconRect.y) / Mathf.Max(iconSpriteSize.x, iconSpriteSize.y));
            icon.rectTransform.localScale = new Vector3(iconScale, iconScale);
            icon.preserveAspect = true;

            icon.SetSprite(_iconKey.FullKey);

            // A common item gets the generic description and no task row. The buy button shows the
            // price and calls OnClickBuy unless showBuyButton is false, in which case it is
            // hidden.
            if (item.Collection == null)
            {
                info.text = Locale.GetString("AboutCombItem");
                tasks.gameObject.SetActive(false);
                if (showBuyButton)
                {
                    buyButtonPrice.AddIcon(item.Currency, item.Cost);
                    buyButton.onClick.AddListener(OnClickBuy);
                }
                else
                {
                    buyButton.gameObject.SetActive(false);
                }
            }
            else
            {
                info.text = string.Format(Locale.GetString("AboutItem"), item.Title, item.Collection.Title);
                buyeable.gameObject.SetActive(false);
                extraInfo.gameObject.SetActive(false);
                buyButton.gameObject.SetActive(false);
            }


            quantityValue.text = Tools.NumberToString(item.Quantity);

            // GetFindInInfo is lazy, so the Lua call runs only when ApplyInfoToUi enumerates it.
            // Room values are used directly as locale keys.
            IEnumerable<string> information = GetFindInInfo("GetItemDropRooms", item.Name, x => (string) x);
            ApplyInfoToUi(rooms, roomsValue, information);

            // Task values become locale keys with a suffix: a Lua value of quest_a is looked up as
            // quest_a_Title.
            information = GetFindInInfo("GetItemDropTasks", item.Name, x => x + "_Title");
            ApplyInfoToUi(tasks, tasksValue, information);
        }

        protected override void OnDestroy()
        {
            UnloadResources();
            base.OnDestroy();
        }

        private void UnloadResources()
        {
            _task.UnloadResource();
        }

        /// <summary>
        /// After a successful payment the quantity goes up by one, the label refreshes and the
        /// spend is reported as a negative amount. A failed payment changes nothing.
        /// </summary>
        private void OnClickBuy()
        {
            CurrencyHelper.Pay(_item.Currency, _item.Cost, result =>
            {
                if (result)
                {
                    _item.Quantity += 1;
                    quantityValue.text = Tools.NumberToString(_item.Quantity);
                    Statistics.Instance.EconomyEvent(_item.Currency, -_item.Cost, $"item_{_item.Name}");
                }
            });
        }

        /// <summary>
        /// This is an iterator. It yields nothing if the Lua call fails; otherwise it maps each
        /// table value to a key and localizes it in the chapter locale group. The table is disposed
        /// only after the caller has enumerated to the end.
        /// </summary>
        private IEnumerable<string> GetFindInInfo(string funcName, string itemName, Func<object, string> stringKeyFunc)
        {
            LuaTable locations;
            if (_chapterLua.CallFunction(funcName, out locations, itemName))
            {
                foreach (KeyValuePair<object, object> location in locations)
                    yield return _chapterLocaleGroup.GetString(stringKeyFunc(location.Value));
                locations.Dispose();
            }
        }

        /// <summary>
        /// An empty joined string hides the whole row. Nothing here re-activates the root, so once
        /// hidden the row stays hidden.
        /// </summary>
        private static void ApplyInfoToUi(GameObject root, Text valueText, IEnumerable<string> information)
        {
            string info = information.Join(", ");
            if (string.IsNullOrEmpty(info))
            {
                root.SetActive(false);
            }
            else
            {
                valueText.text = info;
            }
        }
    }
}
