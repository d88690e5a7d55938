/*
 * Common contract for the music, sound and ambient players: each plays named audio through one
 * mixer group and turns a track name into a composite resource key.
 */
using UnityEngine.Audio;
using System;
using ObleNia.ResourceSystem.Internal;

namespace ObleNia.Audio
{
    public interface IAudioPlayer
    {
        AudioMixerGroup AudioMixerGroup { get; }

        float FadeEffectTime { get; set; }

        ICompositeKey BuildResourceKey(string trackName);

        void StopAll();

        void Play(string audioName, float volume, bool loop, bool fade, bool restart, Action<bool> callback, float pan);

        void PlayDelayed(string audioName, float delay, float volume, bool loop, bool fade, bool restart, Action<bool> callback, float pan);
    }

}
