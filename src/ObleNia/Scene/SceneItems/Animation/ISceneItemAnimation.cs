/*
 * Frame animation contracts: an animated scene item plays frame animation, and animation blocks
 * load against that item, play with settings and global modifiers, and advance by elapsed time;
 * block settings carry fps, loops, reverse and ping-pong.
 */
using UnityEngine.Events;

namespace ObleNia.Scene.SceneItems.Animation
{
    /// <summary>
    /// A scene item that plays frame animation.
    /// </summary>
    public interface ISceneItemAnimation : ISceneItem, IFrameAnimation
    {
    }

    /// <summary>
    /// A named block tied to a resource key; loading and unloading take the owning animated scene
    /// item.
    /// </summary>
    public interface IAnimationBlock
    {
        string Name { get; }
        string ResourceKey { get; }

        void Load(ISceneItemAnimation parent);
        void UnLoad(ISceneItemAnimation parent);

        /// <summary>
        /// Playback combines the per-block settings with a global speed and a global reverse flag.
        /// </summary>
        void Play(IAnimationBlockSettings settings, float globalSpeed, bool hasGlobalReverse);

        float UpdateFrame(float elapsedTime);

        bool IsPlaying { get; }
        /// <summary>
        /// The logical frame count is computed against the supplied settings, so the same block can
        /// report different counts for different settings.
        /// </summary>
        int GetLogicalFramesCount(IAnimationBlockSettings settings);
        int CurrentLogicalFrame { get; }

        AnimationFrame Frame { get; }    //для стадий инициализации графики 

        void GetSize(ref UnityEngine.Vector2 size); //для стадий инициализации графики

        void ToggleReverse();
    }

    public interface IAnimationBlockSettings
    {
        string Name { get; }
        int Fps { get; set; }
        int Loops { get; set; }
        bool Reverse { get; set; }
        bool PingPong { get; set; }
    }

    /// <summary>
    /// Playback control shared by animated items: speed, direction, ping-pong, loops, auto start,
    /// pause, frame counts and an end event.
    /// </summary>
    public interface IFrameAnimation
    {
        float Speed { get; set; }
        bool Reverse { get; set; }
        bool PingPong { get; set; }
        int Loops { get; set; }

        bool AutoStart { get; set; }
        bool ShowStoped { get; set; }
        void Play();
        void Stop();
        void Restart();
        int CurrentFrame { get; }
        int GetTotalFramesCount(bool withGlobalLoops = false);
        bool IsPlaying();
        UnityEvent OnAnimationEndHandler { get; }
        UnityEngine.Rect AnimationRect { get; }
        bool Pause { get; set; }
        UnityEngine.Vector2 BasePosition { get; set; }
    }
}
