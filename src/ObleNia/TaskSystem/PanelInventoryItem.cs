/*
 * Panel slot that shows an inventory item's icon and forwards pointer clicks and drags to a shared
 * events object. SetInventoryItem binds or unbinds the item, showing or hiding the slot, and the
 * four pointer handlers pass this slot and the event data to the matching delegates.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using ObleNia.ResourceSystem.Internal;
using ObleNia.ResourceSystem;
using ObleNia.UI;
using UnityEngine.UI;

namespace ObleNia.TaskSystem
{
    public class PanelInventoryItem : PanelItemAbstract, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public IInventoryItem InventoryItem { get; private set; }

        public override int Id { get; protected set; }

        public int GameObjectId { get { return gameObject.GetInstanceID(); } }

        protected GartevikImage image;

        protected Color defColor;

        private PanelInventoryItemEvents _events;

        public override void Initialize(int id, Transform parent)
        {
            Id = id;

            transform.SetParent(parent, false);

            // Searches the children too; the colour found here is what ResetToDefault restores.
            image = GetComponentInChildren<GartevikImage>();
            if (null != image) defColor = image.color;

            if (null == image) Debug.LogErrorFormat(gameObject, "'{0}' required GartevikImage component!", GetType().Name);
        }

        public void ResetToDefault()
        {
            image.color = defColor;
        }

        public void SetInventoryItem(IInventoryItem item, PanelInventoryItemEvents events)
        {
            // A null item deactivates the slot's GameObject, so Unity stops sending it pointer
            // events.
            InventoryItem = item; Active = null != item;

            if (null == item)
            {
                _events = null;
                image.ResetSprite();
            }
            else
            {
                _events = events;

                // Prefers the dedicated icon key and falls back to the item's main resource key;
                // when both are null, the previous sprite and preview state are left as they were.
                var iconKey = item.IconResourceKey ?? item.ResourceKey;

                if (null != iconKey)
                {
                    EnablePreview(true);
                    image.SetSprite(iconKey.ResourceName, iconKey.GroupName, ResourceType.SceneSprite);
                }
            }
        }

        public void EnablePreview(bool yesNo)
        {
            image.enabled = yesNo;
        }

        public Color Color { get { return image.color; } set { image.color = value; } }

        public GartevikImage Image { get { return image; } }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The events object set by SetInventoryItem needs a non-null delegate for each of the
            // four events, because the handlers call them without a check.
            _events.OnClickEvent(this, eventData);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _events.OnBeginDragEvent(this, eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            _events.OnDragEvent(this, eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            _events.OnEndDragEvent(this, eventData);
        }
    }
}
