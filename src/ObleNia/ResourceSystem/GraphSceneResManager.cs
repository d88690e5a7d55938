/*
 * Loads and unloads scene-sprite resource groups by key for recipients by passing every call on to
 * a GraphResManagerGeneric. That manager keeps its entries in this object's serialized dictionary.
 * No profile is set here, so each load uses AppGlobal.GraphResProfile. Destroying the object
 * force-unloads every entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ObleNia.ResourceSystem
{

    public class GraphSceneResManager : ScriptableObject, IResManager<IGraphSceneResource>, IResManager<IGraphGroupResource>, IResManager<IResource>
    {
        /// <summary>
        /// Keys are case-insensitive, so "Forest" and "forest" map to one loaded entry.
        /// </summary>
        [Serializable]
        public class SerializableGraphSceneResourcesDictionary : SerializableDictionary<string, GraphResourceInternal>
        { public SerializableGraphSceneResourcesDictionary() : base(StringComparer.OrdinalIgnoreCase) { } }

        private readonly GraphResManagerGeneric<IGraphSceneResource> _manager;
        
        /// <summary>
        /// Created by the field initializer before the constructor runs, so it can be handed to the
        /// generic manager.
        /// </summary>
        [SerializeField] protected SerializableGraphSceneResourcesDictionary sceneResources = new SerializableGraphSceneResourcesDictionary();

        public GraphSceneResManager()
        {
            _manager = new GraphResManagerGeneric<IGraphSceneResource>(ResourceType.SceneSprite, sceneResources);
        }

        public IGraphSceneResource GetResource(string key)
        { return _manager.GetResource(key); }

        IGraphGroupResource IResManager<IGraphGroupResource>.GetResource(string key)
        { return GetResource(key); }

        IResource IResManager<IResource>.GetResource(string key)
        { return GetResource(key); }

        public bool HasResource(string key, object recipient)
        { return _manager.HasResource(key, recipient); }

        public bool LoadResource(string key, object recipient, bool forceLoad = false, bool showLog = true)
        { return _manager.LoadResource(key, recipient, forceLoad, showLog); }

        public IEnumerator LoadResourceAsync(string key, object recipient, bool forceLoad = false, bool showLog = true)
        { yield return _manager.LoadResourceAsync(key, recipient, forceLoad, showLog); }

        public bool UnLoadResource(string key, object recipient, bool force = false, bool showLog = true)
        { return _manager.UnLoadResource(key, recipient, force, showLog); }

        public bool UnLoadAllResources(object recipient, bool force = false, bool showLog = true)
        { return _manager.UnLoadAllResources(recipient, force, showLog); }

        public ICollection<string> GetKeys()
        { return _manager.GetKeys(); }

        public ICollection<string> GetLoadedKeys()
        { return sceneResources.Keys; }

        public Events.IResourceManagerEvents Events => _manager.Events;

        void OnDestroy()
        {
            // Force ignores reference counts, so every loaded scene group is unloaded and
            // destroyed.
            UnLoadAllResources(null /* we force unloading */, true, true);
        }
    }

}
