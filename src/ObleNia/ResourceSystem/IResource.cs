/*
 * Common resource state: type, key, loaded flag, async mode, and load start and end times.
 */
using ObleNia.ResourceSystem.Internal;

namespace ObleNia.ResourceSystem
{
    public interface IResource
    {
        ResourceType Type { get; }

        string Key { get; }
        bool Loaded { get; }

        bool AsyncMode { get; }

        float LoadStartTime { get; }
        float LoadEndTime { get; }
    }
}
