/*
 * Wraps a GartevikSprite and its SpriteRenderer as a scene item. It tracks the sprite's unscaled
 * size and keeps an optional polygon in the root PolygonsCache aligned with the item. OrderedInit
 * fetches the components, links the cache only when it holds an entry for this Id, saves the
 * starting color and computes the size. Position, rotation and reset changes go through the base
 * class and then pass the current angle to the cache. Assigning a new sprite recomputes the size.
 */
using System;
using UnityEngine;
using ObleNia;

namespace ObleNia.Scene.SceneItems
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(GartevikSprite))]
    [RequireComponent(typeof(SpriteRenderer))]
    public class SceneItemSprite : SceneItemAbstract, IColor, IPolygonOwner
    {
        protected GartevikSprite gartevikSprite;
        protected SpriteRenderer spriteRenderer;
        /// <summary>
        /// Null unless the root cache holds an entry for this Id; SceneItemButton reads it as well.
        /// </summary>
        protected PolygonsCache polygonsCache;
        protected Color defColor;
        /// <summary>
        /// Unscaled size in world units; Size multiplies it by Scale.
        /// </summary>
        protected Vector2 size;

        public SceneItemSprite()
        {
        }

        public override SceneItemType Type
        {
            get
            {
                return SceneItemType.Sprite;
            }
        }

        public override void OrderedInit()
        {
            base.OrderedInit();

            gartevikSprite = gameObject.GetComponent<GartevikSprite>();
            spriteRenderer = gameObject.GetComponent<SpriteRenderer>();

            // The cache is linked before UpdateSize runs, because UpdateSize falls back on it when
            // there is no sprite.
            PolygonsCache child = cTransform.root.GetComponent<PolygonsCache>();

            if (child != null && child.Collection.ContainsKey(Id))
            {
                polygonsCache = child;
            }

            defColor = spriteRenderer.color;
            UpdateSize();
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
                // For example, an unscaled 2.56 by 1.28 sprite at scale (0.5,1) gives 1.28 by
                // 1.28.
                return new Vector2(size.x * Scale.x, size.y * Scale.y);
            }
        }

        public virtual Color Color
        {
            get
            {
                return spriteRenderer.color;
            }
            set
            {
                spriteRenderer.color = value;
            }
        }

        public virtual float Alpha
        {
            get
            {
                return spriteRenderer.color.a;
            }
            set
            {
                Color color = spriteRenderer.color;
                color.a = value;
                spriteRenderer.color = color;
            }
        }

        public virtual float HighlightIntensity
        {
            get { return gartevikSprite.HighlightIntensity; }
            set { gartevikSprite.HighlightIntensity = value; }
        }

        public virtual string Sprite
        {
            get { return gartevikSprite.Sprite; }
            set 
            { 
                gartevikSprite.Sprite = value;
                // The size is recomputed after each assignment, because UpdateSize reads the
                // renderer's current sprite.
                UpdateSize();
            }
        }

        public override void ResetToDefault()
        {
            base.ResetToDefault();
            spriteRenderer.color = defColor;
            UpdatePolygon();
        }

        /// <summary>
        /// Prefers the sprite's pixel rect divided by pixels per unit, so 256 by 128 pixels at 100
        /// per unit gives 2.56 by 1.28. Without a sprite, it uses the polygon's rect, and otherwise
        /// zero.
        /// </summary>
        protected void UpdateSize()
        {
            if (spriteRenderer.sprite != null)
            {
                float pixToUnitDelta = spriteRenderer.sprite.pixelsPerUnit;
                var rect = spriteRenderer.sprite.rect;
                size.x = rect.width / pixToUnitDelta;
                size.y = rect.height / pixToUnitDelta;
            }
            else if (polygonsCache != null)
            {
                var pData = polygonsCache.Collection[Id];
                size.x = pData.Rect.width;
                size.y = pData.Rect.height;
            }
            else
            {
                size = Utils.vector2Zero;
            }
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
            return () => !Disabled;
        }
    }
}
