/*
 * Wraps one pooled AudioSource from AudioHandler and drives it with a small state machine whose
 * fade states advance frame by frame. Initialize obtains the source through Pull. Play configures
 * and starts it and asks the handler to run Update as a coroutine, which ramps the volume for
 * fades, notices when the source has stopped on its own, and ends once the state returns to Stop.
 * Stop, SetPause, SetMute and RestoreMuted either change the source at once or only set a fade
 * state for Update to finish. The target volume is kept apart from the source volume so changes
 * made mid-fade apply when the fade ends, and Dispose hands the source back to the handler.
 */
using System;
using System.Collections;
using ObleNia.ResourceSystem.Internal;
using UnityEngine;

namespace ObleNia.Audio
{
    /// <exception cref="ArgumentOutOfRangeException">This exception is thrown when audio state was changed to unsupported value.</exception>
    public class Track : ITrack
    {
        #region private data

        /// <summary>
        /// player supplies the mixer group at Initialize and FadeEffectTime on every Update frame.
        /// </summary>
        protected readonly IAudioPlayer player;
        protected readonly AudioHandler handler;

        protected AudioSource source;
        /// <summary>
        /// Pool id from Pull, used to push the source back on release; -1 when Pull failed.
        /// </summary>
        protected int sourceId;

        protected State state;

        /// <summary>
        /// volume is the unmuted target level in 0..1, while source.volume is what is heard now and
        /// may be mid-fade; time is the playback position saved by an unfaded Stop.
        /// </summary>
        protected float volume;
        protected float time;

        protected Action<bool> onFinish;

        /// <summary>
        /// Shared by all tracks, giving each new track a distinct Id used by the handler and both
        /// players.
        /// </summary>
        private static int _counter;

        #endregion

        #region public data

        public int Id { get; private set; }

        #endregion

        #region IPlayable

        public string Name { get; private set; }

        public bool IsPlaying
        {
            get
            {
                // True in any state other than Stop, including paused and fading out, and also
                // whenever the source itself is playing.
                return source.isPlaying || state != State.Stop;
            }
        }

        public bool IsPaused
        {
            get
            {
                return !source.isPlaying || state == State.Pause || state == State.FadePause;
            }
        }

        #endregion

        #region IAudio

        public float Volume
        {
            get
            {
                return source.volume;
            }
            set
            {
                SetVolume(value);
            }
        }

        public float Pan
        {
            get
            {
                return source.panStereo;
            }
            set
            {
                source.panStereo = Mathf.Clamp(value, -1f, 1f);
            }
        }

        public bool Loop
        {
            get
            {
                return source.loop;
            }
            set
            {
                source.loop = value;
            }
        }

        #endregion
        #region IMutable

        public bool IsMuted { get; private set; }

        public float MuteVolume
        {
            get
            {
                // Example: volume 0.8 with MuteFactor 0.25 gives 0.2.
                return Mathf.Clamp01(volume * MuteFactor);
            }
        }

        public float MuteFactor { get; private set; }

        #endregion
        #region public methods

        /// <para name="vol">Define track's volume.</para>
        /// <para name="loop">If stand true, then sound will be played in endless loop.</para>
        /// <para name="useFade">When stand true, player's FadeEffectTime property will be used to control volume change.</para>
        /// <para name="needRestart">When make play call, that track was already player before, then if this flag is true, audio track will aggain play from track beginning; in other case audio track will play from the place he was earlier stoped.</para>
        /// <para name="callback">When track is completed, and this callback was defined, then this callback will be called.</para>
        /// <para name="pan">Pan parametr define what speaker (right or left in stereo mode) will be heard when audio track begin playe.</para>
        public bool Play(float vol = 1f, bool loop = false, bool useFade = false, bool needRestart = false, Action<bool> callback = null, float pan = 0f)
        {
            // Without a clip nothing starts and the update loop is not launched.
            if (source.clip == null)
            {
                state = State.Stop;
                return false;
            }

            if (!source.enabled)
            {
                source.enabled = true;
            }

            var prevState = state;
            if (needRestart)
            {
                IsMuted = false;
                time = 0f;
            }

            if (useFade)
            {
                // A fresh start with fade begins from silence; a source that is still playing
                // fades from its current level.
                if (needRestart || !source.isPlaying)
                {
                    source.volume = 0f;
                }
                state = State.FadePlay;
            }
            else
            {
                state = State.Play;
            }
            // In FadePlay this only stores the target that Update ramps towards; in Play it
            // applies it at once.
            SetVolume(vol);
            source.panStereo = pan;
            // Restores the position saved by the last unfaded Stop, or 0 after a restart or for a
            // new track.
            source.time = time;

            // A full Play runs on restart or when the source is silent and the track was not
            // paused; a paused track is resumed with UnPause instead.
            if (needRestart || !source.isPlaying && prevState != State.Pause)
            {
                source.loop = loop;
                source.Play();
            }
            else
            {
                if (source.loop != loop)
                {
                    source.loop = loop;
                }
                source.UnPause();
            }

            onFinish = callback;
            // Each call relaunches the update coroutine for this track, stopping any loop already
            // running for it.
            handler.Launch(this);

            return true;
        }

