/*
 * Parses a set of asset path names and answers path and key queries per resource type.
 */
using System.Collections.Generic;

namespace ObleNia.ResourceSystem
{
    public interface IResPathsProvider
    {
        string GetResourcePath(ResourceType resourceType, string resourceKey, bool showLog=true);

        bool HasResourcePath(ResourceType resourceType, string resourceKey);

        void ParseResourcesList(HashSet<string> assetsPathNames);

        ICollection<string> GetResourcesKeys(ResourceType resourceType);
    }
}
