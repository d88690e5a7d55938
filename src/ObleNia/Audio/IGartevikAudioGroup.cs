/*
 * Pairs a Unity mixer group with a settable volume.
 */
using UnityEngine.Audio;

namespace ObleNia.Audio
{
    public interface IGartevikAudioGroup
    {
        AudioMixerGroup Group { get; }

        float Volume { get; set; }
    }
}
