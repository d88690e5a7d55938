/*
 * Shows one collection item's sprite in a UI slot and opens the item's info window when clicked.
 * Initialize builds a sprite key from the item's collection name, or "_common_items" when it has
 * none, with an optional "_icon" suffix, and wraps a single load task for that key in
 * ResourceTasks. Whatever runs those tasks then calls back into the icon: WaitLoading shows the
 * spinner, OnLoadingDone hides it and applies the sprite, and OnBeforeUnLoading hides it again.
 * ResourceTasks stays null until Initialize has run.
 */
using System.Collections.Generic;
using Game.Collections;
using Game.Helpers;
using Game.Helpers.RectLayout;
using Game.Helpers.ResourceTasks;
using Game.UI;
using ObleNia.ResourceSystem;
using ObleNia.ResourceSystem.Internal;
using ObleNia.ResourceSystem.Loading;
using ObleNia.UI;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Windows
{
    [DisallowMultipleComponent]
    public class CollectionItemIcon : MonoBehaviour, IPointerClickHandler, IResourceTaskEventsHandler, IResourceTaskRectElement
    {
        [SerializeField, Tooltip("Can be null if Image in the same gameobject")]
        protected GartevikImage image;
        [SerializeField]
        protected GartevikText textObj;
        [SerializeField]
        protected RectTransform rectTransform;
        [SerializeField]
        protected ImageSpinner spinner;

        protected GartevikImage IconImage
        {
            // Falls back to the GartevikImage on the same GameObject and caches it.
            get { if (image == null) image = GetComponent<GartevikImage>(); return image; }
        }

        protected Game.Collections.ICollectionItem collectionItem;
        /// <summary>
        /// Saved by Initialize and passed on unchanged to the info window that a click opens.
        /// </summary>
        private bool _showBuyButton;

        public void Initialize(ICollectionItem item, bool useIcon = true, bool showBuyButton = true)
        {
            _showBuyButton = showBuyButton;
            collectionItem = item;
            // Example: an item with no collection and useIcon true gets the group name
            // "_common_items_icon".
            string name = item.Collection == null ? "_common_items" : item.Collection.Name;
            if (useIcon)
                name += "_icon";

            var key = new CompositeKey(name, item.Name);
            // The icon passes itself as the events handler, so the loader's callbacks arrive at
            // OnLoadingDone and OnBeforeUnLoading below.
            var rt = new ResourceLoadTask(ResourceType.Sprite, key.FullKey, this);
            ResourceTasks = new List<IResourceTask>
            {
                new ResourceTask("CollectionItemIcon", rt, this),
            };
        }

        public void SetText(string text)
        {
            textObj.text = text;
        }

        /// <summary>
        /// Uses the item stored by Initialize, so a click on an icon that was never initialized
        /// passes a null item to the window.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            WinCollectionItemInfo win;
            WindowsManager.Instance.OpenWindow(out win);
            win.ShowCollectionItem(collectionItem, _showBuyButton);
        }

        public void OnLoadingDone(IResourceTask task)
        {
            spinner.Hide();
            // The task's ResourceKey is the key built in Initialize, so the loaded sprite is
            // looked up under that key.
            IconImage.SetSprite(task.ResourceKey);
        }

        public void OnBeforeUnLoading(IResourceTask task)
        {
            spinner.Hide();
        }

        public RectTransform RectTransform => rectTransform;
        public List<IResourceTask> ResourceTasks { get; private set; }

        public void WaitLoading()
        {
            spinner.Show();
        }
    }
}
