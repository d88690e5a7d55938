// Stand-in for the native Theora video plugin (ObleNia.Plugins.Theora: TheoraVideo, RenderType).
// Not a decoder: a video that is played decodes no frame and reports on its first update that it
// has ended, so the player's end-of-video path runs. Its texture stays empty (null).
using System;
using UnityEngine;

namespace ObleNia.Plugins.Theora
{
    public enum RenderType
    {
    }

    public class TheoraVideo : IDisposable
    {
        private bool _ended = true;

        public bool Pause { get; set; }

        public bool IsValid
        {
            get { return !_ended; }
        }

        public bool IsPlaying
        {
            get { return !_ended && !Pause; }
        }

        public float Current
        {
            get { return 0f; }
        }

        public float Length
        {
            get { return 0f; }
        }

        public float Progress
        {
            get { return _ended ? 1f : 0f; }
        }

        public int Frame
        {
            get { return 0; }
        }

        public int FrameWidth
        {
            get { return 0; }
        }

        public int FrameHeight
        {
            get { return 0; }
        }

        public Texture2D Texture
        {
            get { return null; }
        }

        /// <summary>
        /// Accepts any data; the video ends on the next Update.
        /// </summary>
        public bool Play(byte[] data, RenderType renderType, bool shaderConvert, bool option)
        {
            if (data == null)
                return false;

            _ended = false;
            Pause = false;
            return true;
        }

        /// <summary>
        /// Returns whether a new frame was decoded: never. Unless paused, the video ends here.
        /// </summary>
        public bool Update(float deltaTime, float audioTime)
        {
            if (!Pause)
                _ended = true;
            return false;
        }

        public void Stop()
        {
            _ended = true;
            Pause = false;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
