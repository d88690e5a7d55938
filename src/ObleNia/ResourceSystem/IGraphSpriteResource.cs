/*
 * Single-sprite graphic resource with an extra Init overload that takes a composite key instead of
 * a string key.
 */
using ObleNia.ResourceSystem.Internal;
using ObleNia.UI;

namespace ObleNia.ResourceSystem
{
    public interface IGraphSpriteResource : IGraphResource
    {
        void Init(ICompositeKey resourceCompositeKey, string resourceBasePath, ResourceType resourceType);
        LoadedSprite LoadedSprite { get; }
    }
}
