/*
 * Graphic group resource that adds layout data keyed by string.
 */
using static ObleNia.Scene.SceneData;

namespace ObleNia.ResourceSystem
{
    public interface IGraphAnimResource : IGraphGroupResource
    {
        SerializableDictionary<string, LayoutData> LayoutData { get; }
    }
}
