/*
 * A resource that holds a list of video resources as its items.
 */
using System.Collections.Generic;

namespace ObleNia.ResourceSystem
{
    public interface IVideoResourceGroup : IResource
    {
        List<IVideoResource> Items { get; }
    }
}
