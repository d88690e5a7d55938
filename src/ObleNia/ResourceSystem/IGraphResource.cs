/*
 * Graphic resource set up by key, base path and type, and loaded for a language code and graph
 * profile either synchronously or as a coroutine reporting through resource events.
 */
using System.Collections;
using ObleNia.ResourceSystem.Events;

namespace ObleNia.ResourceSystem
{
    public interface IGraphResource : IResource
    {
        void Init(string resourceKey, string resourceBasePath, ResourceType resourceType);

        GraphProfile LoadedProfile { get; }
        GraphProfile RequiredProfile { get; }

        IEnumerator LoadAsync(string reqLangCode, GraphProfile reqProfile, IResourceManagerEvents events);
        void Load(string reqLangCode, GraphProfile reqProfile);
        void Unload();
    }
}
