/*
 * Scene graphic group resource that also exposes layout data keyed by string.
 */
using ObleNia.ResourceSystem.Events;
using static ObleNia.Scene.SceneData;

namespace ObleNia.ResourceSystem
{
    public interface IGraphSceneResource : IGraphGroupResource
    {
        SerializableDictionary<string, LayoutData> LayoutData { get; }
    }
}
