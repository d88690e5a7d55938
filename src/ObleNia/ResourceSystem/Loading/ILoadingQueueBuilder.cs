/*
 * Supplies a sequence of resource load tasks for loading.
 */
using System.Collections.Generic;

namespace ObleNia.ResourceSystem.Loading
{
    public interface ILoadingQueueBuilder
    {
        IEnumerable<ResourceLoadTask> GetResourcesForLoading();
    }
}
