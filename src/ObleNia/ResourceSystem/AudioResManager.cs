/*
 * Loads Ogg audio clips from asset bundles and keeps them in reference-counted groups. A key
 * either names one clip or a whole group whose clip names are listed in the group's audiolist.txt.
 * Both the synchronous and the coroutine loader first reuse a group that is already cached.
 * Otherwise they validate the key against existing groups, resolve the group path, load each clip
 * and wrap the results in a new group registered under the full key. Unloading removes a
 * recipient's reference and destroys the group once none remain, or at once when forced.
 */
using System.Collections;
using System.Collections.Generic;
using ObleNia.ResourceSystem.Events;
using ObleNia.ResourceSystem.Internal;
using ObleNia.ResourceSystem.Internal.Audio;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    /// <summary>
    /// Аудио-ресурсы.
    /// </summary>
    public class AudioResManager : ScriptableObject, IResManager<IAudioResource>, IResManager<IAudioResourceGroup>, IResManager<IResource>
    {
        #region Members

        /// <summary>
        /// Appended to every clip name when building the bundle path, so list entries and resource
        /// names carry no extension; e.g. path "audio/ui/" plus "click" becomes
        /// "audio/ui/click.ogg".
        /// </summary>
        public const string OggExtension = ".ogg";

        /// <summary>
        /// Cache of loaded groups keyed by CompositeKey.FullKey, ignoring case. An entry is either
        /// a whole group (key without a resource name) or a group holding one clip (key with a
        /// resource name); ValidateGroup stops both kinds coexisting for the same group.
        /// </summary>
        protected readonly Dictionary<string, AudioResourceGroupInternal> audio = new Dictionary<string, AudioResourceGroupInternal>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The Events property returns this same instance, so subscribers and the internal Invoke
        /// calls share one event hub.
        /// </summary>
        private readonly IResourceManagerEvents _events = new ResourceManagerEvents();

        #endregion


        #region Interface region

        /// <inheritdoc/>
        public IAudioResource GetResource(string key)
        {
            var cKey = new CompositeKey(key);
            // The parent-group fallback in GetAudioResourceByKey finds a clip whether it was
            // loaded alone or as part of its whole group.
            var res = GetAudioResourceByKey(cKey);
            if (res != null)
            {
                return res;
            }

            // A miss is logged and returns null instead of throwing, so callers must check the
            // result.
            Debug.LogErrorFormat("AudioResManager: Audio \"{0}\" isn't found", key);
            return null;
        }
        IResource IResManager<IResource>.GetResource(string key)
        {
            return GetResource(key);
        }
        IAudioResourceGroup IResManager<IAudioResourceGroup>.GetResource(string key)
        {
            var cKey = new CompositeKey(key);
            // Only keys without a resource name are accepted here; a key naming a single clip
            // yields null and this error even if that clip is loaded.
            var res = GetAudioResourceGroupByKey(cKey);
            if (res != null)
            {
                return res;
            }

            Debug.LogErrorFormat("AudioResManager: Audio group \"{0}\" isn't found", key);
            return null;
        }

        /// <inheritdoc/>
        public bool HasResource(string key, object recipient)
        {
            var cKey = new CompositeKey(key);
            // Exact full-key lookup without the group fallback, so a clip held inside a loaded
            // whole group reports false for its own key.
            var res = GetInternalResourceGroup(cKey);
            return res != null && res.Refs.HasReference(recipient);
        }

        /// <inheritdoc/>
        public bool LoadResource(string key, object recipient, bool forceLoad = false, bool showLog = true)
        {
            var cKey = new CompositeKey(key);
            if (!cKey.Valid)
            {
                return false;
            }

            // If the exact key is already cached, either force a fresh load or just add the
            // recipient.
            var loadedResource = GetResourceByKey(cKey);
            if (loadedResource != null)
            {
                var gr = GetInternalResourceGroup(cKey);
                if (forceLoad)
                {
                    // A forced reload destroys the cached group regardless of other recipients'
                    // references, then drops it from the cache so InternalLoad can register a new
                    // one under the same key.
                    if (InternalUnload(gr, recipient, true))
                    {
                        audio.Remove(cKey.FullKey);
                    }
                }
                else
                {
                    // Adds a reference instead of loading again; the event still fires, so
                    // listeners see the same signal for cached and fresh loads.
                    gr.Refs.AddReference(recipient, key);
                    _events.OnResourceLoaded.Invoke(loadedResource);
                    return true;
                }
            }

            if (!InternalLoad(cKey, recipient))
            {
                return false;
            }
            // Reading the group back confirms that a resource exists for the exact key before it
            // is announced.
            loadedResource = GetResourceByKey(cKey);
            if (loadedResource == null)
            {
                return false;
            }
            _events.OnResourceLoaded.Invoke(loadedResource);
            return true;
        }

        /// <inheritdoc/>
        public IEnumerator LoadResourceAsync(string key, object recipient, bool forceLoad = false, bool showLog = true)
        {
            var cKey = new CompositeKey(key);
            if (!cKey.Valid)
            {
                yield break;
            }

            var loadedResource = GetResourceByKey(cKey);
            if (loadedResource != null)
            {
                var gr = GetInternalResourceGroup(cKey);
                if (forceLoad)
                {
                    if (InternalUnload(gr, recipient, true))
                    {
                        audio.Remove(cKey.FullKey);
                    }
                }
                else
                {
                    gr.Refs.AddReference(recipient, key);
                    // A cached hit reports full progress at once, since no loading steps follow.
                    Events.OnLoadingProgress.Invoke(ResourceType.Audio, key, 1);
                    _events.OnResourceLoaded.Invoke(loadedResource);
                    yield break;
                }
            }


            // InternalLoadAsync runs as its own coroutine, and its final yielded bool becomes
            // task.ReturnVal; waiting on task.Coroutine suspends this loader until it ends.
            var task = CoroutineStarter.StartCoroutine<bool>(InternalLoadAsync(cKey, recipient));
            yield return task.Coroutine;

            bool result = task.ReturnVal;
            // Completion is reported whether or not the load succeeded, so progress listeners see
            // 1 for every key that reaches this point.
            _events.OnLoadingProgress.Invoke(ResourceType.Audio, cKey.FullKey, 1);
            if (!result)
            {
                yield break;
            }

            // The coroutine returns no value, so callers learn of a failure only through the
            // missing loaded event or a null lookup afterwards.
            loadedResource = GetResourceByKey(cKey);
            if (loadedResource != null)
            {
                _events.OnResourceLoaded.Invoke(loadedResource);
            }
        }

        /// <inheritdoc/>
        public bool UnLoadResource(string key, object recipient, bool force = false, bool showLog = true)
        {
            var cKey = new CompositeKey(key);
            // Exact-key lookup only, so a clip inside a whole group can't be unloaded by its own
            // key.
            var gr = GetInternalResourceGroup(cKey);
            if (gr != null)
            {
                // When InternalUnload leaves the group in place (other references remain, or the
                // recipient had none to remove), this returns true. When the group is destroyed,
                // its cache entry is removed and the result of that removal is returned.
                return !InternalUnload(gr, recipient, force) || audio.Remove(key);
            }
            Debug.LogErrorFormat("AudioResManager: Resource \"{0}\" not exists.", key);
            return false;
        }

        /// <inheritdoc/>
        public bool UnLoadAllResources(object recipient, bool force = false, bool showLog = true)
        {
            bool ret = false;

            // здесь обязательно создается копия, т.к. UnLoadResource модифицирует кеш ресурсов <audio>
            var listKeys = new List<string>(audio.Keys);
            foreach (string key in listKeys)
            {
                // Each key goes through the single-key path, so without force a group is destroyed
                // only when this recipient's reference was its last one; ret becomes true if any
                // call returned true.
                ret |= UnLoadResource(key, recipient, force, true);
            }

            return ret;
        }

        /// <inheritdoc/>
        public ICollection<string> GetKeys()
        {
            // Lists every audio key the path provider knows, loaded or not, unlike GetLoadedKeys.
            ICollection<string> ret = ResPathsProvider.Instance.GetResourcesKeys(ResourceType.Audio);
            return ret;
        }

        /// <inheritdoc/>
        public ICollection<string> GetLoadedKeys()
        {
            // This is the dictionary's live key view and changes as groups load and unload; copy
            // it before unloading inside a loop.
            return audio.Keys;
        }

        /// <inheritdoc/>
        public IResourceManagerEvents Events
        {
            get { return _events; }
        }

        #endregion


        #region Other region

        /// <summary>
        /// A whole-group key yields the group's own resource, and a clip key asks the group for
        /// that clip; there is no fallback to a parent group.
        /// </summary>
        private IResource GetResourceByKey(ICompositeKey key)
        {
            var group = GetInternalResourceGroup(key);
            if (group == null)
            {
                return null;
            }

            if (!key.HasResourceName)
            {
                return group.Resource;
            }

            var ret = group.GetResource(key);
            return ret;
        }

        /// <summary>
        /// For a key with a resource name, tries the exact full key first and then the group name,
        /// so a clip loaded as part of its whole group is still found.
        /// </summary>
        private IAudioResource GetAudioResourceByKey(ICompositeKey key)
        {
            if (key == null || !key.HasResourceName)
            {
                return null;
            }

            var group = GetInternalResourceGroup(key, true);
            if (group == null)
            {
                return null;
            }

            var ret = group.GetResource(key);
            return ret;
        }

        /// <summary>
        /// Keys naming a clip are refused, so a single-clip group never passes as a full group.
        /// </summary>
        private IAudioResourceGroup GetAudioResourceGroupByKey(ICompositeKey key)
        {
            if (key == null || key.HasResourceName)
            {
                return null;
            }

            AudioResourceGroupInternal group = GetInternalResourceGroup(key);
            if (group == null)
            {
                return null;
            }
            IAudioResourceGroup ret = group.Resource;
            return ret;
        }

        /// <summary>
        /// Invalid keys return null. With findInChilds set, a miss on the full key retries with the
        /// group name alone, reaching a whole group that contains the clip.
        /// </summary>
        private AudioResourceGroupInternal GetInternalResourceGroup(ICompositeKey key, bool findInChilds = false)
        {
            if (key == null || !key.Valid)
            {
                return null;
            }

            AudioResourceGroupInternal ret;
            if (audio.TryGetValue(key.FullKey, out ret))
            {
                return ret;
            }

            if (findInChilds && audio.TryGetValue(key.GroupName, out ret))
            {
                return ret;
            }

            return null;
        }

        /// <summary>
        /// Each new group starts with one reference from the loading recipient, so its count is 1;
        /// DontSave keeps the runtime counter out of anything Unity saves.
        /// </summary>
        private static RefCounter CreateRefCounter(object recipient, string key)
        {
            var counter = CreateInstance<RefCounter>();
            counter.SetupLog("AudioResManager");
            counter.hideFlags = HideFlags.DontSave;
            counter.AddReference(recipient, key);
            return counter;
        }

        /// <summary>
        /// A clip key fails when its whole group is loaded. A whole-group key fails when any of its
        /// clips is loaded alone, detected by a cached key that begins with the group name plus the
        /// delimiter. Both cases are logged.
        /// </summary>
        private bool ValidateGroup(ICompositeKey key)
        {
            if (key.HasResourceName && audio.ContainsKey(key.GroupName))
            {
                Debug.LogErrorFormat("AudioResManager: Can't create a new group \"{0}\". Audio group \"{1}\" exists.", key.FullKey, key.GroupName);
                return false;
            }

            if (!key.HasResourceName)
            {
                var groupName = key.GroupName + CompositeKey.delimiter;
                foreach (var k in audio.Keys)
                {
                    if (k.StartsWith(groupName))
                    {
                        Debug.LogErrorFormat("AudioResManager: Can't create a new group \"{0}\". Audio group \"{1}\" exists.", key.FullKey, k);
                        return false;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Every failure path yields false and then breaks, so the last yielded bool is the outcome
        /// that LoadResourceAsync reads.
        /// </summary>
        private IEnumerator InternalLoadAsync(ICompositeKey key, object recipient)
        {
            if (!ValidateGroup(key))
            {
                yield return false;
                yield break;
            }

            // A null path means the provider doesn't know the group, and the load ends here.
            string path = ResPathsProvider.Instance.GetResourcePath(ResourceType.Audio, key.GroupName, true);
            if (path == null)
            {
                yield return false;
                yield break;
            }

            var audioResources = new List<AudioAsset>(1);
            // The start time is taken before any asset loads and is later passed to the group
            // through CreateGroup.
            var startTime = Time.realtimeSinceStartup;
            if (key.HasResourceName)
            {
                yield return LoadAudioAssetAsync(path, key.ResourceName, audioResources);
                // A single clip reports 0.9 here; the final 1 comes from LoadResourceAsync.
                _events.OnLoadingProgress.Invoke(ResourceType.Audio, key.FullKey, 0.9f);
            }
            else
            {
                var listFilePath = path + "audiolist.txt";
                var readTask = ResourceHelper.ReadStringAsync(listFilePath);
                yield return readTask.Coroutine;
                var lines = readTask.ReturnVal;
                if (lines != null)
                {
                    float progress = 0f;
                    // Spreads 0.9 evenly over the lines: with 3 lines each step adds 0.3, reaching
                    // 0.9 after the last. An empty list skips the loop, so the division result is
                    // never used and the empty-result check below fails the load.
                    float progressDelta = 0.9f / lines.Length;
                    foreach (var line in lines)
                    {
                        yield return LoadAudioAssetAsync(path, line, audioResources);
                        progress += progressDelta;
                        _events.OnLoadingProgress.Invoke(ResourceType.Audio, key.FullKey, progress);
                    }
                }
            }

            // Clips that failed to load were skipped, so a group loads with whatever succeeded and
            // fails only if none did.
            if (audioResources.Count == 0)
            {
                Debug.LogErrorFormat("AudioResManager: Can't load resource by key \"{0}\"", key.FullKey);
                yield return false;
                yield break;
            }

            // Another load of the same key may have finished while this one was yielding; reuse
            // its group and only add a reference.
            var existing = GetInternalResourceGroup(key);
            if (existing != null)
            {
                existing.Refs.AddReference(recipient, key.FullKey);
                yield return true;
                yield break;
            }

            // The bool from AddResourcesToGroup is yielded as this coroutine's result.
            yield return AddResourcesToGroup(key, true, startTime, recipient, audioResources);
        }

        /// <summary>
        /// Same validation, path lookup and group building as InternalLoadAsync, but with no
        /// progress events; a missing or unreadable list file fails the load.
        /// </summary>
        private bool InternalLoad(ICompositeKey key, object recipient)
        {
            if (!ValidateGroup(key))
            {
                return false;
            }

            string path = ResPathsProvider.Instance.GetResourcePath(ResourceType.Audio, key.GroupName, true);
            if (path == null)
            {
                return false;
            }

            List<AudioAsset> audioResources = new List<AudioAsset>(1);
            float startTime = Time.realtimeSinceStartup;
            if (key.HasResourceName)
            {
                LoadAudioAsset(path, key.ResourceName, audioResources);
            }
            else
            {
                var listFilePath = path + "audiolist.txt";
                var lines = ResourceHelper.ReadStringsList(listFilePath, true);
                if (lines == null)
                {
                    return false;
                }
                foreach (var line in lines)
                {
                    LoadAudioAsset(path, line, audioResources);
                }
            }

            if (audioResources.Count == 0)
            {
                Debug.LogErrorFormat("AudioResManager: Can't load resource by key \"{0}\"", key.FullKey);
                return false;
            }

            return AddResourcesToGroup(key, false, startTime, recipient, audioResources);
        }

        private AudioResourceGroupInternal CreateGroup(ICompositeKey key, bool asyncMode, float startTime, object recipient)
        {
            AudioResourceGroupInternal res = ScriptableObject.CreateInstance<AudioResourceGroupInternal>();
            if (res == null)
            {
                Debug.LogErrorFormat("AudioResManager: Can't create audio group \"{0}\"", key.FullKey);
                return null;
            }

            RefCounter counter = CreateRefCounter(recipient, key.FullKey);
            res.Init(key, asyncMode, startTime, counter);

            // Dictionary.Add throws if the key already exists; the callers' earlier cache checks
            // are what prevent that.
            audio.Add(key.FullKey, res);

            return res;
        }

        private bool AddResourcesToGroup(ICompositeKey key, bool asyncMode, float startTime, object recipient, IList<AudioAsset> audioResources)
        {
            // The group is registered in the cache before its clips are added to it.
            AudioResourceGroupInternal res = CreateGroup(key, asyncMode, startTime, recipient);
            if (res == null)
            {
                return false;
            }

            foreach (AudioAsset ad in audioResources)
            {
                res.AddResource(ad, asyncMode);
            }

            return true;
        }

        private static void LoadAudioAsset(string basePath, string audioAssetName, IList<AudioAsset> result)
        {
            // A null clip from the bundle load is logged and dropped by AddAssetToResult.
            string audioFile = basePath + audioAssetName + OggExtension;
            float startTime = Time.realtimeSinceStartup;
            var clip = AssetBundlesManager.Instance.Load<AudioClip>(audioFile);
            AddAssetToResult(audioAssetName, audioAssetName, clip, startTime, result);
        }
        private static IEnumerator LoadAudioAssetAsync(string basePath, string audioAssetName, IList<AudioAsset> result)
        {
            string audioFile = basePath + audioAssetName + OggExtension;
            float startTime = Time.realtimeSinceStartup;
            // Waits for the bundle load coroutine, then records the clip with its own start and
            // end times.
            var task = CoroutineStarter.StartCoroutine<AudioClip>(AssetBundlesManager.Instance.LoadAsync<AudioClip>(audioFile));
            yield return task.Coroutine;

            AddAssetToResult(audioFile, audioAssetName, task.ReturnVal, startTime, result);
        }

        private static void AddAssetToResult(string audioFile, string audioAssetName, AudioClip asset, float startTime, IList<AudioAsset> result)
        {
            // Null clips are logged and not added, leaving the caller's list shorter.
            if (asset == null)
            {
                Debug.LogErrorFormat("AudioResManager: Can't load asset \"{0}\"", audioFile);
                return;
            }

            result.Add(new AudioAsset
            {
                Key = audioAssetName,
                Asset = asset,
                StartLoadingTime = startTime,
                EndLoadingTime = Time.realtimeSinceStartup
            });
        }

        private bool InternalUnload(AudioResourceGroupInternal group, object recipient, bool force = false)
        {
            // Destroys the group when forced, or when the recipient's reference is removed and the
            // count reaches zero. With two recipients, the first call drops the count to 1 and
            // returns false; the second drops it to 0, unloads and destroys the group, and returns
            // true. The caller removes the cache entry.
            if ((force || group.Refs.RemoveReference(recipient, null)) && (force || group.Refs.Count == 0))
            {                
                group.Unload();
                ResourceHelper.Destroy(group);
                return true;
            }

            return false;
        }

        private void OnDestroy()
        {
            // A null recipient with force set unloads every cached group, regardless of
            // references, when Unity destroys this asset.
            UnLoadAllResources(null, true);
        }

        #endregion
    }
}
