/*
 * A value struct holding one loaded clip with its key and load start and end times, which
 * AudioResourceGroup.AddResource reads to build an AudioResource.
 */
using UnityEngine;

namespace ObleNia.ResourceSystem.Internal.Audio
{
    public struct AudioAsset
    {
        public string Key { get; set; }
        public AudioClip Asset { get; set; }
        public float StartLoadingTime { get; set; }
        public float EndLoadingTime { get; set; }
    }
}
