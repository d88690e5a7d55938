/*
 * Carries one loaded video text asset with its key and its load start and end times.
 */
namespace ObleNia.ResourceSystem.Internal.Video
{
    using UnityEngine;

    public struct VideoAsset
    {
        public string Key { get; set; }

        public TextAsset Asset { get; set; }

        public float StartLoadingTime { get; set; }

        public float EndLoadingTime { get; set; }
    }
}
