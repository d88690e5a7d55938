// ReSharper disable once ClassNeverInstantiated.Global

namespace ObleNia.ResourceSystem.Internal.Video
{
    using System;

    [Serializable]
    public class VideoGroupResources : SerializableDictionary<string, VideoResourceGroupInternal>
    {
        /// <summary>
        /// Group names compare ordinally and ignore case, so differently cased keys reach one group
        /// entry.
        /// </summary>
        public VideoGroupResources() : base(StringComparer.OrdinalIgnoreCase) { }
    }
}
