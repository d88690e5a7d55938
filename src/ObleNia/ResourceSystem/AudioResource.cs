/*
 * Holds one loaded AudioClip with its key, load mode and load timings, exposing them read-only
 * through the IAudioResource properties. Init fills every field in one call and sets the loaded
 * flag. Unload releases only the clip through Resources.UnloadAsset; the key, the flags and the
 * timings keep their values.
 */
using ObleNia.ResourceSystem;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    [System.Serializable]
    public class AudioResource : ScriptableObject, IAudioResource
    {
        [SerializeField] private AudioClip _asset;
        [SerializeField] private string _key;
        [SerializeField] private bool _loaded;
        [SerializeField] private bool _asyncMode;
        
        public void Unload()
        {
            if(_asset!=null)
                Resources.UnloadAsset(_asset);
        }
        
        public ResourceType Type { get { return ResourceType.Audio; } }

        public string Key
        {
            get { return _key; }
        }

        public bool Loaded
        {
            get { return _loaded; }
        }

        public bool AsyncMode
        {
            get { return _asyncMode; }
        }

        public float LoadStartTime { get; protected set; }

        public float LoadEndTime { get; protected set; }

        public AudioClip Clip
        {
            get { return _asset; }
        }


        /// <summary>
        /// Both timestamps come from the caller, so the two values are only comparable if the
        /// caller takes them from the same clock. The clip is stored without a null check.
        /// </summary>
        public void Init(string key, AudioClip asset, bool asyncMode, float startLoadingTime, float endLoadingTime)
        {
            _key = key;
            _asset = asset;
            _loaded = true;
            _asyncMode = asyncMode;
            
            LoadStartTime = startLoadingTime;
            LoadEndTime = endLoadingTime;
        }
    }
}
