/*
 * Holds one loaded Font with its key, load mode and load timings, exposing them read-only through
 * the IFontResource properties. Init is the only place that fills the serialized fields and sets
 * the loaded flag.
 */
using ObleNia.ResourceSystem;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    /// <summary>
    /// Represents a font resource
    /// </summary>
    [System.Serializable]
    public class FontResource : ScriptableObject, IFontResource
    {
        [SerializeField] private string _key;
        [SerializeField] private Font _font;
        [SerializeField] private bool _loaded;
        [SerializeField] private bool _asyncMode;
        
        public ResourceType Type { get { return ResourceType.Font; } }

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

        public Font Font
        {
            get { return _font; }
        }


        /// <summary>
        /// A null font throws before any field is assigned, so a failed call leaves the earlier
        /// state untouched. The end time is stamped here with Time.realtimeSinceStartup.
        /// LoadEndTime minus LoadStartTime is therefore a real-time duration only when
        /// startLoadingTime was read from that same clock.
        /// </summary>
        public void Init(string key, Font font, bool asyncMode, float startLoadingTime)
        {
            if (font == null)
                throw new System.ArgumentException("font");
            
            _key = key;
            _font = font;
            _loaded = true;
            _asyncMode = asyncMode;

            LoadStartTime = startLoadingTime;
            LoadEndTime = Time.realtimeSinceStartup;
        }

    }
}
