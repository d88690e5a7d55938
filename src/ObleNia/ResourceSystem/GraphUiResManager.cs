/*
 * Loads and unloads UI-sprite resource groups by key for recipients by passing every call on to a
 * GraphResManagerGeneric. That manager stores its entries in this object's serialized dictionary.
 * No profile is set, so loads use AppGlobal.GraphResProfile. The async load returns the generic
 * coroutine itself instead of wrapping it, so the caller iterates that enumerator directly.
 * Destroying the object force-unloads every entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    public class GraphUiResManager : ScriptableObject, IResManager<IGraphUiResource>, IResManager<IGraphGroupResource>, IResManager<IResource>
    {
        
        /// <summary>
        /// Case-insensitive keys, so "Menu" and "menu" share one entry and one reference count.
        /// </summary>
        [Serializable]
        public class SerializableGraphUIResourcesDictionary : SerializableDictionary<string, GraphResourceInternal>
        { public SerializableGraphUIResourcesDictionary() : base(StringComparer.OrdinalIgnoreCase) { } }

        private readonly GraphResManagerGeneric<IGraphUiResource> _manager;

        /// <summary>
        /// Exists before the constructor runs, so the generic manager gets this same instance to
        /// read and write.
        /// </summary>
        [SerializeField] protected SerializableGraphUIResourcesDictionary uiResources = new SerializableGraphUIResourcesDictionary();

        public GraphUiResManager()
        {
            _manager = new GraphResManagerGeneric<IGraphUiResource>(ResourceType.UISprite, uiResources);
        }

        public IGraphUiResource GetResource(string key)
        { return _manager.GetResource(key); }

        public bool HasResource(string key, object recipient)
        { return _manager.HasResource(key, recipient); }

        public bool LoadResource(string key, object recipient, bool forceLoad = false, bool showLog = true)
        { return _manager.LoadResource(key, recipient, forceLoad, showLog); }

        public IEnumerator LoadResourceAsync(string key, object recipient, bool forceLoad = false, bool showLog = true)
        { return _manager.LoadResourceAsync(key, recipient, forceLoad, showLog); }

        public bool UnLoadResource(string key, object recipient, bool force = false, bool showLog = true)
        { return _manager.UnLoadResource(key, recipient, force, showLog); }

        public bool UnLoadAllResources(object recipient, bool force = false, bool showLog = true)
        { return _manager.UnLoadAllResources(recipient, force, showLog); }

        public ICollection<string> GetKeys()
        { return _manager.GetKeys(); }

        public ICollection<string> GetLoadedKeys()
        { return uiResources.Keys; }

        IResource IResManager<IResource>.GetResource(string key)
        { return GetResource(key); }

        IGraphGroupResource IResManager<IGraphGroupResource>.GetResource(string key)
        { return GetResource(key); }

        public Events.IResourceManagerEvents Events => _manager.Events;

        void OnDestroy()
        {
            // Force ignores reference counts, so every loaded UI group is unloaded and destroyed.
            UnLoadAllResources(null /* we force unloading */, true, true);
        }
    }
}