        /// <param name="useFade">When stand true, player's FadeEffectTime property will be used to control volume change.</param>
        public void Stop(bool useFade = false)
        {
            // Already silent and stopped, so repeated stops do nothing.
            if (!source.isPlaying && state == State.Stop)
            {
                return;
            }

            if (!useFade)
            {
                // The time is read before Stop resets it and kept for a later non-restart Play.
                time = source.time;
                source.Stop();
                source.enabled = false;
                state = State.Stop;
                IsMuted = false;
            }
            else
            {
                // Update lowers the volume by the fade step each frame and calls the unfaded Stop
                // once it passes zero.
                state = State.FadeStop;
            }
        }

        public void SetPause(bool yesNo, bool useFade = false)
        {
            // Stopped or stopping tracks cannot be paused or resumed.
            if (state == State.Stop || state == State.FadeStop)
            {
                return;
            }

            if (useFade)
            {
                if (yesNo)
                {
                    // Update fades to 0 and then applies the unfaded pause.
                    state = State.FadePause;
                }
                else
                {
                    // Resuming with fade ramps from the current source volume, which a faded pause
                    // left at 0, up to the target.
                    source.UnPause();
                    state = State.FadePlay;
                }
            }
            else
            {
                if (yesNo)
                {
                    source.Pause();
                    state = State.Pause;
                }
                else
                {
                    // Sets the audible level at once, since a faded pause leaves the source at 0.
                    source.volume = !IsMuted ? volume : MuteVolume;
                    source.UnPause();
                    state = State.Play;
                }
            }
        }

        /// <summary>
        /// Returns false when stopped or stopping. With fade, only Play or FadePlay switch to
        /// FadeMute; from a pause the flag and factor are recorded and used when playback resumes.
        /// </summary>
        public bool SetMute(bool useFade, float muteFactor)
        {
            if (state == State.Stop || state == State.FadeStop)
            {
                return false;
            }

            MuteFactor = muteFactor;
            IsMuted = true;
            if (useFade)
            {
                if (state == State.Play || state == State.FadePlay)
                {
                    state = State.FadeMute;
                }
            }
            else
            {
                // In Play or Pause this applies MuteVolume at once; in fade states it only keeps
                // the target, and FadePlay then aims for MuteVolume.
                SetVolume(volume);
            }
            return true;
        }

        public bool RestoreMuted(bool useFade)
        {
            // Returns false when stopped, stopping or not muted.
            if (state == State.Stop || state == State.FadeStop || !IsMuted)
            {
                return false;
            }

            IsMuted = false;
            if (useFade)
            {
                // A fade back up starts only from Play or FadeMute; a FadeMute is cut short and
                // the volume rises from where it was.
                if (state == State.Play || state == State.FadeMute)
                {
                    state = State.FadePlay;
                }
            }
            else
            {
                SetVolume(volume);
            }
            return true;
        }

