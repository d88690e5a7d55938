/*
 * Wraps a Unity AudioSource to track the playback position of audio that accompanies a video, and
 * falls back to a real-time clock when no clip is given. Play chooses the mode: with a clip the
 * source plays and the position is read from its time, and without one the source is disabled and
 * Update adds up real time elapsed between calls, up to the video length. Update is meant to be
 * called repeatedly, and the position it keeps drops to -1 once playback has ended or Stop was
 * called. Progress relies on _length holding the reciprocal of the active duration.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace ObleNia.Video
{
    public class AudioPlayer
    {

        private readonly AudioSource _source;


        private float _lengthVideo;
        private float _length;
        /// <summary>
        /// Real time of the last clock tick in no-clip mode, reset on every Update so each call
        /// adds only the time since the previous one.
        /// </summary>
        private float _startup;
        private float _current;
        private bool _pause;
        /// <summary>
        /// True once the no-clip clock has run out or Stop was called; it halts further clock
        /// updates.
        /// </summary>
        private bool _lastUpdated;

        public AudioPlayer(AudioSource source)
        {
            _source = source;
        }

        public AudioMixerGroup OutputAudioMixerGroup
        {
            get { return _source.outputAudioMixerGroup; }
            set { _source.outputAudioMixerGroup = value; }
        }

        public bool IsPlaying
        {
            get { return _source.isPlaying && _pause == false; }
        }
        public bool Pause
        {
            get
            {
                return _pause;
            }
            set
            {
                _pause = value;
                if (_pause == false) _source.UnPause();
                else
                    _source.Pause();
            }
        }
        public float Current
        {
            get
            {
                return _current;
            }
        }
        /// <summary>
        /// Multiplying by the stored reciprocal gives a fraction, e.g. a 4 s clip gives _length
        /// 0.25, so _current 2 yields 0.5; after Stop or the end, _length is 0 and this reads 0.
        /// </summary>
        public float Progress { get { return Mathf.Clamp01(_current * _length); } }
        public bool IsLooped
        {
            get { return _source.loop; }
        }

        public bool IsValid
        {
            get { return _source.clip != null; }
        }

        /// <summary>
        /// Returns true only when a clip was supplied; otherwise the position is driven by
        /// lengthVideo alone.
        /// </summary>
        public bool Play(AudioClip clip, float lengthVideo, bool isLoop)
        {
            _lengthVideo = lengthVideo;
            _startup = Time.realtimeSinceStartup;
            _lastUpdated = false;
            _pause = false;

            if (clip != null)
            {
                _source.clip = clip;
                _source.loop = isLoop;
                _source.enabled = true;
                _source.PlayDelayed(0);
                // Stores the reciprocal so Progress can multiply instead of divide.
                _length = 1f / clip.length;
                _current = _source.time;
                return true;
            }

            _source.clip = null;
            _source.loop = isLoop;
            _source.enabled = false;
            _length = 1f / lengthVideo;
            _current = 0;
            return false;
        }

        public void Stop()
        {
            if (_source.enabled)
                _source.Stop();

            _lastUpdated = true;
            _length = 0;
            _current = -1;
        }

        public float Update()
        {
            if (_source.enabled)
            {
                var _Time = _source.time;
                // The source time falling back to zero after having been ahead is taken as the
                // clip having finished, so the source is disabled and the position marked ended.
                if (_current > _Time && Mathf.Approximately(_Time, 0f))
                {
                    _source.enabled = false;
                    _length = 0;
                    _current = -1;
                }
                else
                    _current = _Time;
            }
            else if (_lastUpdated == false)
            {
                // While paused no time is added, yet _startup is still reset below, so paused time
                // is never counted later.
                if (_pause == false)
                {
                    var _CurrentTime = Time.realtimeSinceStartup - _startup;
                    if (_CurrentTime + _current > _lengthVideo)
                    {
                        _lastUpdated = true;
                        _length = 0;
                        _current = -1;
                        var _Delta = _CurrentTime + _current - _lengthVideo;
                        if (_Delta > 0)
                            return _Delta;
                    }
                    else
                        _current += _CurrentTime;
                }
                _startup = Time.realtimeSinceStartup;
            }
            return _current;
        }
    }
}
