/*
 * Plays named ambient tracks through a required AudioHandler and acts as a single instance for the
 * whole scene. Tracks are created on first use and cached by name until they are stopped or
 * reported complete through the static AudioHandler.OnComplete event. Plays requested before
 * Start, and every delayed play, are held as coroutines keyed by track id. Start launches the held
 * ones, and the cancel and stop paths call StopCoroutine only after Start has run. Disabling the
 * component stops and drops every held coroutine.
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
  public class AmbientPlayer : MonoBehaviour, IAmbientPlayer
  {
    /// <summary>
    /// Filled by Reset when the component is added in the editor and then serialized, so it is
    /// already set at runtime without a lookup.
    /// </summary>
    [SerializeField, HideInInspector]
    private AudioHandler _handler;

    /// <summary>
    /// True only on the instance that took Instance in Awake, so a destroyed duplicate's OnDestroy
    /// leaves Instance alone.
    /// </summary>
    private bool _genuine;

    /// <summary>
    /// Set in Start; before that, coroutines are held but not started, so there is nothing to stop.
    /// </summary>
    private bool _initialize;

    private readonly Dictionary<string, Track> _internalTracks = new Dictionary<string, Track>(8);

    /// <summary>
    /// Keyed by track id, so a second deferred play of the same track before the first runs replaces
    /// the first.
    /// </summary>
    private readonly Dictionary<int, IEnumerator> _deferredTracks = new Dictionary<int, IEnumerator>(8);

    #region IAudioPlayer members

    public static AmbientPlayer Instance { get; private set; }

    public AudioMixerGroup AudioMixerGroup { get; private set; }

    public float FadeEffectTime { get; set; }
    
    public ICompositeKey BuildResourceKey(string ambientName)
    {
      // Names that already contain the composite-key delimiter get no key (null); all other names
      // map into the "ambients" group.
      return CompositeKey.HasDelimiter(ambientName) ? null : new CompositeKey("ambients", ambientName);
    }

    public void StopAll()
    {
      if (_initialize)
      {
        foreach (KeyValuePair<int, IEnumerator> deferred in _deferredTracks)
        {
          StopCoroutine(deferred.Value);
        }
      }
      // Cleared even before Start, so held plays are dropped rather than started later.
      _deferredTracks.Clear();
      _handler.StopAllFor(this);
    }

    public void Play(string ambientName, float volume = 1, bool loop = false, bool fade = false, bool restart = false, Action<bool> callback = null, float pan = 0f)
    {
      Track track;
      if (!_internalTracks.TryGetValue(ambientName, out track))
      {
        track = new Track(this, _handler);
        if (!track.Initialize(ambientName, BuildResourceKey(ambientName)))
          return;
        _internalTracks[ambientName] = track;
      }
      // Before Start the track is only queued to play once coroutines can run.
      if (!_initialize)
      {
        _deferredTracks[track.Id] = PlayWithDelay(track, 0f, volume, loop, fade, restart, callback, pan);
        return;
      }
      track.Play(volume, loop, fade, restart, callback, pan);
    }

    public void PlayDelayed(string ambientName, float delay = 1, float volume = 1, bool loop = false, bool fade = false, bool restart = false, Action<bool> callback = null, float pan = 0f)
    {
      Track track;
      if (!_internalTracks.TryGetValue(ambientName, out track))
      {
        track = new Track(this, _handler);
        if (!track.Initialize(ambientName, BuildResourceKey(ambientName)))
          return;
        _internalTracks[ambientName] = track;
      }
      IEnumerator routine = PlayWithDelay(track, delay, volume, loop, fade, restart, callback, pan);
      // Any earlier held play of the same track is cancelled first, so only the newest delay
      // fires.
      CancelDeferred(track.Id);
      _deferredTracks[track.Id] = routine;
      if (_initialize)
      {
        StartCoroutine(routine);
      }
    }

    public void Stop(string ambientName, bool useFade = false)
    {
      Track track;
      if (!_internalTracks.TryGetValue(ambientName, out track))
        return;
      CancelDeferred(track.Id);
      track.Stop(useFade);
      // The track is forgotten, so the next Play builds a new Track.
      _internalTracks.Remove(ambientName);
    }

    /// <summary>
    /// Drops a deferred play of the track; once coroutines run, a pending one is stopped too.
    /// </summary>
    private void CancelDeferred(int trackId)
    {
      IEnumerator routine;
      if (!_deferredTracks.TryGetValue(trackId, out routine))
        return;
      if (_initialize)
        StopCoroutine(routine);
      _deferredTracks.Remove(trackId);
    }

    public void Pause(string ambientName, bool yesNo, bool useFade = false)
    {
      Track track;
      if (!_internalTracks.TryGetValue(ambientName, out track))
        return;
      track.SetPause(yesNo, useFade);
    }

    public void PauseAll(bool yesNo, bool useFade = false)
    {
      foreach (Track track in _internalTracks.Values)
      {
        track.SetPause(yesNo, useFade);
      }
    }

    public bool IsPlaying(string ambientName)
    {
      Track track;
      return _internalTracks.TryGetValue(ambientName, out track) && track.IsPlaying;
    }

    public bool IsLooped(string ambientName)
    {
      Track track;
      return _internalTracks.TryGetValue(ambientName, out track) && track.Loop;
    }

    #endregion

    #region MonoBehaviour messages

    protected virtual void Reset()
    {
      _handler = GetComponent<AudioHandler>();
    }

    protected virtual void Awake()
    {
      // A second copy destroys its own GameObject and keeps the first instance in place.
      if (Instance != null)
      {
        _genuine = false;
        Destroy(gameObject);
        return;
      }
      _genuine = true;
      
      Instance = this;
      AudioMixerGroup = AudioGroupManager.Instance.Ambients.Group;
      FadeEffectTime = 1f;
    }

    #region Destructor

    protected virtual void OnDestroy()
    {
      if (!_genuine)
        return;
      Instance = null;
      _genuine = false;
    }

    #endregion

    protected virtual void Start()
    {
      _initialize = true;
      // Deferred plays queued before Start begin now; each one removes its own entry when it runs.
      foreach (KeyValuePair<int, IEnumerator> deferred in _deferredTracks)
      {
        StartCoroutine(deferred.Value);
      }
    }

    protected virtual void OnEnable()
    {
      AudioHandler.OnComplete += OnTrackComplete;
    }

    protected virtual void OnDisable()
    {
      AudioHandler.OnComplete -= OnTrackComplete;
      if (!_initialize)
        return;
      // Plays still waiting are dropped and are not resumed when the component is enabled again.
      foreach (KeyValuePair<int, IEnumerator> deferred in _deferredTracks)
      {
        StopCoroutine(deferred.Value);
      }
      _deferredTracks.Clear();
    }

    #endregion

    #region Protected members

    private IEnumerator PlayWithDelay(ITrack track, float delay, float volume, bool loop, bool fade, bool restart,
      Action<bool> callback, float pan)
    {
      yield return new WaitForSeconds(delay);
      // The entry is removed before playing so that a later cancel does not try to stop a
      // coroutine that has already finished.
      _deferredTracks.Remove(track.Id);
      track.Play(volume, loop, fade, restart, callback, pan);
    }

    private void OnTrackComplete(ITrack track)
    {
      // Drops the cached track by name, so IsPlaying reports false and the next Play creates a
      // fresh track.
      _internalTracks.Remove(track.Name);
    }

    #endregion

  }
}
