/*
 * Holds reference-counted graph resources of one ResourceType in a dictionary it gets from its
 * owner, and it reads and writes that dictionary in place. A load builds a new
 * GraphResourceInternal from the path provider. It then attaches the recipient to an entry already
 * present, or registers the new instance and loads it with the requested or global profile and the
 * current language. Unloading drops a recipient's reference, and it destroys the entry once no
 * references remain or when forced. The async path registers the entry before loading, so requests
 * made meanwhile join it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using ObleNia.ResourceSystem.Events;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    public class GraphResManagerGeneric<TResource>: IResManager<TResource>
        where TResource: IResource
    {
        private readonly ResourceType _resourceType;
        /// <summary>
        /// The same dictionary object the owning manager serializes, so changes here show up in the
        /// owner's GetLoadedKeys.
        /// </summary>
        protected SerializableDictionary<string, GraphResourceInternal> graphResources;
        private readonly string _loggerResmName;
        private readonly IResourceManagerEvents _events = new ResourceManagerEvents();

        public GraphResManagerGeneric(ResourceType resourceType,
            SerializableDictionary<string, GraphResourceInternal> resourceMap)
        {
            _resourceType = resourceType;
            graphResources = resourceMap;
            // Worked out once from TResource, so every log line from this instance has the same
            // prefix.
            _loggerResmName = GetLogPrefix();
        }

        /// <summary>
        /// When null, each load uses AppGlobal.GraphResProfile instead.
        /// </summary>
        public GraphProfile RequestedGraphProfile { get; set; }

        public TResource GetResource(string key)
        {
            if (HasKey(key))
            {
                // The cast goes through object because the stored resource's type has no
                // compile-time link to TResource. A missing key logs an error and gives
                // default(TResource).
                return (TResource)(object)graphResources[key].Resource;
            }
            Debug.LogErrorFormat("{0}: Resource \"{1}\" isn't found", _loggerResmName, key);
            return default(TResource);
        }
        public bool HasResource(string key, object recipient)
        {
            // A null recipient only checks that the key is loaded. Otherwise that recipient must
            // hold a reference.
            return HasKey(key)
                   && (null == recipient || graphResources[key].Refs.HasReference(recipient));
        }
        public bool LoadResource(string key, object recipient, bool forceLoad = false, bool showLog = true)
        {
            // Builds a new instance on every call. If the key is already loaded,
            // InternalLoadGraphResource destroys it again.
            var resInstance = CreateResourceInstance(key, _resourceType, showLog);
            if (null == resInstance) { return false; }

            if (!InternalLoadGraphResource(resInstance, forceLoad, showLog, recipient)) return false;
            // Raises the event with the stored entry's resource, since the instance built above
            // may already be destroyed.
            Events.OnResourceLoaded.Invoke((IResource) graphResources[key].Resource);
            return true;
        }
        public IEnumerator LoadResourceAsync(string key, object recipient, bool forceLoad = false, bool showLog = true)
        {
            var resource = CreateResourceInstance(key, _resourceType, showLog);
            if (null == resource) yield break;
            yield return InternalLoadGraphResourceAsync(resource, forceLoad, showLog, recipient);
            // A failed load removes the entry, and a load still running fires its own events, so
            // neither fires here.
            if (!HasKey(key) || !graphResources[key].Resource.Loaded) yield break;
            Events.OnLoadingProgress.Invoke(_resourceType, key, 1f);
            Events.OnResourceLoaded.Invoke((IResource)graphResources[key].Resource);
        }
        public bool UnLoadResource(string key, object recipient, bool force = false, bool showLog = true)
        {
            if (HasKey(key))
            {
                var res = graphResources[key];
                // Clears a key whose value is null and counts that as a successful unload.
                if (null == res)
                {
                    Debug.LogWarningFormat("{0}: Resource \"{1}\" was deleted during unload.", _loggerResmName, key);
                    graphResources.Remove(key);
                    return true;
                }
      
                // Without force, a recipient that holds no reference makes the call fail and the
                // entry stays. Example: A and B hold it; A unloads, one reference remains and the
                // entry stays; B unloads, the count reaches 0 and the entry is destroyed.
                if (!force)
                { if (!res.Refs.RemoveReference(recipient, key)) return false; }

                if (force || res.Refs.Count == 0)
                {
                    // Teardown order: unload the content, then destroy the resource, its counter
                    // and the wrapper, and only then remove the key.
                    res.Resource.Unload();
                    ResourceHelper.Destroy(res.Resource);
                    ResourceHelper.Destroy(res.Refs);
                    ResourceHelper.Destroy(res);
                    graphResources.Remove(key);
                    if (showLog){ Debug.LogFormat("{0}: Sprites group '{1}' was unloaded.", _loggerResmName, key); }                    
                }
                return true;
            }

            if (showLog){ Debug.LogWarningFormat("{0}: Can't unload sprites group '{1}'. Sprites group is not loaded!", _loggerResmName, key); }            
            
            return false;
        }
        public bool UnLoadAllResources(object recipient, bool force = false, bool showLog = true)
        {
            // The keys are copied first because each unload removes entries from the dictionary
            // while this loop runs.
            var keysToRemove = new string[graphResources.Count];
            graphResources.Keys.CopyTo(keysToRemove, 0);
            foreach (var key in keysToRemove)
            {
                ((IResManager<TResource>) this).UnLoadResource(key, recipient, force, showLog);
            }
            // Reports whether any keys existed, not whether each unload succeeded.
            return keysToRemove.Length > 0;
        }
        public ICollection<string> GetKeys()
        { return ResPathsProvider.Instance.GetResourcesKeys(_resourceType); }
        
        public ICollection<string> GetLoadedKeys()
        { return graphResources.Keys; }

        public IResourceManagerEvents Events => _events;

        #region Private impl

        bool InternalLoadGraphResource(GraphResourceInternal resource, bool forceLoad, bool showLog, object recipient)
        {
            if (HasKey(resource.Resource.Key))
            {
                // A forced reload first unloads the existing entry completely, so the fresh
                // instance below replaces it.
                if (forceLoad) ((IResManager<TResource>) this).UnLoadResource(resource.Resource.Key, true, true, true);
                else
                {
                    // The recipient joins the existing entry, and the new duplicate instance and
                    // its parts are destroyed.
                    graphResources[resource.Resource.Key].Refs.AddReference(recipient, resource.Resource.Key);
                    ResourceHelper.Destroy(resource.Resource);
                    ResourceHelper.Destroy(resource.Refs);
                    ResourceHelper.Destroy(resource);
                    return true;
                }
            }

            // The recipient is registered before loading, so the forced unload on failure can
            // remove the entry.
            resource.Refs.AddReference(recipient, resource.Resource.Key);
            // Add throws on a duplicate key. Here the key has just been checked as absent or
            // unloaded.
            graphResources.Add(resource.Resource.Key, resource);

            var reqProfile = RequestedGraphProfile ?? AppGlobal.GraphResProfile;
            var reqLangCode = AppGlobal.LangCode;
            resource.Resource.Load(reqLangCode, reqProfile);
            if (!resource.Resource.Loaded)
            {
                ((IResManager<TResource>) this).UnLoadResource(resource.Resource.Key, recipient, true, false);
                return false;
            }
            if (showLog) GraphResManagerUtils.LoadEndLog(resource.Resource, _loggerResmName);
            return true;
        }

        IEnumerator InternalLoadGraphResourceAsync(GraphResourceInternal resource, bool forceLoad, bool showLog, object recipient)
        {
            if (HasKey(resource.Resource.Key))
            {
                if (forceLoad) ((IResManager<TResource>) this).UnLoadResource(resource.Resource.Key, true, true, true);
                else
                {
                    // This branch also covers a load that is still running, because that entry was
                    // stored before its first yield.
                    graphResources[resource.Resource.Key].Refs.AddReference(recipient, resource.Resource.Key);
                    // Joining callers get a progress of 1 at once, because the shared entry raises
                    // its own events.
                    Events.OnLoadingProgress.Invoke(resource.Resource.Type, resource.Resource.Key, 1f);
                    ResourceHelper.Destroy(resource.Resource);
                    ResourceHelper.Destroy(resource.Refs);
                    ResourceHelper.Destroy(resource);
                    yield break;
                }
            }

            // Check that resource still loading and skip if it's so
            if (HasKey(resource.Resource.Key))
            {
                Debug.LogFormat("{0}: Resource '{1}' is still loading...", _loggerResmName, resource.Resource.Key);
                yield break;
            }

            resource.Refs.AddReference(recipient, resource.Resource.Key);
            // Stored before the first yield, so requests that arrive during the load find the key
            // and join it.
            graphResources[resource.Resource.Key] = resource;

            var reqProfile = RequestedGraphProfile ?? AppGlobal.GraphResProfile;
            var reqLangCode = AppGlobal.LangCode;
            // Progress is reported through this manager's Events while the resource loads.
            yield return resource.Resource.LoadAsync(reqLangCode, reqProfile, Events);
            // Failure is only reported by removal; the caller checks the key before its loaded event.
            if (!resource.Resource.Loaded)
            {
                ((IResManager<TResource>) this).UnLoadResource(resource.Resource.Key, recipient, true, false);
            }
            // LoadEndLog itself skips resources that aren't loaded, so a failed load prints
            // nothing here.
            if (showLog) GraphResManagerUtils.LoadEndLog(resource.Resource, _loggerResmName);
        }

        [ContractAnnotation("null => false; notnull => true")]
        private bool HasKey(string key)
        {
            return graphResources.ContainsKey(key);
        }
        private GraphResourceInternal CreateResourceInstance(string key, ResourceType resourceType, bool showLog)
        {
            // A key with no base path is rejected before any ScriptableObject is created.
            var basePath = ResPathsProvider.Instance.GetResourcePath(resourceType, key, showLog);
            if (string.IsNullOrEmpty(basePath))
            {
                if (showLog)
                {
                    Debug.LogErrorFormat("{0}: Can't load resource '{1}' because base path for it's not found!", _loggerResmName, key);
                }
                return null;
            }
            
            // ScriptableObjects must be created through CreateInstance, not with new.
            var resInstance = ScriptableObject.CreateInstance<GraphResourceInternal>();
            resInstance.Init(key, basePath, resourceType, _loggerResmName);
            return resInstance;
        }

        private static string GetLogPrefix()
        {
            // Each TResource other than the four listed gets a null prefix, which the format calls
            // print as empty text.
            var resType = typeof(TResource);
            if (resType == typeof(IGraphAnimResource))
                return "GraphAnimResManager";
            if (resType == typeof(IGraphSceneResource))
                return "GraphSceneResManager";
            if (resType == typeof(IGraphUiResource))
                return "GraphUiResManager";
            if (resType == typeof(IGraphParticleSystemResource))
                return "GraphParticleSystemManager";
            return null;
        }

        void OnDestroy()
        {
            ((IResManager<TResource>) this).UnLoadAllResources(null, true, true);
        }

        #endregion
    }
}
