/*
 * An immutable animation frame holding an offset, a sprite and a material. Its size in world units
 * is the sprite rect divided by the sprite's pixels per unit.
 */
using System;
using UnityEngine;


namespace ObleNia.Scene.SceneItems.Animation
{
    public class AnimationFrame
    {
        public AnimationFrame(Vector2 position, Sprite sprite, Material material)
        {
            if (sprite == null)
            {
                throw new ArgumentException("sprite");
            }
            if (material == null)
            {
                throw new ArgumentException("material");
            }

            Position = position;
            Sprite = sprite;
            Material = material;

            var pxUnit = sprite.pixelsPerUnit;
            var rect = sprite.rect;
            // Example: a 200x100 px rect at 100 pixels per unit gives a size of 2x1.
            Size = new Vector2(rect.width / pxUnit, rect.height / pxUnit);
        }

        public Vector2 Position { get; private set; }
        public Vector2 Size { get; private set; }
        public Sprite Sprite { get; private set; }
        public Material Material { get; private set; }
    }
}
