/*
 * A resource that holds a list of audio resources as its items.
 */
using System.Collections.Generic;

namespace ObleNia.ResourceSystem
{
    public interface IAudioResourceGroup: IResource
    {
        List<IAudioResource> Items { get; }
    }
}
