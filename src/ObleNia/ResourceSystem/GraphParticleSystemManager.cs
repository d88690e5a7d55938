/*
 * Loads and unloads particle-sprite resource groups by key, with one reference per recipient, by
 * passing every call on to a generic graph manager. That manager gets this object's serialized
 * dictionary, so entries it adds or removes are the same ones GetLoadedKeys returns. The
 * constructor also fixes the graphics profile used for particles before any load runs. Destroying
 * the object force-unloads every entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    public class GraphParticleSystemManager : ScriptableObject, IResManager<IGraphParticleSystemResource>, IResManager<IGraphGroupResource>, IResManager<IResource>
    {
        public const string DefaultGroupName = "Particles";

        /// <summary>
        /// Keys are compared with OrdinalIgnoreCase, so "Fire" and "fire" name the same loaded
        /// entry.
        /// </summary>
        [Serializable]
        public class SerializableGraphSceneResourcesDictionary : SerializableDictionary<string, GraphResourceInternal>
        { public SerializableGraphSceneResourcesDictionary() : base(StringComparer.OrdinalIgnoreCase) { } }

        private readonly GraphResManagerGeneric<IGraphParticleSystemResource> _manager;

        /// <summary>
        /// The field initializer runs before the constructor body, so this dictionary already
        /// exists when it is handed to the generic manager.
        /// </summary>
        [SerializeField] protected SerializableGraphSceneResourcesDictionary sceneResources = new SerializableGraphSceneResourcesDictionary();

        public GraphParticleSystemManager()
        {
            _manager = new GraphResManagerGeneric<IGraphParticleSystemResource>(ResourceType.ParticleSprite, sceneResources);
            // Runs once at construction, so each load asks for the selected profile and not for
            // AppGlobal.GraphResProfile.
            SelectGraphProfile();
        }

        public IGraphParticleSystemResource GetResource(string key)
        { return _manager.GetResource(key); }

        IGraphGroupResource IResManager<IGraphGroupResource>.GetResource(string key)
        { return GetResource(key); }

        IResource IResManager<IResource>.GetResource(string key)
        { return GetResource(key); }

        public bool HasResource(string key, object recipient)
        { return _manager.HasResource(key, recipient); }

        public bool LoadResource(string key, object recipient, bool forceLoad = false,
            bool showLog = true)
        { return _manager.LoadResource(key, recipient, forceLoad, showLog); }

        public IEnumerator LoadResourceAsync(string key, object recipient, bool forceLoad = false, bool showLog = true)
        { yield return _manager.LoadResourceAsync(key, recipient, forceLoad, showLog); }

        public bool UnLoadResource(string key, object recipient, bool force = false,
            bool showLog = true)
        { return _manager.UnLoadResource(key, recipient, force, showLog); }

        public bool UnLoadAllResources(object recipient, bool force = false, bool showLog = true)
        { return _manager.UnLoadAllResources(recipient, force, showLog); }

        public ICollection<string> GetKeys()
        { return _manager.GetKeys(); }

        public ICollection<string> GetLoadedKeys()
        { return sceneResources.Keys; }

        public Events.IResourceManagerEvents Events => _manager.Events;

        private void SelectGraphProfile()
        {
            // A profile that is already set is kept.
            if (null != _manager.RequestedGraphProfile) return;
            
            // Picks the first profile in list order whose Ppu is strictly below 2. A profile with
            // Ppu 1 qualifies and one with Ppu 2 does not.
            var reqRes = 2f;
            foreach (var profile in GraphProfilesConsts.ProfilesList)
            {
                if (profile.Ppu < reqRes)
                {
                    _manager.RequestedGraphProfile = profile;
                    break;
                }
            }
            // If no profile qualifies, the property stays null and loads fall back to
            // AppGlobal.GraphResProfile.
            if (null == _manager.RequestedGraphProfile)
                Debug.LogErrorFormat("GraphParticleSystemManager: Can't found profile \"1x\" for particles.");
        }

        void OnDestroy()
        {
            // With force set, the null recipient does not matter: every entry is unloaded and
            // destroyed whatever references it holds.
            UnLoadAllResources(null /* we force unloading */, true, true);
        }
    }
}
