/*
 * Keeps reference-counted single sprites, each stored under the full composite key of a group and
 * a sprite name, without the generic manager. A load builds a SpriteResourceInternal, finds the
 * base path by group name and attaches the recipient. If the key is already present it keeps the
 * existing entry, otherwise it stores the new one and loads it with the global profile and
 * language. Unloading drops references one recipient at a time and destroys an entry when none
 * remain or when forced. UnLoadResourceByGroup frees all of a recipient's sprites in one group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using ObleNia.ResourceSystem.Events;
using ObleNia.ResourceSystem.Internal;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    public class GraphSpriteResManager : ScriptableObject, IGraphSpriteResManager, IResManager<IGraphResource>, IResManager<IResource>, IResManager<IGraphSpriteResource>
    {

        private static string _loggerResmName = "GraphSpriteResManager";

        [Serializable]
        public class SerializableSpriteResourceDictionary : SerializableDictionary<string, SpriteResourceInternal>
        { public SerializableSpriteResourceDictionary() : base(StringComparer.OrdinalIgnoreCase) { } }

        /// <summary>
        /// Case-insensitive keys, so the lowercased full keys from CreateResourceInstance still
        /// match the caller's casing.
        /// </summary>
        [SerializeField] protected SerializableSpriteResourceDictionary spriteResources = new SerializableSpriteResourceDictionary();

        private readonly IResourceManagerEvents _events = new ResourceManagerEvents();

        #region IResManager

        [ContractAnnotation("null => false; notnull => true")]
        private bool HasKey(string key)
        {
            return spriteResources.ContainsKey(key);
        }

        public IGraphSpriteResource GetResource(string key)
        {
            if (HasKey(key))
            {
                return spriteResources[key].Resource;
            }
            Debug.LogErrorFormat("{0}: Can't get resource \"{1}\" because it's not found!", _loggerResmName, key);
            return null;
        }
        IGraphResource IResManager<IGraphResource>.GetResource(string key) { return GetResource(key); }
        IResource IResManager<IResource>.GetResource(string key) { return GetResource(key); }

        public bool HasResource(string key, object recipient)
        {
            var ckey = new CompositeKey(key);
            // A key that does not parse as a valid composite key counts as not loaded.
            if (!ckey.Valid) return false;
            return spriteResources.ContainsKey(key) 
                && spriteResources[key].Refs.HasReference(recipient);
        }

        private SpriteResourceInternal CreateResourceInstance(string key, bool showLog)
        {
            // The key is lowercased before parsing, so the instance and the stored entry use the
            // lowercase full key.
            var ckey = new CompositeKey(key.ToLower());
            // The base path is found by group name only, so every sprite in a group shares one
            // path.
            var basePath = ResPathsProvider.Instance.GetResourcePath(ResourceType.Sprite, ckey.GroupName, false);
            if (string.IsNullOrEmpty(basePath))
            {
                if (showLog)
                {
                    Debug.LogErrorFormat("{0}: Can't load resource '{1}' because base path for it's not found!", _loggerResmName, ckey);
                }
                return null;
            }
            
            var resInstance = ScriptableObject.CreateInstance<SpriteResourceInternal>();
            // Init takes the parsed key, so FullKey is what later calls use for lookups.
            resInstance.Init(ckey, basePath, _loggerResmName);
            return resInstance;
        }

        public IEnumerator LoadResourceAsync(string key, object recipient, bool forceLoad = false, bool showLog = true)
        {
            var resource = CreateResourceInstance(key, showLog);
            if (null == resource) yield break;
            yield return InternalLoadSpriteResourceAsync(resource, forceLoad, showLog, recipient);
            // A failed load removes the entry, and a load still running fires its own events, so
            // neither fires here; otherwise they carry the stored resource.
            if (!HasKey(resource.Resource.FullKey)) yield break;
            // Uses the stored entry, since the recipient may have joined an entry that was already
            // loaded and not this new instance.
            resource = spriteResources[resource.Resource.FullKey];
            if (!resource.Resource.Loaded) yield break;
            // The progress event carries the key as the caller passed it, while the loaded event
            // carries the stored resource.
            _events.OnLoadingProgress.Invoke(resource.Resource.Type, key, 1f);
            _events.OnResourceLoaded.Invoke((IResource)resource.Resource);
        }
        
        private bool InternalLoadSpriteResource(SpriteResourceInternal resource, bool forceLoad, bool showLog, object recipient)
        {
            if (HasKey(resource.Resource.FullKey))
            {
                if (forceLoad)
                {
                    // A forced reload first removes the existing entry completely, so the new
                    // instance takes its place.
                    UnLoadResource(resource.Resource.FullKey, true, true, true);
                }
                else
                {
                    // The recipient joins the existing entry and the call reports success with the
                    // stored entry left as it is.
                    spriteResources[resource.Resource.FullKey].Refs.AddReference(recipient, resource.Resource.FullKey);
                    return true;
                }
            }

            resource.Refs.AddReference(recipient, resource.Resource.FullKey);
            // Add throws on a duplicate key. The key was just checked as absent or force-unloaded.
            spriteResources.Add(resource.Resource.FullKey, resource);

            // Always the global profile; this manager has no profile of its own.
            var reqProfile = AppGlobal.GraphResProfile;
            var reqLangCode = AppGlobal.LangCode;
            resource.Resource.Load(reqLangCode, reqProfile);
            if (!resource.Resource.Loaded)
            {
                ((IResManager<IGraphSpriteResource>) this).UnLoadResource(resource.Resource.FullKey, recipient, true, false);
                return false;
            }
            if (showLog) GraphResManagerUtils.LoadEndLog(resource.Resource, _loggerResmName);
            return true;
        }
        public bool LoadResource(string key, object recipient, bool forceLoad = false, bool showLog = true)
        {
            var resInstance = CreateResourceInstance(key, showLog);
            if (null == resInstance) { return false; }

            if (!InternalLoadSpriteResource(resInstance, forceLoad, showLog, recipient)) return false;
            // The event carries the stored entry's resource, which is looked up by the new
            // instance's FullKey.
            _events.OnResourceLoaded.Invoke((IResource)spriteResources[resInstance.Resource.FullKey].Resource);
            return true;
        }

        private IEnumerator InternalLoadSpriteResourceAsync(SpriteResourceInternal resource, bool forceLoad, bool showLog, object recipient)
        {
            if (HasKey(resource.Resource.FullKey))
            {
                if (forceLoad)
                {
                    UnLoadResource(resource.Resource.FullKey, true, true, true);
                }
                else
                {
                    spriteResources[resource.Resource.FullKey].Refs.AddReference(recipient, resource.Resource.FullKey);
                    // Joining callers get a progress of 1 at once, while the shared entry's own
                    // load raises its events.
                    _events.OnLoadingProgress.Invoke(resource.Resource.Type, resource.Resource.FullKey, 1f);
                    yield break;
                }
            }

            // Check that resource still loading and skip if it's so
            if (HasKey(resource.Resource.FullKey))
            {
                Debug.LogFormat("{0}: Resource '{1}' is still loading...", _loggerResmName, resource.Resource.FullKey);
                yield break;
            }

            resource.Refs.AddReference(recipient, resource.Resource.FullKey);
            // Stored before the first yield, so requests made during the load join this entry.
            spriteResources[resource.Resource.FullKey] = resource;

            var reqProfile = AppGlobal.GraphResProfile;
            var reqLangCode = AppGlobal.LangCode;
            yield return resource.Resource.LoadAsync(reqLangCode, reqProfile, _events);
            if (!resource.Resource.Loaded)
            {
                ((IResManager<IGraphSpriteResource>) this).UnLoadResource(resource.Resource.FullKey, recipient, true, false);
            }
        }

        public bool UnLoadResourceByGroup(string group, object recipient, bool force = false, bool showLog = true)
        {
            // A group name must not contain the composite delimiter, or it would match partway
            // into a full key.
            if (group.IndexOf(CompositeKey.delimiter) != -1)
            {
                if (showLog)
                {
                    Debug.LogWarningFormat("{0}: Sprite group name '{1}' is wrong!", _loggerResmName, group);
                }
                return false;
            }
            var keysToRemove = new List<string>();
            // Keys are collected first because unloading removes entries during this loop.
            foreach (var key in spriteResources.Keys)
            {
                // Matching on group plus delimiter means group "ui" matches "ui" + delimiter +
                // "button" but not "uikit" + delimiter + "x". Only keys the recipient references
                // are taken.
                if (key.StartsWith(group + CompositeKey.delimiter, StringComparison.OrdinalIgnoreCase) && HasResource(key, recipient))
                {
                    keysToRemove.Add(key);
                }
            }

            var res = false;

            if (keysToRemove.Count == 0)
            {
                if (showLog)
                {
                    Debug.LogWarningFormat("{0}: Can't unload sprite group '{1}'. Sprite group is not loaded!", _loggerResmName, group);
                }
                return false;
            }

            foreach (var key in keysToRemove)
            {
                // True when at least one sprite in the group unloaded.
                res |= UnLoadResourceInternal(key, recipient, force, showLog);
            }

            return res;
        }
        public bool UnLoadResource(string key, object recipient, bool force = false, bool showLog = true)
        {
            return UnLoadResourceInternal(key, recipient, force, showLog);
        }
        private bool UnLoadResourceInternal(string key, object recipient, bool force, bool showLog)
        {
            if (HasKey(key))
            {
                var res = spriteResources[key];
                // A key whose value is null is removed and counted as unloaded.
                if (null == res)
                {
                    Debug.LogWarningFormat("{0}: Resource \"{1}\" was deleted during unload.", _loggerResmName, key);
                    spriteResources.Remove(key);
                    return true;
                }
      
                // Without force, a recipient holding no reference makes the call fail and the
                // entry stays.
                if (!force)
                { if (!res.Refs.RemoveReference(recipient, key)) return false; }

                // When the last reference is removed, or with force, the content is unloaded and
                // the resource, its counter and the wrapper are destroyed before the key is
                // removed.
                if (force || res.Refs.Count == 0)
                {
                    res.Resource.Unload();
                    ResourceHelper.Destroy(res.Resource);
                    ResourceHelper.Destroy(res.Refs);
                    ResourceHelper.Destroy(res);
                    spriteResources.Remove(key);
                }
                return true;
            }
            return false;
        }
        public bool UnLoadAllResources(object recipient, bool force = false, bool showLog = true)
        {
            // The keys are copied first because each unload removes entries while the loop runs.
            var keysToRemove = new string[spriteResources.Count];
            spriteResources.Keys.CopyTo(keysToRemove, 0);
            foreach (var key in keysToRemove)
            {
                ((IResManager<IGraphSpriteResource>) this).UnLoadResource(key, recipient, force, showLog);
            }
            // True if any entries existed, whatever each unload returned.
            return keysToRemove.Length > 0;
        }
        public ICollection<string> GetKeys()
        { return ResPathsProvider.Instance.GetResourcesKeys(ResourceType.SceneSprite); }

        public ICollection<string> GetLoadedKeys()
        { return spriteResources.Keys; }

        public IResourceManagerEvents Events => _events;

        void OnDestroy()
        {
            // Force ignores reference counts, so every loaded sprite is unloaded and destroyed.
            UnLoadAllResources(null /* we force unloading */, true, true);
        }

        #endregion
    }
}
