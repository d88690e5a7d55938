/*
 * Pools AudioSource components on one game object and hands them to tracks by id, counting
 * references so a source returns to the free list only after its holder has let it go. Pull takes
 * or creates a pooled wrapper, attaches the requested clip and records the wrapper under the
 * requesting player. Push marks it for release, either at once or at the end of the frame by the
 * Release coroutine that runs while the object is enabled. Launch runs each Track's Update loop as
 * a coroutine and raises the static OnComplete event when it ends. Focus is tracked here and read
 * by tracks to decide whether a silent source has really finished.
 */
using System;
using System.Collections.Generic;
using ObleNia.ResourceSystem;
using UnityEngine;
using UnityEngine.Audio;

namespace ObleNia.Audio
{
    public class AudioHandler : MonoBehaviour
    {
        #region static members

        /// <summary>
        /// Raised after any track's update loop ends, for every player type; subscribers match on
        /// track id.
        /// </summary>
        public static event Action<ITrack> OnComplete;

        public static AudioHandler Instance { get; private set; }

        #endregion

        #region public properties

        /// <summary>
        /// Starts false and changes only through the application focus and pause callbacks below.
        /// </summary>
        public bool Focus { get; private set; }

        #endregion

        #region public methods

        /// <summary>
        /// Returns the wrapper id, which is the AudioSource instance id, and the source with its
        /// clip set, or -1 with source null when the resource manager has no resource under
        /// audioName. Each successful Pull raises the wrapper's reference count through Get.
        /// </summary>
        public int Pull(IAudioPlayer recipient, string audioName, out AudioSource source, bool loadResource = false, AudioMixerGroup audioMixerGroup = null)
        {
            source = null;
            Wrapper wrapper;
            if (_free.Count == 0)
            {
                // create a new wrapper instance;
                wrapper = new Wrapper(gameObject.AddComponent<AudioSource>());
                _data.Add(wrapper.Id, wrapper);
            }
            else
            {
                // reuse a free wrapper instance;
                wrapper = _free[0];
                _free.RemoveAt(0);
            }

            if (loadResource)
            {
                // The wrapper is passed as the owner of the load, and ReleaseData later unloads
                // with the same owner.
                _resManager.LoadResource(audioName, wrapper);
            }

            var resource = _resManager.GetResource(audioName);
            if (resource == null)
            {
                return -1;
            }

            wrapper.Initialize(recipient, audioName, loadResource);
            source = wrapper.Get();
            source.clip = resource.Clip;
            // Only overrides the output group when one is given; Wrapper.Release clears it, so a
            // reused source pulled without a group has none.
            if (audioMixerGroup)
            {
                source.outputAudioMixerGroup = audioMixerGroup;
            }

            Dictionary<int, Wrapper> dict;
            // _links groups wrappers by player so StopAllFor can reach them; a duplicate id under
            // the same player throws.
            if (_links.TryGetValue(wrapper.Recipient, out dict))
            {
                // recipient already there;
                if (!dict.ContainsKey(wrapper.Id))
                {
                    // store message id for that recipient;
                    dict.Add(wrapper.Id, wrapper);
                }
                else
                {
                    // already exist!
                    throw new Exception(string.Format("AudioHandler [ERROR]: The recipient \"{0}\" already has a reference on {1}.", wrapper.Recipient, wrapper.Id));
                }
            }
            else
            {
                // store a new recipient with enqueue message;
                _links.Add(wrapper.Recipient, new Dictionary<int, Wrapper>() { { wrapper.Id, wrapper } });
            }
            return wrapper.Id;
        }

        /// <summary>
        /// Unknown ids, including -1 from a failed Pull, are ignored. SetFlag marks the wrapper
        /// only while it is held; with force it is released now, otherwise the end-of-frame sweep
        /// in Release handles it.
        /// </summary>
        public void Push(int id, bool force = false)
        {
            Wrapper wrapper;
            if (!_data.TryGetValue(id, out wrapper))
            {
                return;
            }
            wrapper.SetFlag();
            if (force)
            {
                ReleaseData(wrapper);
            }
            else
            {
                _release = true;
            }
        }

        /// <summary>
        /// Only stops playback of each held source; the wrappers stay allocated until their tracks
        /// push them, and a track in Play state sees the stopped source in Update and finishes once
        /// Focus is true.
        /// </summary>
        public void StopAllFor(IAudioPlayer recipient)
        {
            Dictionary<int, Wrapper> dict;
            if (!_links.TryGetValue(recipient, out dict))
            {
                return;
            }
            foreach (var pair in dict)
            {
                pair.Value.Stop();
            }
        }

        #endregion

        #region handlers

        /// <summary>
        /// Any running loop for the same track id is stopped first, so calling Play again on a
        /// track restarts its update loop instead of running two.
        /// </summary>
        public void Launch(Track track)
        {
            System.Collections.IEnumerator routine;
            if (_handlers.TryGetValue(track.Id, out routine))
            {
                StopCoroutine(routine);
            }

            routine = Handle(track);
            _handlers[track.Id] = routine;
            StartCoroutine(routine);
        }

        #endregion

        #region MonoBehaviour

        /// <summary>
        /// Only the first instance becomes Instance; later ones destroy their game object and are
        /// marked not genuine so their OnDestroy leaves Instance alone.
        /// </summary>
        protected void Awake()
        {
            if (Instance != null)
            {
                _genuine = false;
                Destroy(gameObject);
                return;
            }

            _genuine = true;
            Instance = this;
            _resManager = ResManagerProvider.Get<IAudioResource>();
        }

        protected void OnDestroy()
        {
            if (!_genuine)
            {
                return;
            }
            Instance = null;
        }

