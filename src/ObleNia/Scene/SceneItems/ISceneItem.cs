/*
 * Scene item contract: a typed GameObject wrapper identified by id and name, with show, hide,
 * enable and disable, positions, scale, size, rotation about a center, and a hot spot.
 */
using UnityEngine;

namespace ObleNia.Scene.SceneItems
{
    public interface ISceneItem : ISceneOrderHandler
    {
        SceneItemType Type { get; }
        int Id { get; }
        string Name { get; }
        bool NameEquals(string itemName);
        GameObject GameObject { get; }
        void Show();
        void Hide();
        void Enable();
        void Disable();
        bool Active { get; set; }
        bool ActiveSelf { get; set; }
        bool Disabled { get; set; }

        Vector2 Position { get; set; }
        Vector2 LocalPosition { get; set; }
        Vector2 CenterPosition { get; set; }
        Vector2 Scale { get; set; }
        Vector2 Size { get; }
        float Angle { get; }
        Vector2 RotCenter { get; }
        Vector2 DefaultHotSpot { get; }
        /// <summary>
        /// The hot spot is settable, with a separate default value and a rotation-adjusted view.
        /// </summary>
        Vector2 HotSpot { get; set; }
        Vector2 HotSpotWithRotation { get; }
        void SetAngle(Vector2 center, float angle);
        void SetAngleSelf(Vector2 center, float angle);

        void ResetToDefault();
    }
}
