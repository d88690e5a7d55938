using UnityEngine;
using UnityEngine.Events;

namespace ObleNia.Video
{
    /// <summary>
    /// Video player identified by key, with play, pause, stop, position, progress and a per-frame
    /// int and float event.
    /// </summary>
    public interface IVideoPlayer
    {
        string VideoKey { get; }
        bool IsPlaying { get; }

        float Current { get; }
        float Progress { get; }
        bool Play();
        void Pause();
        void Stop();

        UnityEvent<int, float> OnFrameChanged { get; }
    }
}
