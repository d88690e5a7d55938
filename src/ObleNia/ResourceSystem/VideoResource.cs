/*
 * Holds a video as the raw bytes of a TextAsset. Init records the key, asset, mode and
 * caller-measured timing and marks the resource loaded at once, RawData hands out the asset's
 * bytes, and Unload releases the asset through Resources.UnloadAsset.
 */
using ObleNia.ResourceSystem.Events;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace ObleNia.ResourceSystem
{
  [Serializable]
  public class VideoResource : ScriptableObject, IVideoResource
  {

    [SerializeField]
    private string _key;
    [SerializeField]
    private bool _loaded;
    [SerializeField]
    private bool _asyncMode;
    [SerializeField]
    private TextAsset _videoAsset;

    public VideoResource()
    {
    }

    public void Unload()
    {
      if (_videoAsset != null)
        Resources.UnloadAsset(_videoAsset);
    }

    #region IResource
    public ResourceType Type
    {
      get
      {
        return ResourceType.Video;
      }
    }

    public string Key
    {
      get
      {
        return _key;
      }
    }

    public bool Loaded
    {
      get
      {
        return _loaded;
      }
    }

    public bool AsyncMode
    {
      get
      {
        return _asyncMode;
      }
    }

    public float LoadStartTime { get; protected set; }

    public float LoadEndTime { get; protected set; }

    #endregion

    public List<IVideoResource> Items { get; private set; }

    public byte[] RawData
    {
      get
      {
        // Null until Init supplies an asset, or when Init was given a null asset.
        return _videoAsset == null ? null : _videoAsset.bytes;
      }
    }

    /// <summary>
    /// Takes load times from the caller instead of measuring them, and sets Items to null on every
    /// call.
    /// </summary>
    public void Init(string key, TextAsset asset, bool asyncMode, float startLoadingTime, float endLoadingTime )
    {
      _key = key;
      _videoAsset = asset;
      _loaded = true;
      _asyncMode = asyncMode;
      LoadStartTime = startLoadingTime;
      LoadEndTime = endLoadingTime;
      Items = null;
    }
  }
}
