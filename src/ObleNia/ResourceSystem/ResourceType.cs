/*
 * Resource kinds, numbered in declared order from Anim at 0.
 */
namespace ObleNia.ResourceSystem
{
    public enum ResourceType
    {
        Anim = 0, 
        Font,
        UISprite,
        SceneSprite,
        Sprite,
        Video,
        Audio,
        ParticleSprite
    }
}
