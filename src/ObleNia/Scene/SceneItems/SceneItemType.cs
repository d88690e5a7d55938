/*
 * Kinds of scene item; Custom is 0 and is the default.
 */
namespace ObleNia.Scene.SceneItems
{
    public enum SceneItemType
    {
        Custom = 0,
        Rect,
        ColorRect,
        Mask,
        Sprite,
        Animation,
        Text,
        Button,
        Video,
        ParticleSystem
    }
}
