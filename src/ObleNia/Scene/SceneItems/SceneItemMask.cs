/*
 * Places a mask rectangle whose polygon, kept in the PolygonsCache on the root object, is updated
 * whenever the item moves, rotates or resets. OrderedInit looks up this item's polygon by Id and
 * takes the unscaled size from the polygon's rect. Each move, rotation or reset then goes through
 * the base class and calls UpdatePolygon to pass the current angle to the cache.
 * GetActivePropertyGetter hands out a delegate that reports whether the mask is currently active.
 */
using ObleNia.Scene.SceneItems;
using System;
using UnityEngine;

namespace ObleNia.Scene.SceneItems
{
    /// <summary>
    /// Mask rectangle. Used for masking of clickable areas within Scene.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Polygon))]
    public class SceneItemMask : SceneItemAbstract, IPolygonOwner
    {
        protected PolygonsCache polygonsCache;
        protected Vector2 size;

        public SceneItemMask()
        {
        }

        public override SceneItemType Type
        {
            get
            {
                return SceneItemType.Mask;
            }
        }

        public override void OrderedInit()
        {
            base.OrderedInit();
            IPolygonData data;
            // If the root has no cache or the cache has no entry for this Id, polygonsCache stays
            // null and size stays zero, so UpdatePolygon does nothing.
            var child = cTransform.root.GetComponent<PolygonsCache>();

            if (child != null && child.Collection.TryGetValue(Id, out data))
            {
                polygonsCache = child;
                size.x = data.Rect.width;
                size.y = data.Rect.height;
            }
        }

        public override void SetAngle(Vector2 center, float angle)
        {
            base.SetAngle(center, angle);
            UpdatePolygon();
        }

        public override void SetAngleSelf(Vector2 center, float angle)
        {
            base.SetAngleSelf(center, angle);
            UpdatePolygon();
        }

        public override Vector2 LocalPosition
        {
            get
            {
                return base.LocalPosition;
            }
            set
            {
                base.LocalPosition = value;
                UpdatePolygon();
            }
        }

        public override Vector2 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                base.Position = value;
                UpdatePolygon();
            }
        }

        public override Vector2 Size
        {
            get
            {
                // The polygon's unscaled size times Scale; for example, a 3 by 2 rect at scale
                // (2,1) gives 6 by 2.
                return new Vector2(size.x * Scale.x, size.y * Scale.y);
            }
        }

        public override void ResetToDefault()
        {
            base.ResetToDefault();
            UpdatePolygon();
        }

        protected void UpdatePolygon()
        {
            if (polygonsCache != null)
            {
                polygonsCache.UpdatePolygon(Id, curRotAngle);
            }
        }

        public Func<bool> GetActivePropertyGetter()
        {
            // The lambda reads Disabled each time it is called, so it reflects later changes.
            return () => !Disabled;
        }
    }
}
