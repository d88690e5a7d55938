/*
 * Disposable audio track contract covering play, stop, pause, volume, pan, looping and muting,
 * with its own mute volume and factor.
 */
using System;

namespace ObleNia.Audio
{
    public interface ITrack : IDisposable
    {
        int Id { get; }
        string Name { get; }
        bool IsPlaying { get; }
        bool IsPaused { get; }
        float Volume { get; set; }
        float Pan { get; set; }
        bool Loop { get; set; }
        bool IsMuted { get; }
        float MuteVolume { get; }
        float MuteFactor { get; }

        /// <summary>
        /// With every default, Play() uses volume 1, pan 0, no loop, no fade and no restart.
        /// </summary>
        bool Play(float volume = 1, bool loop = false, bool useFade = false, bool needRestart = false, Action<bool> callback = null, float pan = 0);
        void Stop(bool useFade = false);
        void SetPause(bool yesNo, bool useFade = false);
        bool SetMute(bool useFade, float muteFactor);
        bool RestoreMuted(bool useFade);
    }
}
