/*
 * Read-write Unity color with an alpha that can be set on its own.
 */
using UnityEngine;

namespace ObleNia.Scene.SceneItems
{
    public interface IColor
    {
        Color Color { get; set; }
        float Alpha { get; set; }
    }
}