        protected void OnEnable()
        {
            StartCoroutine(Release());
        }

        protected void OnDisable()
        {
            // This also ends the Release loop; OnEnable starts it again on re-enable.
            StopAllCoroutines();
        }

        protected void OnApplicationFocus(bool hasFocus)
        {
            // Windows bug: if you run app. from one monitor to another and swap focus - then sounds will be stopped.
            if (hasFocus && !Focus)
            {
                Focus = true;
            }
        }

        /// <summary>
        /// Pausing clears Focus and resuming sets it, so tracks do not treat sources silenced by a
        /// pause as finished.
        /// </summary>
        protected void OnApplicationPause(bool pauseStatus)
        {
            Focus = !pauseStatus;
        }

        #endregion

        #region private methods

        private static void OnCompleteCallback(ITrack track)
        {
            if (OnComplete != null)
            {
                OnComplete(track);
            }
        }

        /// <summary>
        /// Steps the track's Update enumeration once per frame; when the track reaches Stop the
        /// completion event fires and the entry is dropped so a later Launch starts fresh.
        /// </summary>
        private System.Collections.IEnumerator Handle(Track track)
        {
            foreach (var unused in track.Update())
            {
                yield return unused;
            }

            OnCompleteCallback(track);
            _handlers.Remove(track.Id);
        }

        /// <summary>
        /// Wrapper.Release succeeds only when the wrapper was flagged and its count drops to zero;
        /// then the resource is unloaded if Pull loaded it, the player link is removed, and the
        /// reset wrapper goes back to the free list. Example: after one Pull the count is 1, Push
        /// flags it, and this call brings it to 0 and recycles it.
        /// </summary>
        private void ReleaseData(Wrapper wrapper)
        {
            if (!wrapper.Release())
            {
                return;
            }

            if (wrapper.LoadResource)
            {
                _resManager.UnLoadResource(wrapper.AudioName, wrapper);
            }

            Dictionary<int, Wrapper> dict;
            if (_links.TryGetValue(wrapper.Recipient, out dict))
            {
                dict.Remove(wrapper.Id);
            }

            _free.Add(wrapper.Reset());
        }

        /// <summary>
        /// Sleeps until a non-forced Push sets _release, waits for the end of that frame so all
        /// pushes of the frame are handled together, then sweeps every wrapper; free ones are
        /// skipped because Reset cleared their flag.
        /// </summary>
        private System.Collections.IEnumerator Release()
        {
            while (gameObject.activeSelf)
            {
                yield return new WaitWhile(() => !_release);
                yield return new WaitForEndOfFrame();
                foreach (var pair in _data)
                {
                    ReleaseData(pair.Value);
                }
                _release = false;
            }
        }

        #endregion

        #region internal structures

        /// <summary>
        /// Pairs one pooled AudioSource with its current owner, resource name and a reference
        /// count.
        /// </summary>
        private class Wrapper
        {
            #region private fields

            private readonly AudioSource _source;
            private int _refCounter;
            private bool _flag;

            #endregion

            #region construction

            public Wrapper(AudioSource source)
            {
                _source = source;
                _source.playOnAwake = false;
                _source.enabled = false;
                // The Unity instance id serves both as the pool key and as the id returned to
                // tracks.
                Id = source.GetInstanceID();
                _refCounter = 0;
            }

            #endregion

            #region public fields

            public int Id { get; private set; }
            public IAudioPlayer Recipient { get; private set; }
            public string AudioName { get; private set; }
            public bool LoadResource { get; private set; }

            #endregion

            #region public members

            public void Initialize(IAudioPlayer recipient, string audioName, bool loadResource)
            {
                Recipient = recipient;
                AudioName = audioName;
                LoadResource = loadResource;
            }

            public Wrapper Reset()
            {
                Recipient = null;
                AudioName = string.Empty;
                LoadResource = false;
                _refCounter = 0;
                _flag = false;
                return this;
            }

            public AudioSource Get()
            {
                _refCounter++;
                return _source;
            }

            public void SetFlag()
            {
                // Flags only when the wrapper is held, so pushing an already free wrapper has no
                // effect.
                _flag = _refCounter > 0;
            }

            public bool Release()
            {
                if (_flag && (--_refCounter) == 0)
                {
                    _flag = false;
                    _source.enabled = false;
                    _source.outputAudioMixerGroup = null;
                    _source.clip = null;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Does nothing for a wrapper with no holders, so free pooled sources are left alone.
            /// </summary>
            public void Stop()
            {
                if (_refCounter == 0)
                {
                    return;
                }
                _source.Stop();
            }

            #endregion
        }

        #endregion

        #region private fields

        private IResManager<IAudioResource> _resManager;

        /// <summary>
        /// Every wrapper ever created, keyed by id; entries are only added here and are recycled
        /// through _free.
        /// </summary>
        private readonly Dictionary<int, Wrapper> _data = new Dictionary<int, Wrapper>(32);
        private readonly List<Wrapper> _free = new List<Wrapper>(32);

        /// <summary>
        /// Running update coroutines keyed by track id, so Launch can stop the previous one.
        /// </summary>
        private readonly Dictionary<int, System.Collections.IEnumerator> _handlers = new Dictionary<int, System.Collections.IEnumerator>(32);

        private readonly Dictionary<IAudioPlayer, Dictionary<int, Wrapper>> _links = new Dictionary<IAudioPlayer, Dictionary<int, Wrapper>>(32);

        /// <summary>
        /// Set by a non-forced Push and cleared after the end-of-frame sweep.
        /// </summary>
        private bool _release;
        private bool _genuine;

        #endregion
    }
}
