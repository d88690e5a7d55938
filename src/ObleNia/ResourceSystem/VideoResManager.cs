/*
 * Loads .ogv videos, stored as .bytes TextAssets, into reference-counted groups kept in `videos`
 * under their composite key. A key naming one resource loads that single file. A bare group key
 * loads every file listed in the group folder's list.txt. Sync and async loads both validate the
 * key against already loaded groups, gather VideoAssets, and then register one new group whose
 * RefCounter starts with the requesting recipient. Later loads of a loaded key only add a
 * reference. Unloads drop references and destroy the group when the last one goes or when forced.
 * `_events` reports progress and each loaded resource.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ObleNia.ResourceSystem.Events;
using ObleNia.ResourceSystem.Internal;
using ObleNia.ResourceSystem.Internal.Video;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    public class VideoResManager : ScriptableObject, IResManager<IVideoResource>, IResManager<IVideoResourceGroup>, IResManager<IResource>
    {
        public const string OgvExtension = ".ogv";
        const string Id2X = "@2x";
        const string Ext2X = "@2x" + OgvExtension;

        /// <summary>
        /// Holds both single-resource entries, whose key includes a resource name, and whole-group
        /// entries keyed by group name.
        /// </summary>
        [SerializeField] protected VideoGroupResources videos = new VideoGroupResources();

        readonly IResourceManagerEvents _events = new ResourceManagerEvents();

        #region IResManager

        /// <summary>
        /// Works only for keys with a resource name. The video is found in its own entry or inside
        /// its loaded parent group. A miss logs an error and returns null.
        /// </summary>
        public IVideoResource GetResource(string key)
        {
            var cKey     = new CompositeKey(key);
            var resource = GetVideoResourceByKey(cKey);
            if (resource != null)
            {
                return resource;
            }

            Debug.LogErrorFormat("VideoResManager: Video \"{0}\" isn't found", key);
            return null;
        }

        IResource IResManager<IResource>.GetResource(string key)
        {
            return GetResource(key);
        }

        /// <summary>
        /// Only bare group keys resolve here. A key with a resource name returns null and logs an
        /// error.
        /// </summary>
        IVideoResourceGroup IResManager<IVideoResourceGroup>.GetResource(string key)
        {
            var cKey          = new CompositeKey(key);
            var resourceGroup = GetVideoResourceGroupByKey(cKey);
            if (resourceGroup != null)
            {
                return resourceGroup;
            }

            Debug.LogErrorFormat("VideoResManager: Video group \"{0}\" isn't found", key);
            return null;
        }

        /// <summary>
        /// True only when an entry exists under the exact full key and this recipient holds a
        /// reference to it. A video reachable only through its parent group gives false.
        /// </summary>
        public bool HasResource(string key, object recipient)
        {
            var cKey          = new CompositeKey(key);
            var resourceGroup = GetInternalResourceGroup(cKey);
            return resourceGroup != null && resourceGroup.Refs.HasReference(recipient);
        }

        /// <summary>
        /// A loaded key is not read again unless forceLoad is set. Instead the recipient gains a
        /// reference and the loaded event fires for the existing resource.
        /// </summary>
        public bool LoadResource(string key, object recipient, bool forceLoad = false, bool showLog = true)
        {
            var cKey = new CompositeKey(key);
            if (!cKey.Valid)
            {
                return false;
            }

            var resource = GetResourceByKey(cKey);
            if (resource != null)
            {
                var resourceGroup = GetInternalResourceGroup(cKey);
                if (forceLoad)
                {
                    // A forced unload always destroys the group, even while other recipients still
                    // reference it. The entry is then removed so InternalLoad can register a fresh
                    // one.
                    if (InternalUnload(resourceGroup, recipient, true))
                    {
                        videos.Remove(cKey.FullKey);
                    }
                }
                else
                {
                    resourceGroup.Refs.AddReference(recipient, key);
                    _events.OnResourceLoaded.Invoke(resource);
                    return true;
                }
            }

            if (!InternalLoad(cKey, recipient))
            {
                return false;
            }

            // InternalLoad reports only success, so the new resource is looked up again to pass it
            // to the event.
            resource = GetResourceByKey(cKey);
            if (resource == null)
            {
                return false;
            }

            _events.OnResourceLoaded.Invoke(resource);
            return true;
        }

        public IEnumerator LoadResourceAsync(string key, object recipient, bool forceLoad = false, bool showLog = true)
        {
            var cKey = new CompositeKey(key);
            if (!cKey.Valid)
            {
                yield break;
            }

            var resource = GetResourceByKey(cKey);
            if (resource != null)
            {
                var resourceGroup = GetInternalResourceGroup(cKey);
                if (forceLoad)
                {
                    if (InternalUnload(resourceGroup, recipient, true))
                    {
                        videos.Remove(cKey.FullKey);
                    }
                }
                else
                {
                    resourceGroup.Refs.AddReference(recipient, key);
                    // Events returns the same `_events` instance. The early path reports full
                    // progress before the loaded event.
                    Events.OnLoadingProgress.Invoke(ResourceType.Video, key, 1f);
                    _events.OnResourceLoaded.Invoke(resource);
                    yield break;
                }
            }

            // InternalLoadAsync runs as a separate coroutine. Its last yielded boolean arrives in
            // ReturnVal after the coroutine finishes.
            var operation = CoroutineStarter.StartCoroutine<bool>(InternalLoadAsync(cKey, recipient));
            yield return operation.Coroutine;

            var result = operation.ReturnVal;
            // Progress 1 is reported whether the load succeeded or not, so listeners see the key
            // finish in both cases.
            _events.OnLoadingProgress.Invoke(ResourceType.Video, cKey.FullKey, 1f);
            if (!result)
            {
                yield break;
            }

            resource = GetResourceByKey(cKey);
            if (resource != null)
            {
                _events.OnResourceLoaded.Invoke(resource);
            }
        }

        public bool UnLoadResource(string key, object recipient, bool force = false, bool showLog = true)
        {
            var cKey          = new CompositeKey(key);
            var resourceGroup = GetInternalResourceGroup(cKey);
            if (resourceGroup != null)
            {
                // If the group survives, because the recipient's reference was only dropped or it
                // had none, the result is true without touching `videos`. If the group is
                // destroyed, the result is whether its entry was removed under the raw key.
                return !InternalUnload(resourceGroup, recipient, force) || videos.Remove(key);
            }

            Debug.LogErrorFormat("VideoResManager: Resource \"{0}\" not exists.", key);
            return false;
        }

        /// <summary>
        /// The result is true if any single unload returned true, not only when all succeeded.
        /// </summary>
        public bool UnLoadAllResources(object recipient, bool force = false, bool showLog = true)
        {
            var allUnloaded = false;

            // The keys are copied because UnLoadResource removes entries from `videos` while the
            // loop runs.
            var keys = new List<string>(videos.Keys);
            foreach (var key in keys)
            {
                allUnloaded |= UnLoadResource(key, recipient, force);
            }

            return allUnloaded;
        }

        /// <summary>
        /// Lists every video key the path provider knows, whether loaded or not. GetLoadedKeys
        /// gives only the loaded ones.
        /// </summary>
        public ICollection<string> GetKeys()
        {
            var resourceKeys = ResPathsProvider.Instance.GetResourcesKeys(ResourceType.Video);
            return resourceKeys;
        }

        public ICollection<string> GetLoadedKeys()
        {
            return videos.Keys;
        }

        public IResourceManagerEvents Events
        {
            get { return _events; }
        }

        #endregion

        /// <summary>
        /// Looks only at the exact full-key entry. A group key yields the group resource and a
        /// named key yields the resource inside that entry.
        /// </summary>
        IResource GetResourceByKey(ICompositeKey key)
        {
            var resourceGroup = GetInternalResourceGroup(key);
            if (resourceGroup == null)
            {
                return null;
            }

            if (!key.HasResourceName)
            {
                return resourceGroup.Resource;
            }

            var resource = resourceGroup.GetResource(key);
            return resource;
        }

        IVideoResource GetVideoResourceByKey(ICompositeKey key)
        {
            if (key == null || !key.HasResourceName)
            {
                return null;
            }

            // findInChilds lets a single video be served from its loaded parent group when it has
            // no entry of its own.
            var resourceGroup = GetInternalResourceGroup(key, true);
            if (resourceGroup == null)
            {
                return null;
            }

            var textureResource = resourceGroup.GetResource(key);
            return textureResource;
        }

        IVideoResourceGroup GetVideoResourceGroupByKey(ICompositeKey key)
        {
            if (key == null || key.HasResourceName)
            {
                return null;
            }

            var resourceGroup     = GetInternalResourceGroup(key);
            var textureboardGroup = resourceGroup == null ? null : resourceGroup.Resource;
            return textureboardGroup;
        }

        VideoResourceGroupInternal GetInternalResourceGroup(ICompositeKey key, bool findInChilds = false)
        {
            if (key == null || !key.Valid)
            {
                return null;
            }

            if (videos.ContainsKey(key.FullKey))
            {
                return videos[key.FullKey];
            }

            // The group-name fallback is tried only after the exact full key misses.
            if (findInChilds && videos.ContainsKey(key.GroupName))
            {
                return videos[key.GroupName];
            }

            return null;
        }

        /// <summary>
        /// DontSave keeps the counter out of any saved asset or scene. The first reference is added
        /// before the group exists, so a new group never starts at zero references.
        /// </summary>
        static RefCounter CreateRefCounter(object recipient, string key)
        {
            var refs = CreateInstance<RefCounter>();
            refs.SetupLog("VideoResManager");
            refs.hideFlags = HideFlags.DontSave;
            refs.AddReference(recipient, key);
            return refs;
        }

        /// <summary>
        /// Stops the same video from being held by two entries. A named key fails while its whole
        /// group is loaded. A group key fails while any "group&lt;delimiter&gt;…" single entry is
        /// loaded.
        /// </summary>
        bool ValidateGroup(ICompositeKey key)
        {
            if (key.HasResourceName && videos.ContainsKey(key.GroupName))
            {
                Debug.LogErrorFormat("VideoResManager: Can't create a new group \"{0}\". Video group \"{1}\" exists.",
                    key.FullKey, key.GroupName);
                return false;
            }

            if (!key.HasResourceName)
            {
                var groupNameTemplate = key.GroupName + CompositeKey.delimiter;
                foreach (var kv in videos.Keys)
                {
                    if (kv.StartsWith(groupNameTemplate))
                    {
                        Debug.LogErrorFormat(
                            "VideoResManager: Can't create a new group \"{0}\". Video group \"{1}\" exists.", key.FullKey,
                            kv);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The final yielded value is the boolean result, read by the caller through ReturnVal.
        /// Progress climbs to 0.9 while files are read.
        /// </summary>
        IEnumerator InternalLoadAsync(ICompositeKey key, object recipient)
        {
            if (!ValidateGroup(key))
            {
                yield return false;
                yield break;
            }

            var path = ResPathsProvider.Instance.GetResourcePath(ResourceType.Video, key.GroupName, true);
            if (path == null)
            {
                yield return false;
                yield break;
            }

            var videoResources = new List<VideoAsset>(1);

            var startTime = Time.realtimeSinceStartup;

            if (key.HasResourceName)
            {
                // Only this one file is read, named resource name plus ".ogv", with no @2x
                // substitution.
                yield return LoadVideoAssetAsync(path, key.ResourceName + OgvExtension, videoResources);
                _events.OnLoadingProgress.Invoke(ResourceType.Video, key.FullKey, .9f);
            }
            else
            {
                var listFilePath = path + "list.txt";

                var request = ResourceHelper.ReadStringAsync(listFilePath);
                yield return request.Coroutine;

                var lines = request.ReturnVal;
                if (lines == null)
                {
                    yield return false;
                    yield break;
                }

                // @2x files are considered only when the graphics profile has 2 pixels per unit.
                // Otherwise every @2x line is ignored.
                var support2XResources = AppGlobal.GraphResProfile.Ppu == 2;

                var finalResources = new HashSet<string>();
                foreach (var resourceNameRaw in lines)
                {
                    var resourceName = resourceNameRaw.ToLower();
                    if (resourceName.EndsWith(Ext2X))
                    {
                        if (support2XResources)
                        {
                            finalResources.Remove(resourceName.Replace(Id2X, string.Empty));
                            finalResources.Add(resourceName);
                        }
                    }
                    else if (!support2XResources || !finalResources.Contains(resourceName.Replace(OgvExtension, Ext2X)))
                    {
                        finalResources.Add(resourceName);
                    }
                }

                var progress      = 0f;
                // Progress is spread evenly over the files. For example, 3 files add 0.3 each, up
                // to 0.9. An empty set never runs the loop, and then fails the empty-result check
                // below.
                var progressDelta = .9f / finalResources.Count;
                foreach (var line in finalResources)
                {
                    yield return LoadVideoAssetAsync(path, line, videoResources);
                    progress += progressDelta;
                    _events.OnLoadingProgress.Invoke(ResourceType.Video, key.FullKey, progress);
                }
            }

            // Files that failed to load were already skipped one by one in AddAssetToResult. The
            // load fails only when none loaded.
            if (videoResources.Count == 0)
            {
                Debug.LogErrorFormat("VideoResManager: Can't load resource by key \"{0}\"", key.FullKey);
                yield return false;
                yield break;
            }

            // A load of the same key may have finished meanwhile; reuse its group.
            var existingGroup = GetInternalResourceGroup(key);
            if (existingGroup != null)
            {
                existingGroup.Refs.AddReference(recipient, key.FullKey);
                yield return true;
                yield break;
            }

            // The group is created only after all reads finish, so a half-loaded group is never
            // visible in `videos`.
            yield return AddResourcesToGroup(key, true, startTime, recipient, videoResources);
        }

        bool InternalLoad(ICompositeKey key, object recipient)
        {
            if (!ValidateGroup(key))
            {
                return false;
            }

            var path = ResPathsProvider.Instance.GetResourcePath(ResourceType.Video, key.GroupName, true);
            if (path == null)
            {
                return false;
            }

            var videoResources = new List<VideoAsset>(1);

            var startTime = Time.realtimeSinceStartup;

            if (key.HasResourceName)
            {
                LoadVideoAsset(path, key.ResourceName + OgvExtension, videoResources);
            }
            else
            {
                var listFilePath = path + "list.txt";
                // The listed names are loaded exactly as read, without the lowercasing and @2x
                // selection the async path applies.
                var lines        = ResourceHelper.ReadStringsList(listFilePath, true);

                if (lines == null)
                {
                    return false;
                }

                foreach (var line in lines)
                {
                    LoadVideoAsset(path, line, videoResources);
                }
            }

            if (videoResources.Count == 0)
            {
                Debug.LogErrorFormat("VideoResManager: Can't load resource by key \"{0}\"", key.FullKey);
                return false;
            }

            return AddResourcesToGroup(key, false, startTime, recipient, videoResources);
        }

        VideoResourceGroupInternal CreateGroup(ICompositeKey key, bool asyncMode, float startTime, object recipient)
        {
            var groupInternal = CreateInstance<VideoResourceGroupInternal>();
            if (groupInternal == null)
            {
                Debug.LogErrorFormat("VideoResManager: Can't create video group \"{0}\"", key.FullKey);
                return null;
            }

            var refs = CreateRefCounter(recipient, key.FullKey);
            // asyncMode and startTime are passed on to the group together with the recipient's
            // counter. The group is then registered under the full key.
            groupInternal.Init(key, asyncMode, startTime, refs);
            videos.Add(key.FullKey, groupInternal);

            return groupInternal;
        }

        bool AddResourcesToGroup(ICompositeKey key,
                                        bool asyncMode,
                                        float startTime,
                                        object recipient,
                                        IList<VideoAsset> videoResources)
        {
            var resourceGroup = CreateGroup(key, asyncMode, startTime, recipient);
            if (resourceGroup == null)
            {
                return false;
            }

            foreach (var videoResource in videoResources)
            {
                // Every gathered asset goes into the one new group, carrying the same asyncMode
                // flag.
                resourceGroup.AddResource(videoResource, asyncMode);
            }

            return true;
        }

        static void LoadVideoAsset(string basePath, string videoAssetName, IList<VideoAsset> result)
        {
            // Each video is stored as a TextAsset with ".bytes" appended. For example, "intro.ogv"
            // is read from basePath + "intro.ogv.bytes".
            var resourcePath = basePath + videoAssetName + ".bytes";
            var startTime = Time.realtimeSinceStartup;
            var resource  = AssetBundlesManager.Instance.Load<TextAsset>(resourcePath);

            AddAssetToResult(videoAssetName, videoAssetName, resource, startTime, result);
        }

        static IEnumerator LoadVideoAssetAsync(string basePath, string videoAssetName, IList<VideoAsset> result)
        {
            var resourcePath = basePath + videoAssetName + ".bytes";
            var startTime    = Time.realtimeSinceStartup;
            var operation    = CoroutineStarter.StartCoroutine<TextAsset>(AssetBundlesManager.Instance.LoadAsync<TextAsset>(resourcePath));
            yield return operation.Coroutine;
            // The async path passes the full asset path as the name shown in the error log. The
            // sync path passes the file name.
            AddAssetToResult(resourcePath, videoAssetName, operation.ReturnVal, startTime, result);
        }

        static void AddAssetToResult(string videoFile, string videoAssetName, TextAsset asset,
                                     float startTime, IList<VideoAsset> result)
        {
            if (asset == null)
            {
                Debug.LogErrorFormat("VideoResManager: Can't load asset \"{0}\"", videoFile);
                return;
            }

            result.Add(new VideoAsset
            {
                Key              = videoAssetName.Replace(OgvExtension, string.Empty).Replace(Id2X, string.Empty),
                Asset            = asset,
                StartLoadingTime = startTime,
                EndLoadingTime   = Time.realtimeSinceStartup
            });
        }

        /// <summary>
        /// Returns true only when the group was destroyed. The caller must then remove its entry
        /// from `videos`. Without force, the group is destroyed only after the recipient's
        /// reference is removed and the count reaches zero.
        /// </summary>
        bool InternalUnload(VideoResourceGroupInternal group, object recipient, bool force = false)
        {
            if (force || group.Refs.RemoveReference(recipient))
            {
                if (force || group.Refs.Count == 0)
                {
                    group.Unload();
                    ResourceHelper.Destroy(group);
                    return true;
                }
            }

            return false;
        }

        void OnDestroy()
        {
            // A forced unload with a null recipient destroys every group regardless of its
            // references.
            UnLoadAllResources(null, true);
        }
    }
}
