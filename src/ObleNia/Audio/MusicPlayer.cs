/*
 * Plays one music track at a time while keeping the previous one long enough to stop or fade it
 * out. Each Play or PlayDelayed swaps the current track into the previous slot and builds a new
 * Track through the AudioHandler on the same object. The new track then starts at once or from a
 * coroutine. Calls made before Start are held in _playDelayed and started in Start, because
 * coroutines are only started after initialization here. Completion events from AudioHandler clear
 * whichever slot held the finished track, and only the first instance becomes Instance.
 */
using System;
using System.Collections;
using ObleNia.ResourceSystem.Internal;
using UnityEngine;
using UnityEngine.Audio;

namespace ObleNia.Audio
{
    [RequireComponent(typeof(AudioHandler))]
    public class MusicPlayer : MonoBehaviour, IMusicPlayer
    {
        #region static fields

        public static MusicPlayer Instance { get; private set; }

        #endregion

        #region IMusicPlayer

        public AudioMixerGroup AudioMixerGroup { get; private set; }

        #endregion

        #region IAudioPlayer

        public float FadeEffectTime { get; set; }

        #endregion

        #region public methods

        /// <summary>
        /// A name that already contains the composite-key delimiter is used as a full key;
        /// otherwise it is placed under "music". Because the key is non-null, Track.Initialize
        /// names the track by its full key and has the handler load and later unload the resource.
        /// </summary>
        public ICompositeKey BuildResourceKey(string musicName)
        {
            return CompositeKey.HasDelimiter(musicName) ? new CompositeKey(musicName) : new CompositeKey("music", musicName);
        }

        /// <summary>
        /// Cancels a pending start and stops every source the handler has linked to this player,
        /// including a previous track that is still fading.
        /// </summary>
        public void StopAll()
        {
            if (_playDelayed != null)
            {
                if (_initialize)
                {
                    StopCoroutine(_playDelayed);
                }
                _playDelayed = null;
            }
            _handler.StopAllFor(this);
        }

        public void Play(string musicName, float volume = 1f, bool loop = false, bool fade = false, bool restart = false, Action<bool> callback = null, float pan = 0f)
        {
            // swap tracks;
            SwapTracks();

            // build new track;
            _currenTrack = new Track(this, _handler);
            // Example with current A and previous X: the swap leaves previous A and current X,
            // then current becomes the new track B, so X is dropped. If B fails to initialize,
            // current is set to null and swapping back gives current A and previous null.
            if (!_currenTrack.Initialize(musicName, BuildResourceKey(musicName)))
            {
                _currenTrack = null;

                // swap back tracks;
                SwapTracks();
                return;
            }

            CancelPlayDelayed();
            // Before Start the play is stored with zero delay and started from Start.
            if (!_initialize)
            {
                _playDelayed = PlayWithDelay(0f, volume, loop, fade, restart, callback, pan);
                return;
            }
            // The previous track is stopped with the same fade flag, and only if still active, so
            // a faded new track can overlap the outgoing one.
            if (_prevTrack != null && (_prevTrack.IsPlaying || _prevTrack.IsPaused))
            {
                _prevTrack.Stop(fade);
            }
            _currenTrack.Play(volume, loop, fade, restart, callback, pan);
        }

        public void PlayDelayed(string musicName, float delay = 1f, float volume = 1f, bool loop = false, bool fade = false, bool restart = false, Action<bool> callback = null, float pan = 0f)
        {
            // swap tracks;
            SwapTracks();

            // build new track;
            _currenTrack = new Track(this, _handler);
            if (!_currenTrack.Initialize(musicName, BuildResourceKey(musicName)))
            {
                _currenTrack = null;

                // swap back tracks;
                SwapTracks();
                return;
            }

            CancelPlayDelayed();
            // Any earlier pending start was cancelled above, so only the latest delayed request
            // survives.
            _playDelayed = PlayWithDelay(delay, volume, loop, fade, restart, callback, pan);
            if (_initialize)
            {
                StartCoroutine(_playDelayed);
            }
        }

