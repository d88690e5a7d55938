/*
 * Audio variant of IResource that exposes a single Unity AudioClip.
 */
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    public interface IAudioResource: IResource
    {
        AudioClip Clip { get; }
    }
}
