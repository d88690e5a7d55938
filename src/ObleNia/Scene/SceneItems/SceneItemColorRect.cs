/*
 * Draws a solid colored rectangle by giving its SpriteRenderer a one-unit sprite cut from Unity's
 * white texture. The transform's local scale therefore sets the rectangle's size in world units,
 * and the renderer color sets its fill. Scale is expressed relative to the serialized rectSize,
 * while Size reports the raw local scale.
 */
using UnityEngine;

namespace ObleNia.Scene.SceneItems
{
    /// <summary>
    /// Colored rectangle.
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(SpriteRenderer))]
    public class SceneItemColorRect : SceneItemAbstract, IColor
    {
        [SerializeField]
        protected Vector2 rectSize;

        protected SpriteRenderer spriteRenderer;

        public SceneItemColorRect()
        {
        }

        public override void OrderedInit()
        {
            base.OrderedInit();
            spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
            // One pixel at one pixel per unit, with the pivot at the lower-left corner, so the
            // rectangle grows up and right from the transform position.
            Sprite sprite = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 1, 1),
                            Utils.vector2Zero, 1.0f, 0, SpriteMeshType.FullRect);
            spriteRenderer.sprite = sprite;
        }

        public override SceneItemType Type
        {
            get
            {
                return SceneItemType.ColorRect;
            }
        }

        public override Vector2 Size
        {
            get
            {
                return cTransform.localScale;
            }
        }

        /// <summary>
        /// Scale is local scale divided by rectSize; for example, rectSize (4,2) with local scale
        /// (8,2) gives (2,1). The setter multiplies back.
        /// </summary>
        public override Vector2 Scale
        {
            get
            {
                Vector2 size0 = cTransform.localScale;
                return new Vector2(size0.x / rectSize.x, size0.y / rectSize.y);
            }
            set
            {
                cTransform.localScale = new Vector2(rectSize.x * value.x, rectSize.y * value.y);
            }
        }

        public Color Color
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

        public float Alpha
        {
            get
            {
                return spriteRenderer.color.a;
            }
            set
            {
                // Color is a struct, so it is copied, changed and assigned back.
                Color color = spriteRenderer.color;
                color.a = value;
                spriteRenderer.color = color;
            }
        }
    }
}
