/*
 * Plays any number of sounds at once, grouping live tracks by sound name so all instances of one
 * sound can be stopped together. Each Play or PlayDelayed builds a Track through the AudioHandler
 * and records it under its name. It then either plays the track or stores a delayed-start
 * coroutine keyed by track id, and coroutines stored before Start are started there. Completion
 * events from AudioHandler remove finished tracks from their name group. Because BuildResourceKey
 * returns null, sound names reach the handler unchanged and the handler does not load or unload
 * resources for sounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ObleNia.ResourceSystem.Internal;
using UnityEngine;
using UnityEngine.Audio;

namespace ObleNia.Audio
{
    [RequireComponent(typeof(AudioHandler))]
    public class SoundPlayer : MonoBehaviour, ISoundPlayer
    {
        #region static properties

        public static SoundPlayer Instance { get; private set; }

        #endregion

        #region public properties
        #region ISoundPlayer

        public AudioMixerGroup AudioMixerGroup { get; private set; }

        #endregion

        #region IAudioPlayer

        public float FadeEffectTime { get; set; }

        #endregion
        #endregion

        #region public methods

        /// <summary>
        /// Returning null makes Track.Initialize use the sound name itself and call Pull with
        /// loadResource false.
        /// </summary>
        public ICompositeKey BuildResourceKey(string soundName)
        {
            return null;
        }

        /// <summary>
        /// Deferred coroutines are only stopped after Start, since before that none were started;
        /// the stored ones are dropped either way, then every source linked to this player is
        /// stopped.
        /// </summary>
        public void StopAll()
        {
            if (_initialize)
            {
                foreach (var pair in _deferredTracks)
                {
                    StopCoroutine(pair.Value);
                }
            }
            _deferredTracks.Clear();

            _handler.StopAllFor(this);
        }

        public void Play(string soundName, float volume = 1f, bool loop = false, bool fade = false, bool restart = false, Action<bool> callback = null, float pan = 0f)
        {
            // build new track;
            var track = new Track(this, _handler);
            if (!track.Initialize(soundName, BuildResourceKey(soundName)))
            {
                return;
            }

            // Tracks are registered under their name before playing, so Stop(soundName) reaches
            // them whether they play now or later.
            AddTrack(soundName, track);

            if (!_initialize)
            {
                // Before Start the play is stored with zero delay; Start runs it.
                _deferredTracks.Add(track.Id, PlayWithDelay(track, 0f, volume, loop, fade, restart, callback, pan));
            }
            else
            {
                track.Play(volume, loop, fade, restart, callback, pan);
            }
        }

        public void PlayDelayed(string soundName, float delay = 1f, float volume = 1f, bool loop = false, bool fade = false, bool restart = false, Action<bool> callback = null, float pan = 0f)
        {
            // build new track;
            var track = new Track(this, _handler);
            if (!track.Initialize(soundName, BuildResourceKey(soundName)))
            {
                return;
            }

            AddTrack(soundName, track);

            var routine = PlayWithDelay(track, delay, volume, loop, fade, restart, callback, pan);
            _deferredTracks.Add(track.Id, routine);
            if (_initialize)
            {
                StartCoroutine(routine);
            }
        }

        /// <summary>
        /// Cancels pending starts for each track of that name, stops each track, with fade if
        /// asked, and forgets the group; fading tracks keep sounding until their fade ends even
        /// though they are no longer listed.
        /// </summary>
        public void Stop(string soundName, bool useFade = false)
        {
            Dictionary<int, Track> dict;
            if (!_internalTracks.TryGetValue(soundName, out dict))
            {
                return;
            }

            foreach (var track in dict)
            {
                IEnumerator routine;
                if (_deferredTracks.TryGetValue(track.Key, out routine))
                {
                    if (_initialize)
                    {
                        StopCoroutine(routine);
                    }
                    _deferredTracks.Remove(track.Key);
                }
                track.Value.Stop(useFade);
            }
            dict.Clear();

            _internalTracks.Remove(soundName);
        }

        /// <summary>
        /// The track is linked to this player in the handler but not added to a name group, so
        /// StopAll reaches it while Stop(soundName) does not; returns null when initialization
        /// fails.
        /// </summary>
        public ITrack GetTrack(string soundName)
        {
            var track = new Track(this, _handler);
            return track.Initialize(soundName, BuildResourceKey(soundName)) ? track : null;
        }

        #endregion

        #region MonoBehaviour

        /// <summary>
        /// Unity calls Reset in the editor, filling the serialized handler reference from the
        /// required AudioHandler.
        /// </summary>
        protected virtual void Reset()
        {
            _handler = GetComponent<AudioHandler>();
        }

        protected virtual void Awake()
        {
            if (Instance != null)
            {
                _genuine = false;
                Destroy(gameObject);
                return;
            }
            _genuine = true;
            Instance = this;

            // Routes sounds through the Sounds mixer group.
            AudioMixerGroup = AudioGroupManager.Instance.Sounds.Group;
            FadeEffectTime = 1f;
        }

        protected virtual void OnDestroy()
        {
            if (!_genuine)
            {
                return;
            }
            Instance = null;
            _genuine = false;
        }

        protected virtual void Start()
        {
            _initialize = true;
            // Each coroutine first yields on its wait, so it removes its own entry only in a later
            // frame, not during this loop.
            foreach (var pair in _deferredTracks)
            {
                StartCoroutine(pair.Value);
            }
        }

        protected virtual void OnEnable()
        {
            AudioHandler.OnComplete += OnTrackComplete;
        }

        protected virtual void OnDisable()
        {
            AudioHandler.OnComplete -= OnTrackComplete;

            // Before Start the stored coroutines were never started, so they are kept for Start.
            if (!_initialize)
            {
                return;
            }

            foreach (var pair in _deferredTracks)
            {
                StopCoroutine(pair.Value);
            }
            _deferredTracks.Clear();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Dictionary.Add would throw on a repeated id within one group, but each new Track has a
        /// fresh id.
        /// </summary>
        private void AddTrack(string soundName, Track track)
        {
            Dictionary<int, Track> dict;
            if (!_internalTracks.TryGetValue(soundName, out dict))
            {
                // store sound resource name;
                _internalTracks.Add(soundName, new Dictionary<int, Track>() { { track.Id, track } });
            }
            else
            {
                // store track id for that sound resource name;
                dict.Add(track.Id, track);
            }
        }

        private IEnumerator PlayWithDelay(ITrack track, float delay, float volume, bool loop, bool fade, bool restart, Action<bool> callback, float pan)
        {
            yield return new WaitForSeconds(delay);
            // Removes the entry before playing, so Stop and StopAll no longer treat the track as
            // pending.
            _deferredTracks.Remove(track.Id);
            track.Play(volume, loop, fade, restart, callback, pan);
        }

        /// <summary>
        /// The name group itself is kept even when it becomes empty; Stop removes it.
        /// </summary>
        private void OnTrackComplete(ITrack track)
        {
            Dictionary<int, Track> dict;
            if (_internalTracks.TryGetValue(track.Name, out dict))
            {
                dict.Remove(track.Id);
            }
        }

        #endregion

        #region private fields

        [SerializeField, HideInInspector]
        private AudioHandler _handler;

        private bool _genuine;
        private bool _initialize;

        /// <summary>
        /// Live tracks by sound name, then by track id.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, Track>> _internalTracks = new Dictionary<string, Dictionary<int, Track>>(32);
        /// <summary>
        /// Pending delayed-start coroutines by track id.
        /// </summary>
        private readonly Dictionary<int, IEnumerator> _deferredTracks = new Dictionary<int, IEnumerator>(32);

        #endregion
    }
}
