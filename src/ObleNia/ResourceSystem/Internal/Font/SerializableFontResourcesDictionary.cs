// ReSharper disable once ClassNeverInstantiated.Global

namespace ObleNia.ResourceSystem.Internal.Font
{
    using System;

    [Serializable]
    public class SerializableFontResourcesDictionary : SerializableDictionary<string, FontResourceInternal>
    {
        /// <summary>
        /// Keys compare ordinally and ignore case, so "Arial" and "ARIAL" map to one entry.
        /// </summary>
        public SerializableFontResourcesDictionary() : base(StringComparer.OrdinalIgnoreCase) { }
    }
}
