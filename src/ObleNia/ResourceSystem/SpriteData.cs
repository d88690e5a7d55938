/*
 * Immutable description of one sprite in an atlas: name, pixel rectangle with Y counted from the
 * atlas top, a rotation flag and borders. GraphResource flips Y and chooses the pivot from
 * Rotated.
 */
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    public class SpriteData
    {
        public SpriteData(string name, int x, int y, int width, int height, bool rotated, Vector4 borders)
        {
            Name = name;
            X = x;
            Y = y;
            Width = width;
            Height = height;
            Rotated = rotated;
            Borders = borders;
        }

        public string Name { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool Rotated { get; private set; }
        public Vector4 Borders { get; private set; }
    }
}
