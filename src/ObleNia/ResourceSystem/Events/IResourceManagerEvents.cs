/*
 * Unity events that raise loading progress as a type, a string and a float, and that raise each
 * loaded resource.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ObleNia.ResourceSystem.Events
{
    public interface IResourceManagerEvents
    {
        UnityEvent<ResourceType, string, float> OnLoadingProgress { get; }
        UnityEvent<IResource> OnResourceLoaded { get; }
    }
}
