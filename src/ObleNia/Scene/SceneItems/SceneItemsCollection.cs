/*
 * Maps polygon ids from clicks and drags to scene items and raises them as UnityEvents that carry
 * the item, or null when nothing matches. Awake resets the highest main-layer order to
 * int.MinValue, runs the base Awake, and seeds SortingOrderProvider's top order from whatever
 * CustomProcessing recorded meanwhile. CustomProcessing skips inactive objects and keeps the
 * highest OrderInLayer seen on the Main layer.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ObleNia.Scene.SceneItems
{
    /// <summary>
    /// SceneItemsCollection: specifically designed for use with POLYGON COLLIDERS!
    /// </summary>
    [DisallowMultipleComponent]
    public class SceneItemsCollection : ClickableObjectsCollectionTemplate<SceneItemAbstract>
    {
        public readonly ItemClickEvent onClickEvent = new ItemClickEvent();
        public readonly ItemClickEvent onDragBeginEvent = new ItemClickEvent();
        public readonly ItemClickEvent onDragEndEvent = new ItemClickEvent();

        private int _maxOrderInLayer;

        public SceneItemsCollection()
        {
        }

        protected override void OnClick(int polygonId)
        {
            SceneItemAbstract item = null;
            // Ids of zero or below skip the lookup. An unknown id also yields null, because
            // TryGetValue sets the out value to default.
            if (polygonId > 0)
            {
                objectsById.TryGetValue(polygonId, out item);
            }
            onClickEvent.Invoke(item);
        }

        protected override void OnDragBegin(int polygonId)
        {
            SceneItemAbstract item = null;
            if (polygonId > 0)
            {
                objectsById.TryGetValue(polygonId, out item);
            }
            onDragBeginEvent.Invoke(item);
        }

        protected override void OnDragEnd(int polygonId)
        {
            SceneItemAbstract item = null;
            if (polygonId > 0)
            {
                objectsById.TryGetValue(polygonId, out item);
            }
            onDragEndEvent.Invoke(item);
        }

        protected override void Awake()
        {
            // Reset before base.Awake, so only orders recorded during this Awake count.
            _maxOrderInLayer = int.MinValue;
            base.Awake();
            // Falls back to 0 when no active Main-layer item was recorded.
            SortingOrderProvider.InitTopOrder(GetComponent<SceneBase>(), _maxOrderInLayer != int.MinValue ? _maxOrderInLayer : 0);
        }

        protected override bool CustomProcessing(SceneItemAbstract obj)
        {
            // Returning false for inactive objects signals that they were not processed.
            if (!obj.gameObject.activeInHierarchy)
                return false;

            if (obj.SortingLayer == Layer.Main)
            {
                // Keeps the highest order seen; for example, orders 3, 7 and 5 leave 7.
                int objOrder = obj.OrderInLayer;

                if (objOrder > _maxOrderInLayer)
                {
                    _maxOrderInLayer = objOrder;
                }
            }

            return true;
        }

        /// <summary>
        /// UnityEvent type whose payload is the matched item, or null.
        /// </summary>
        public class ItemClickEvent : UnityEvent<ISceneItem>
        {
        }
    }
}
