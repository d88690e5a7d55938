/*
 * Declares concrete UnityEvent subclasses for loading progress (a resource type, a string and a
 * float) and for finished loads. It also bundles one instance of each behind
 * IResourceManagerEvents.
 */
using UnityEngine.Events;

namespace ObleNia.ResourceSystem.Events
{
    public class EventResourceLoading : UnityEvent<ResourceType, string, float> {}

    public class EventResourceLoaded : UnityEvent<IResource> {}

    public class ResourceManagerEvents : IResourceManagerEvents
    {
        public ResourceManagerEvents()
        {
            // The setters are private, so these instances are fixed after construction and
            // listeners added to them stay attached.
            OnLoadingProgress = new EventResourceLoading();
            OnResourceLoaded = new EventResourceLoaded();
        }

        public UnityEvent<ResourceType, string, float> OnLoadingProgress { get; private set; }

        public UnityEvent<IResource> OnResourceLoaded { get; private set; }
    }

}