        public void Stop(bool useFade = false)
        {
            if (_currenTrack == null)
            {
                return;
            }
            CancelPlayDelayed();
            _currenTrack.Stop(useFade);
        }

        public void Pause(bool yesNo, bool useFade = false)
        {
            if (_currenTrack == null)
            {
                return;
            }
            _currenTrack.SetPause(yesNo, useFade);
        }

        public bool IsPlaying()
        {
            return _currenTrack != null && _currenTrack.IsPlaying;
        }

        public bool IsLooped()
        {
            return _currenTrack != null && _currenTrack.Loop;
        }
        #endregion

        #region TrackExtension

        public void SetMute(bool useFade, float factor)
        {
            if (_currenTrack == null)
            {
                return;
            }
            _currenTrack.SetMute(useFade, factor);
        }

        public void RestoreMuted(bool useFade)
        {
            if (_currenTrack == null)
            {
                return;
            }
            _currenTrack.RestoreMuted(useFade);
        }

        #endregion

        #region MonoBehaviour

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, filling the
        /// serialized handler reference from the required AudioHandler.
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

            // Routes music through the Music mixer group; an unresolved group leaves this null,
            // and Pull then leaves each source's output group unchanged.
            AudioMixerGroup = AudioGroupManager.Instance.Music.Group;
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

        /// <summary>
        /// _initialize becomes true only here, so a request stored earlier starts now.
        /// </summary>
        protected virtual void Start()
        {
            _initialize = true;
            if (_playDelayed != null)
            {
                StartCoroutine(_playDelayed);
            }
        }

        protected virtual void OnEnable()
        {
            // The event is static, so this subscription is paired with the removal in OnDisable;
            // tracks that finish while disabled leave their slots set.
            AudioHandler.OnComplete += OnTrackComplete;
        }

        protected virtual void OnDisable()
        {
            AudioHandler.OnComplete -= OnTrackComplete;

            // Before Start the stored routine was never started, so it is kept for Start to run.
            if (!_initialize || _playDelayed == null)
            {
                return;
            }

            StopCoroutine(_playDelayed);
            _playDelayed = null;
        }

        #endregion

        #region private methods

        /// <summary>
        /// StopCoroutine is only called after Start, since before that the routine was never
        /// started; either way the stored request is dropped.
        /// </summary>
        private void CancelPlayDelayed()
        {
            if (_playDelayed == null)
            {
                return;
            }
            if (_initialize)
            {
                StopCoroutine(_playDelayed);
            }
            _playDelayed = null;
        }

        /// <summary>
        /// Exchanges the slots rather than only moving current to previous, which lets a failed
        /// Play restore the earlier pair.
        /// </summary>
        private void SwapTracks()
        {
            var tmp = _prevTrack;
            _prevTrack = _currenTrack;
            _currenTrack = tmp;
        }

        private IEnumerator PlayWithDelay(float delay, float volume, bool loop, bool fade, bool restart, Action<bool> callback, float pan = 0f)
        {
            yield return new WaitForSeconds(delay);
            // Cleared once the wait ends, so a later cancel no longer targets this finished wait.
            _playDelayed = null;

            if (_prevTrack != null && (_prevTrack.IsPlaying || _prevTrack.IsPaused))
            {
                _prevTrack.Stop(fade);
            }
            _currenTrack.Play(volume, loop, fade, restart, callback, pan);
        }

        /// <summary>
        /// Track ids come from a counter shared by all tracks, so only this player's tracks match;
        /// the previous slot is checked first.
        /// </summary>
        private void OnTrackComplete(ITrack track)
        {
            if (_prevTrack != null && _prevTrack.Id == track.Id)
            {
                _prevTrack = null;
                return;
            }
            if (_currenTrack != null && _currenTrack.Id == track.Id)
            {
                _currenTrack = null;
            }
        }

        #endregion

        #region private fields

        [SerializeField, HideInInspector]
        private AudioHandler _handler;

        private Track _currenTrack;
        private Track _prevTrack;
        /// <summary>
        /// The single pending start, run from Start or immediately, depending on _initialize.
        /// </summary>
        private IEnumerator _playDelayed;

        private bool _genuine;
        private bool _initialize;

        #endregion
    }
}