        /// <summary>
        /// Clamps to 0..1. Example: 1.4 is stored as 1; in Play while muted with factor 0.5 the
        /// source gets 0.5, in Stop it gets 1, and in fade states only the stored target changes.
        /// </summary>
        public void SetVolume(float value)
        {
            volume = Mathf.Clamp01(value);
            switch (state)
            {
                case State.Pause:
                case State.Play:
                    source.volume = !IsMuted ? volume : MuteVolume;
                    break;
                case State.Stop:
                    source.volume = volume;
                    break;
                case State.FadeStop:
                case State.FadePause:
                case State.FadeMute:
                case State.FadePlay:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        /// <summary>
        /// Fade states are transient and moved on by Update; reaching Stop ends the update loop.
        /// </summary>
        public enum State
        {
            Stop = 0,
            FadeStop,
            Pause,
            FadePause,
            FadeMute,
            Play,
            FadePlay,
        }

        #region construction/destruction

        internal Track(IAudioPlayer player, AudioHandler handler)
        {
            this.player = player;
            this.handler = handler;
            // The counter is incremented first, so the first track gets Id 1.
            Id = ++_counter;
        }

        ~Track()
        {
            Dispose(false);
        }

        #endregion

        #region IDisposable

        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs at most once; disposing true has the handler recycle the source at once, while the
        /// finalizer path leaves it to the end-of-frame sweep.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            Release(disposing);
            _disposed = true;
        }

        #endregion

        #region internal members

        internal virtual bool Initialize(string trackName, ICompositeKey resourceKey)
        {
            if (string.IsNullOrEmpty(trackName))
            {
                return false;
            }

            state = State.Stop;

            // A non-null key makes the track's name the full key and has the handler load the
            // resource for this track; otherwise the plain name is looked up.
            var useKeyAsName = resourceKey != null;
            Name = useKeyAsName ? resourceKey.FullKey : trackName;
            sourceId = handler.Pull(player, Name, out source, useKeyAsName, player.AudioMixerGroup);

            // Pull leaves source null when no resource exists, so false here means the track must
            // not be played.
            return source != null;
        }

        internal virtual IEnumerable Update()
        {
            // Stays true unless the source is found to have finished on its own, and is passed to
            // the finish callback.
            var forced = true;
            while (state != State.Stop)
            {
                // The step moves the volume across the range 0 to 1 in about FadeEffectTime
                // seconds. Example: FadeEffectTime 1 at 60 frames per second gives about 0.0167
                // per frame.
                var fadeFactor = (1f / player.FadeEffectTime) * Time.deltaTime;
                var lastVolume = source.volume;
                var nextVolume = lastVolume;
                switch (state)
                {
                    case State.FadeStop:
                        nextVolume -= fadeFactor;
                        if (nextVolume < 0f)
                        {
                            nextVolume = 0f;
                            Stop();
                        }
                        break;
                    case State.FadePause:
                        nextVolume -= fadeFactor;
                        if (nextVolume < 0f)
                        {
                            nextVolume = 0f;
                            SetPause(true);
                        }
                        break;
                    case State.FadeMute:
                        nextVolume -= fadeFactor;
                        var mtVolume = MuteVolume;
                        // If the volume is already below the muted level, the first frame snaps it
                        // up to that level.
                        if (nextVolume < mtVolume)
                        {
                            nextVolume = mtVolume;
                            IsMuted = true;
                            state = State.Play;
                        }
                        break;
                    case State.Play:
                        // A silent source in Play means playback ended; the check waits for
                        // handler.Focus, so a source silenced while Focus is false is not treated
                        // as finished.
                        if (!source.isPlaying && handler.Focus)
                        {
                            source.enabled = false;
                            forced = false;
                            Stop();
                        }
                        break;
                    case State.FadePlay:
                        var volume_ = IsMuted ? MuteVolume : volume;
                        nextVolume += fadeFactor;
                        // Overshoot is clamped to the target, muted or not, and the fade ends in
                        // Play.
                        if (volume_ < nextVolume)
                        {
                            nextVolume = volume_;
                            state = State.Play;
                        }
                        break;
                    case State.Stop:
                    case State.Pause:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Writes only when the level changed, so Play and the paused states leave the
                // source volume untouched.
                if (!Mathf.Approximately(lastVolume, nextVolume))
                {
                    source.volume = nextVolume;
                }

                // One step per frame, driven by AudioHandler.Handle.
                yield return null;
            }
            // Runs after the state returns to Stop, before the handler raises OnComplete.
            OnFinish(forced);
        }

        #endregion

        #region protected members

        protected virtual void Release(bool forced)
        {
            // Forced pushes recycle the source now; others wait for the handler's end-of-frame
            // sweep.
            handler.Push(sourceId, forced);
        }

        #endregion

        #region private methods

        protected void OnFinish(bool forced)
        {
            // The callback runs at most once per Play and is then cleared; a later Play sets a new
            // one.
            if (onFinish == null)
            {
                return;
            }
            onFinish(forced);
            onFinish = null;
        }

        #endregion
    }
}
