/*
 * Loads a graphics resource's sprite atlases out of zip packs, builds Unity sprites from them, and
 * keeps them by name until Unload destroys them. Load and LoadAsync run the same sequence. First
 * they read an optional format override and a layout list from the main pack. Then they pick a
 * profile and the names of the main and locale texture packs, and collect matching atlases from
 * both. Finally each atlas decodes on a background task while the previous one is applied and
 * turned into sprites. Locale atlases are collected after main ones, so their sprites replace main
 * sprites of the same name, and the resource counts as loaded only when at least one sprite was
 * created.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CI.TaskParallel;
using ObleNia.ResourceSystem.Events;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ObleNia.ResourceSystem
{
    public class GraphResource : ScriptableObject,
        IGraphAnimResource,
        IGraphSceneResource,
        IGraphUiResource,
        IGraphParticleSystemResource,
        IGraphGroupResource
    {
        // RegExp for layout data parsing
        static readonly Regex LayoutRegEx = new Regex(@"^(\S+)\s+{|(\w+)=(-?\d+)\s+(-?\d+)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        
        /// <summary>
        /// Sprite lookups by name ignore case because the dictionary is built with an ordinal
        /// case-insensitive comparer, so 'Button' and 'button' are the same key.
        /// </summary>
        [System.Serializable]
        protected class SerializableLoadedSpriteDictionary : SerializableDictionary<string, LoadedSprite>
        {
            public SerializableLoadedSpriteDictionary() : base(System.StringComparer.OrdinalIgnoreCase) { }
        }

        /// <summary>
        /// Layout names are matched without regard to case in the same way.
        /// </summary>
        [System.Serializable]
        protected class SerializableLayoutDataDictionary : SerializableDictionary<string, ObleNia.Scene.SceneData.LayoutData>
        {
            public SerializableLayoutDataDictionary() : base(System.StringComparer.OrdinalIgnoreCase) { }
        }

        /// <summary>
        /// Identifies the resource when choosing packs, and is also the name under which the main
        /// zip pack is released after its layout list is read.
        /// </summary>
        [SerializeField] protected string key;
        [SerializeField] protected string basePath;
        /// <summary>
        /// Set only by FinishLoad when at least one sprite was created, and cleared by Unload;
        /// GetLoadedSprite refuses lookups while it is false.
        /// </summary>
        [SerializeField] protected bool isLoaded;
        /// <summary>
        /// Records which load path ran last; here it only changes the wording of GetLoadedSprite's
        /// error.
        /// </summary>
        [SerializeField] protected bool asyncMode;
        /// <summary>
        /// Profile the helper actually chose, which may differ from requiredProfile; it is null
        /// until chosen, and its Ppu and Resolution set sprite scale and the layout file name.
        /// </summary>
        [SerializeField] protected GraphProfile loadedProfile;
        [SerializeField] protected GraphProfile requiredProfile;
        /// <summary>
        /// Reset to none only in Init; a format.txt entry in the main pack overrides it before
        /// profile selection.
        /// </summary>
        [SerializeField] protected GraphResourcesFormats forcedFormat;
        /// <summary>
        /// Whether the loaded atlases are locale specific; together with loadedLocale it decides
        /// whether FinishLoad warns about a locale mismatch.
        /// </summary>
        [SerializeField] protected bool hasLocale;
        [SerializeField] protected string loadedLocale;
        [SerializeField] protected string requiredLocale;
        /// <summary>
        /// Owns every applied atlas texture, alpha textures included, so Unload can destroy them.
        /// </summary>
        [SerializeField] protected List<Texture2D> loadedTextures;
        [SerializeField] protected ResourceType type;
        [SerializeField] protected SerializableLoadedSpriteDictionary loadedSprites;
        [SerializeField] protected SerializableLayoutDataDictionary layoutData;
        /// <summary>
        /// Both pack names are filled by profile selection; a pack whose name is empty is never
        /// opened.
        /// </summary>
        [SerializeField] protected string mainTexturesZipPackName;
        [SerializeField] protected string localeTexturesZipPackName;
        /// <summary>
        /// Decode tasks for the load in progress, one per atlas; not serialized, emptied when
        /// processing ends, and handed to the helper on Unload.
        /// </summary>
        readonly List<UnityTask<TextureAtlasData>> _zipLoadTasks = new List<UnityTask<TextureAtlasData>>();

        /// <summary>
        /// Must run before any load: it creates the sprite and texture collections only if missing,
        /// so existing ones are kept, and sets DontSave so the object is not written out with a
        /// scene or asset.
        /// </summary>
        public void Init(string resourceKey, string resourceBasePath, ResourceType resourceType)
        {
            if (loadedSprites == null)
                loadedSprites = new SerializableLoadedSpriteDictionary();

            if (loadedTextures == null)
                loadedTextures = new List<Texture2D>();
            
            forcedFormat = GraphResourcesFormats.none;
            key = resourceKey;
            type = resourceType;
            basePath = resourceBasePath;
            hideFlags = HideFlags.DontSave;
        }
        
        public ResourceType Type
        {
            get { return type; }
        }

        public string Key
        {
            get { return key; }
        }

        public bool Loaded
        {
            get {return isLoaded;}
        }

        public bool AsyncMode
        {
            get { return asyncMode; }
        }

        public GraphProfile LoadedProfile
        {
            get { return loadedProfile; }
        }

        public GraphProfile RequiredProfile
        {
            get { return requiredProfile; }
        }

        public string LoadedLocale
        {
            get { return loadedLocale; }
        }

        public string RequiredLocale
        {
            get { return requiredLocale; }
        }
        
        public float LoadStartTime { get; protected set; }
        public float LoadEndTime { get; protected set; }
        
        public SerializableDictionary<string, LoadedSprite> LoadedSprites
        {
            get { return loadedSprites; }
        }
        
        public SerializableDictionary<string, ObleNia.Scene.SceneData.LayoutData> LayoutData
        {
            get { return layoutData; }
        }

        /// <summary>
        /// Returns null when the resource is not loaded, the name is null, or no sprite has that
        /// name, logging an error unless showLog is false; a null name never reaches the dictionary
        /// lookup.
        /// </summary>
        public LoadedSprite GetLoadedSprite(string spriteName, bool showLog = true)
        {
            if (isLoaded)
            {
                LoadedSprite loadedSprite;
                if (spriteName != null && TryGetLoadedSprite(spriteName, out loadedSprite))
                {
                    return loadedSprite;
                }
                if (showLog)
                {
                    Debug.LogErrorFormat("GraphResource: Can't get sprite \'{0}\' for resource \'{1}\'!", spriteName, key);
                }
            }
            else
            {
                if (showLog)
                {
                    if (asyncMode)
                        Debug.LogErrorFormat("GraphResource: Can't get sprites for resource \'{0}\' because it is still loading!", key);
                    else
                        Debug.LogErrorFormat("GraphResource: Can't get sprites for resource \'{0}\'!", key);
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike GetLoadedSprite, this does not check isLoaded and never logs; it only unwraps the
        /// Sprite stored in the LoadedSprite.
        /// </summary>
        public bool TryGetSprite(string spriteName, out Sprite sprite)
        {
            LoadedSprite loadedSprite;
            if (TryGetLoadedSprite(spriteName, out loadedSprite))
            {
                sprite = loadedSprite.sprite;
                return true;
            }
            sprite = null;
            return false;
        }

        bool TryGetLoadedSprite(string spriteName, out LoadedSprite loadedSprite)
        {
            return loadedSprites.TryGetValue(spriteName, out loadedSprite);
        }

        public void Load(string reqLangCode, GraphProfile reqProfile)
        {
            InternalLoad(reqLangCode, reqProfile);
        }

        /// <summary>
        /// Must be driven as a coroutine; progress is reported through events while atlases are
        /// applied.
        /// </summary>
        public IEnumerator LoadAsync(string reqLangCode, GraphProfile reqProfile, IResourceManagerEvents events)
        {
            yield return InternalLoadAsync(reqLangCode, reqProfile, events);
        }

        /// <summary>
        /// Pending decode tasks are handed to the helper first; then each sprite, its two materials
        /// and its LoadedSprite wrapper are destroyed, followed by all atlas textures.
        /// </summary>
        public void Unload()
        {
            PackedResourceHelper.ClearZipLoadTasks(_zipLoadTasks); 
            
            foreach (var loadedSprite in loadedSprites.Values)
            {
                ResourceHelper.Destroy(loadedSprite.sprite);
                ResourceHelper.Destroy(loadedSprite.spriteMaterial);
                ResourceHelper.Destroy(loadedSprite.uiMaterial);
                ResourceHelper.Destroy(loadedSprite);
            }
            loadedSprites.Clear();

            foreach (var texture in loadedTextures)
            {
                ResourceHelper.Destroy(texture);
            }
            loadedTextures.Clear();
            
            isLoaded = false;
        }

        /// <summary>
        /// Synchronous load that blocks the caller until every atlas is decoded and applied.
        /// Required profile and locale are stored first so FinishLoad can compare them with what
        /// was actually loaded.
        /// </summary>
        void InternalLoad(string reqLangCode, GraphProfile reqProfile)
        {
            loadedProfile = null;
            loadedLocale = null;
            asyncMode = false;
            LoadStartTime = Time.realtimeSinceStartup;
            requiredProfile = reqProfile;
            requiredLocale = reqLangCode;
            
            // Get main zip pack for this Graph. It also contains an information about Graph format
            var mainZipPack = PackedResourceHelper.GetGraphResourceMainZipMack(basePath, key, requiredLocale, this);
            if (mainZipPack != null)
            {
                // Get Graph format
                var format = mainZipPack.TryGetEntryString("format.txt");
                if (!string.IsNullOrEmpty(format))
                {
                    // Enum.Parse ignores case here, so text differing from a member name only in
                    // case still matches; text naming no member makes it throw.
                    forcedFormat = (GraphResourcesFormats)System.Enum.Parse(typeof(GraphResourcesFormats), format, true);
                }
            }
            
            // Determine appropriate Graph profile and names for zip packs to load Graph resources
            loadedProfile = PackedResourceHelper.GetPackedGraphResourcesNames(key, requiredLocale, requiredProfile,
                forcedFormat, out mainTexturesZipPackName, out localeTexturesZipPackName);
            // Without a profile nothing is loaded: FinishLoad is not reached, so isLoaded keeps
            // its previous value.
            if (loadedProfile == null)
            {
                Debug.LogErrorFormat("GraphResource: Can't determine appropriate graph profile for resource '{0}:{1}'", type, key);
                return;
            }
            
            if (mainZipPack != null)
            {
                // Get Graph layout data
                var layoutDataFileName = string.Concat("layouts_", loadedProfile.Resolution.x, 'x',
                    loadedProfile.Resolution.y, '@', loadedProfile.Ppu, "x.list");
                var layoutDataList = mainZipPack.TryGetEntryStrings(layoutDataFileName);
                layoutData = GetLayoutDataFromStrings(layoutDataList, loadedProfile.Ppu);
                // The main pack is released by key once format and layouts are read, since nothing
                // later in this method uses it.
                ZipPacksManager.TryToUnLoadZipPack(key, this);
            }
            
            // Load Graph resources
            var useInternalLocaleResources = AppGlobal.LangCodeInternal.Equals(loadedLocale) ||
                string.IsNullOrEmpty(localeTexturesZipPackName);
            var zipPackedAtlases = new List<ZipPackedAtlas>();
            // A pack is only opened when its name is non-empty.
            var mainTexturesPack = !string.IsNullOrEmpty(mainTexturesZipPackName) ?
                ZipPacksManager.TryToLoadZipPack(basePath, mainTexturesZipPackName, this) : null;
            if (mainTexturesPack != null)
            {
                // Get Atlases zip packed in main zip pack
                var atlases = PackedResourceHelper.GetZipPackAtlases(mainTexturesPack,
                    useInternalLocaleResources ? AppGlobal.LangCodeInternal : null, loadedProfile.Format);
                if (atlases != null)
                {
                    // loadedLocale moves to the internal language here; the locale pack lookup below
                    // uses the required locale.
                    hasLocale = mainTexturesPack.HasLocale;
                    loadedLocale = AppGlobal.LangCodeInternal;
                    zipPackedAtlases.AddRange(atlases);
                }
            }
            var localeTexturesPack = (!useInternalLocaleResources || !string.IsNullOrEmpty(localeTexturesZipPackName)) ?
                ZipPacksManager.TryToLoadZipPack(basePath, localeTexturesZipPackName, this) : null;
            if (localeTexturesPack != null)
            {
                // Get Atlases zip packed in second level zip pack
                var atlases = PackedResourceHelper.GetZipPackAtlases(localeTexturesPack, requiredLocale, loadedProfile.Format);
                // Found locale atlases set loadedLocale to the required locale and mark the
                // resource as locale specific for FinishLoad's warning.
                if (atlases != null)
                {
                    hasLocale = true;
                    loadedLocale = requiredLocale;
                    zipPackedAtlases.AddRange(atlases);
                }
            }
            // Borders are fetched through a delegate, so the lookup is skipped when no atlases
            // were collected.
            ProcessPackedResources(zipPackedAtlases, () =>
            {
                return ResourceHelper.GetSpritesBordersData(basePath, loadedProfile.Resolution);
            });
            
            // Packs are released only after processing, because each ZipPackedAtlas keeps a
            // reference to its pack and the decode tasks read from it.
            if (mainTexturesPack != null)
            {
                ZipPacksManager.TryToUnLoadZipPack(mainTexturesZipPackName, this);
            }
            
            if (localeTexturesPack != null)
            {
                ZipPacksManager.TryToUnLoadZipPack(localeTexturesZipPackName, this);
            }

            // Runs even when no atlases were found; it then logs that nothing was loaded.
            FinishLoad();
        }

        /// <summary>
        /// Same steps as InternalLoad, but atlas processing yields between atlases and reports
        /// progress to events. Pack reading and profile selection still run synchronously before
        /// the first yield.
        /// </summary>
        IEnumerator InternalLoadAsync(string reqLangCode, GraphProfile reqProfile, IResourceManagerEvents events)
        {
            loadedProfile = null;
            loadedLocale = null;
            asyncMode = true;
            LoadStartTime = Time.realtimeSinceStartup;
            requiredProfile = reqProfile;
            requiredLocale = reqLangCode;

            // Get main zip pack for this Graph. It also contains an information about Graph format
            var mainZipPack = PackedResourceHelper.GetGraphResourceMainZipMack(basePath, key, requiredLocale, this);
            if (mainZipPack != null)
            {
                // Get Graph format
                var format = mainZipPack.TryGetEntryString("format.txt");
                if (!string.IsNullOrEmpty(format))
                {
                    forcedFormat = (GraphResourcesFormats)System.Enum.Parse(typeof(GraphResourcesFormats), format, true);
                }
            }
            
            // Determine appropriate Graph profile and names for zip packs to load Graph resources
            loadedProfile = PackedResourceHelper.GetPackedGraphResourcesNames(key, requiredLocale, requiredProfile,
                forcedFormat, out mainTexturesZipPackName, out localeTexturesZipPackName);
            if (loadedProfile == null)
            {
                Debug.LogErrorFormat("GraphResource: Can't determine appropriate graph profile for resource '{0}:{1}'", type, key);
                // Ends the coroutine before any progress event, so listeners never receive the
                // final 1.
                yield break;
            }

            if (mainZipPack != null)
            {
                // Get Graph layout data
                var layoutDataFileName = string.Concat("layouts_", loadedProfile.Resolution.x, 'x',
                    loadedProfile.Resolution.y, '@', loadedProfile.Ppu, "x.list");
                var layoutDataList = mainZipPack.TryGetEntryStrings(layoutDataFileName);
                layoutData = GetLayoutDataFromStrings(layoutDataList, loadedProfile.Ppu);
                ZipPacksManager.TryToUnLoadZipPack(key, this);
            }

            // Load Graph resources
            var useInternalLocaleResources = AppGlobal.LangCodeInternal.Equals(loadedLocale) ||
                string.IsNullOrEmpty(localeTexturesZipPackName);
            var zipPackedAtlases = new List<ZipPackedAtlas>();
            var mainTexturesPack = !string.IsNullOrEmpty(mainTexturesZipPackName) ?
                ZipPacksManager.TryToLoadZipPack(basePath, mainTexturesZipPackName, this) : null;
            if (mainTexturesPack != null)
            {
                // Get Atlases zip packed in main zip pack
                var atlases = PackedResourceHelper.GetZipPackAtlases(mainTexturesPack,
                    useInternalLocaleResources ? AppGlobal.LangCodeInternal : null, loadedProfile.Format);
                if (atlases != null)
                {
                    hasLocale = mainTexturesPack.HasLocale;
                    loadedLocale = AppGlobal.LangCodeInternal;
                    zipPackedAtlases.AddRange(atlases);
                }
            }
            var localeTexturesPack = (!useInternalLocaleResources || !string.IsNullOrEmpty(localeTexturesZipPackName)) ?
                ZipPacksManager.TryToLoadZipPack(basePath, localeTexturesZipPackName, this) : null;
            if (localeTexturesPack != null)
            {
                // Get Atlases zip packed in second level zip pack
                var atlases = PackedResourceHelper.GetZipPackAtlases(localeTexturesPack, requiredLocale, loadedProfile.Format);
                if (atlases != null)
                {
                    hasLocale = true;
                    loadedLocale = requiredLocale;
                    zipPackedAtlases.AddRange(atlases);
                }
            }

            // Waits for the nested coroutine to finish before the packs are released.
            yield return ProcessPackedResourcesAsync(zipPackedAtlases,
                () => ResourceHelper.GetSpritesBordersData(basePath, loadedProfile.Resolution), events);

            if (mainTexturesPack != null)
            {
                ZipPacksManager.TryToUnLoadZipPack(mainTexturesZipPackName, this);
            }
            
            if (localeTexturesPack != null)
            {
                ZipPacksManager.TryToUnLoadZipPack(localeTexturesZipPackName, this);
            }

            FinishLoad();
            
            // A final 1 is reported even if some atlases failed and their progress steps were
            // skipped.
            events.OnLoadingProgress.Invoke(Type, Key, 1f);
        }
        
        /// <summary>
        /// Pipelines decoding with applying: while task j decodes in the background, the result of
        /// task j-1 is applied on the calling thread and turned into sprites.
        /// </summary>
        void ProcessPackedResources(IList<ZipPackedAtlas> zipPackedAtlases, System.Func<Dictionary<string, Vector4>> getBordersDictionaryFunc)
        {
            // Empty input returns before task 0 is indexed, and no borders are fetched.
            if (zipPackedAtlases.Count == 0)
                return;

            var i = 0;
            for (; i < zipPackedAtlases.Count; i++)
            {
                var zipPackedAtlas = zipPackedAtlases[i];
                _zipLoadTasks.Add(new UnityTask<TextureAtlasData>(() => PackedResourceHelper.GetTextureData(zipPackedAtlas)));
            }
            // While the first atlas decodes in the background, the calling thread fetches sprite
            // borders.
            _zipLoadTasks[0].Start();
            
            var bordersDictionary = getBordersDictionaryFunc();
            _zipLoadTasks[0].Wait();

            // Runs one step past the last task. With 3 atlases: step 1 starts task 1 and applies
            // 0, step 2 starts 2 and applies 1, step 3 only applies 2.
            for (var j = 1; j < _zipLoadTasks.Count + 1; j++)
            {
                UnityTask<TextureAtlasData> backgroundTask = null;
                if (j < _zipLoadTasks.Count)
                {
                    backgroundTask = _zipLoadTasks[j];
                    backgroundTask.Start();
                }
                
                var completedTask = _zipLoadTasks[j - 1];
                // A task that did not finish is logged and skipped; its atlas adds no textures or
                // sprites.
                if (completedTask.State == UnityTaskState.Finished)
                {
                    var atlasData = completedTask.Result;
                    // Textures are kept only if applied; the alpha texture is optional.
                    if (PackedResourceHelper.ApplyTextureData(atlasData))
                    {
                        loadedTextures.Add(atlasData.texture);
                        if (atlasData.alphaTexture != null)
                        {
                            loadedTextures.Add(atlasData.alphaTexture);
                        }
                        CreateSpritesFromAtlasData(atlasData, bordersDictionary);
                    }
                    else
                    {
                        Debug.LogErrorFormat("Texture data is not applied!");
                    }
                }
                else
                {
                    Debug.LogErrorFormat("Task state = {0}!", completedTask.State.ToString());
                }

                if (backgroundTask != null)
                {
                    // Waiting here makes task j finish before the next step applies it, so at most
                    // one decode runs at a time.
                    backgroundTask.Wait();
                }
            }
            // Cleared so a later load or Unload does not see finished tasks.
            _zipLoadTasks.Clear();
        }

        /// <summary>
        /// Same pipeline as ProcessPackedResources, except the wait for each background task
        /// becomes frame yields and progress is reported per atlas.
        /// </summary>
        IEnumerator ProcessPackedResourcesAsync(IList<ZipPackedAtlas> zipPackedAtlases, System.Func<Dictionary<string, Vector4>> getBordersDictionaryFunc, IResourceManagerEvents events)
        {
            if (zipPackedAtlases.Count == 0)
                yield break;

            var i = 0;
            for (; i < zipPackedAtlases.Count; i++)
            {
                var zipPackedAtlas = zipPackedAtlases[i];
                _zipLoadTasks.Add(new UnityTask<TextureAtlasData>(() => PackedResourceHelper.GetTextureData(zipPackedAtlas)));
            }

            float progress = 0;
            // Two steps per atlas, one before and one after applying it: with 4 atlases each step
            // is 0.125, and the eighth report is 1.
            var progressStep = 1f / (_zipLoadTasks.Count * 2);
            
            _zipLoadTasks[0].Start();
            var bordersDictionary = getBordersDictionaryFunc();
            // This first wait still blocks the calling thread.
            _zipLoadTasks[0].Wait();

            for (var j = 1; j < _zipLoadTasks.Count + 1; j++)
            {
                UnityTask<TextureAtlasData> backgroundTask = null;
                if (j < _zipLoadTasks.Count)
                {
                    backgroundTask = _zipLoadTasks[j];
                    backgroundTask.Start();
                }
                
                var completedTask = _zipLoadTasks[j - 1];
                if (completedTask.State == UnityTaskState.Finished)
                {
                    var atlasData = completedTask.Result;

                    // The increment updates progress before the value is passed, so reports rise
                    // step by step.
                    events.OnLoadingProgress.Invoke(Type, Key, progress += progressStep);
                    if (PackedResourceHelper.ApplyTextureData(atlasData))
                    {
                        loadedTextures.Add(atlasData.texture);
                        if (atlasData.alphaTexture != null)
                        {
                            loadedTextures.Add(atlasData.alphaTexture);
                        }
                        CreateSpritesFromAtlasData(atlasData, bordersDictionary);
                    }
                    else
                    {
                        Debug.LogErrorFormat("Texture data is not applied!");
                    }
                    events.OnLoadingProgress.Invoke(Type, Key, progress += progressStep);
                }
                else
                {
                    Debug.LogErrorFormat("Task state = {0}!", completedTask.State.ToString());
                }

                if (backgroundTask != null)
                {
                    // Yields frames while the next decode runs; if it already ended, one frame is
                    // still yielded, so each atlas but the last costs at least a frame.
                    if (backgroundTask.State == UnityTaskState.Running)
                    {
                        yield return new WaitWhile(() => backgroundTask.State == UnityTaskState.Running);
                    }
                    else
                    {
                        yield return null;
                    }
                }
            }
            _zipLoadTasks.Clear();
        }

        /// <summary>
        /// Each parsed entry becomes a LoadedSprite that uses the atlas texture and materials,
        /// tagged with the atlas language and this resource's key as group name.
        /// </summary>
        void CreateSpritesFromAtlasData(TextureAtlasData atlasData, Dictionary<string, Vector4> bordersDictionary)
        {
            var spritesDataList = ResourceHelper.GetSpriteDataFromStrings(atlasData.textureName,
                atlasData.spritesRawData, bordersDictionary);
            foreach (var spriteData in spritesDataList)
            {
                // A later atlas overwrites a sprite with the same name, so locale atlases, added
                // after main ones, replace main sprites. A null result is not stored.
                var loadedSprite = CreateLoadedSprite(atlasData.texture, spriteData,
                    atlasData.materialSprite, atlasData.materialUI, atlasData.langCode, key);
                if (loadedSprite != null)
                    loadedSprites[spriteData.Name] = loadedSprite;
            }
        }

        public LoadedSprite CreateLoadedSprite(Texture2D atlasTexture, SpriteData spriteData, Material spriteMaterial, Material uiMaterial, string languageName, string groupName)
        {
            // Sprite Y counts from the top of the atlas, while Unity texture rects count from the
            // bottom: in a 1024-high atlas, a 100-high sprite at Y 0 gets y 924.
            var y = atlasTexture.height - spriteData.Height - spriteData.Y;
            // Rejects a rect that reaches past the top or bottom, or starts at or right of the
            // texture width, returning null so no entry is stored.
            if (y < 0 || y >= atlasTexture.height || spriteData.X >= atlasTexture.width)
            {
                Debug.LogErrorFormat("GraphResource: Wrong sprite data for sprite '{0}' in atlas texture '{1}'!\nx={2}, y={3}, width={4}, height={5}, texture width={6}, texture height={7}",
                    spriteData.Name, atlasTexture.name, spriteData.X, y, spriteData.Width, spriteData.Height, atlasTexture.width, atlasTexture.height);
                return null;
            }
            var rect = new Rect(spriteData.X, y, spriteData.Width, spriteData.Height);
            // Rotated sprites get their pivot at the bottom-right corner, others at the
            // bottom-left.
            var sprite = CreateSprite(spriteData.Name, atlasTexture, rect,
                !spriteData.Rotated ? Utils.vector2Zero : new Vector2(1, 0), spriteData.Borders);
            if (sprite == null)
            {
                Debug.LogErrorFormat("GraphResource: Can't create sprite '{0}'!", spriteData.Name);
                return null;
            }

            var spriteBounds = sprite.bounds;
            var minBound = spriteBounds.min;
            // With a (1, 0) pivot the bounds extend into negative x, which is how a rotated sprite
            // shows up here; it is still kept, and only a warning is logged.
            if (minBound.x < 0)
            {
                Debug.LogWarningFormat("GraphResource: Rotated sprite detected! You should update resources. Name: {0} Group: {1} Language: {2}", sprite.name, groupName, languageName);
            }

            // The wrapper is DontSave like the sprite and is destroyed by Unload.
            var loadedSprite = ScriptableObject.CreateInstance<LoadedSprite>();
            loadedSprite.language = languageName;
            loadedSprite.groupName = groupName;
            loadedSprite.profile = loadedProfile;
            loadedSprite.sprite = sprite;
            loadedSprite.spriteMaterial = spriteMaterial;
            loadedSprite.uiMaterial = uiMaterial;
            loadedSprite.hideFlags = HideFlags.DontSave;
            loadedSprite.type = type;

            return loadedSprite;
        }
        
        /// <summary>
        /// Pixels per unit come from the loaded profile, with no extrusion and a full-rect mesh
        /// that carries the given borders.
        /// </summary>
        Sprite CreateSprite(string spriteName, Texture2D texture, Rect rect, Vector2 pivot, Vector4 border)
        {
            var sprite = Sprite.Create(texture, rect, pivot, loadedProfile.Ppu, 0, SpriteMeshType.FullRect, border);
            if (sprite == null)
            {
                return null;
            }
            sprite.name = spriteName;
            sprite.hideFlags = HideFlags.DontSave;
            return sprite;
        }
        
        /// <summary>
        /// The load counts as done only when sprites exist; with none, an error is logged and
        /// isLoaded and LoadEndTime stay unchanged.
        /// </summary>
        void FinishLoad()
        {
            if (loadedSprites.Count == 0)
            {
                Debug.LogErrorFormat("GraphResource: Nothing was loaded for resource '{0}'. Please update resources!", key);
                return;
            }

            // The locale warning needs locale-specific atlases: if only internal-language atlases
            // without a locale were loaded, a different required locale is not reported.
            if (!string.IsNullOrEmpty(loadedLocale) && hasLocale && (loadedLocale != requiredLocale))
            {
                Debug.LogWarningFormat("GraphResource: '{0}' profile with '{1}' locale was loaded instead of '{2}' locale for resource '{3}'!", loadedProfile.Name, loadedLocale, requiredLocale, key);
            }
            
            if ((loadedProfile != null) && (loadedProfile.Name != requiredProfile.Name))
            {
                Debug.LogWarningFormat("GraphResource: '{0}' profile was loaded instead of '{1}' profile for resource '{2}'!", loadedProfile.Name, requiredProfile.Name, key);
            }

            LoadEndTime = Time.realtimeSinceStartup;
            isLoaded = true;
        }

        /// <summary>
        /// Turns layout lines into sizes and positions in world units by dividing pixel values by
        /// ppu. With ppu 100, 'button { Position=10 -20 Size=100 40 }' gives width 1, height 0.4
        /// and position (0.1, -0.2).
        /// </summary>
        static SerializableLayoutDataDictionary GetLayoutDataFromStrings(List<string> layoutDataList, float ppu)
        {
            // Utils value for size and position conversion
            var invPPU = 1f / ppu;
            
            var dictionary = new SerializableLayoutDataDictionary();
            // A null list gives an empty dictionary.
            if (layoutDataList == null)
                return dictionary;
            
            for (var j = 0; j < layoutDataList.Count; j++)
            {
                var layoutDataString = layoutDataList[j];
                // Each match holds either the layout name (group 1, from a line starting with a
                // name, whitespace and an opening brace) or a key=number number pair (groups 2 to
                // 4); position and size stay 0 when absent.
                var layoutRegExMatches = LayoutRegEx.Matches(layoutDataString);
                
                var posX = 0;
                var posY = 0;
                var sizeWidth = 0;
                var sizeHeight = 0;
                if (layoutRegExMatches.Count == 0)
                {
                    Debug.LogWarningFormat("GraphResource: Can't parse layout data string: '{0}'!", layoutDataString);
                    continue;
                }
                
                string layoutName = null;
                for (var i = 0; i < layoutRegExMatches.Count; i++)
                {
                    var matchInner = layoutRegExMatches[i];
                    if (matchInner.Groups[1].Success)
                    {
                        layoutName = matchInner.Groups[1].Value;
                        continue;
                    }

                    if (!matchInner.Groups[2].Success || !matchInner.Groups[3].Success || !matchInner.Groups[4].Success)
                        continue;

                    var vectorInfoString = matchInner.Groups[0].Value;
                            
                    // The key is compared by hand, accepting the first letter in either case; the
                    // length check requires a character after 'Position='.
                    if (vectorInfoString.Length > 9 && (vectorInfoString[0] == 'P' || vectorInfoString[0] == 'p') && vectorInfoString[1] == 'o' && vectorInfoString[2] == 's' &&
                        vectorInfoString[3] == 'i' && vectorInfoString[4] == 't' && vectorInfoString[5] == 'i' && vectorInfoString[6] == 'o' && vectorInfoString[7] == 'n' && vectorInfoString[8] == '=')
                    {
                        var pointX = matchInner.Groups[3].Value;
                        var pointY = matchInner.Groups[4].Value;
                        if (!Utils.Int32TryParseFast(pointX, out posX) || !Utils.Int32TryParseFast(pointY, out posY))
                        {
                            Debug.LogWarningFormat("GraphResource: Can't parse layout data string: '{0}'!", layoutDataString);
                        }
                        continue;
                    }

                    // Any other key, including Size spelled with other letters in upper case, is
                    // ignored.
                    if (vectorInfoString.Length <= 5 || (vectorInfoString[0] != 'S' && vectorInfoString[0] != 's') ||
                        vectorInfoString[1] != 'i' || vectorInfoString[2] != 'z' || vectorInfoString[3] != 'e' || vectorInfoString[4] != '=')
                        continue;

                    var sizeW = matchInner.Groups[3].Value;
                    var sizeH = matchInner.Groups[4].Value;
                    if (!Utils.Int32TryParseFast(sizeW, out sizeWidth) || !Utils.Int32TryParseFast(sizeH, out sizeHeight))
                    {
                        Debug.LogWarningFormat("GraphResource: Can't parse layout data string: '{0}'!", layoutDataString);
                    }
                }
                
                // A line without a name is skipped even if it had a position or size.
                if (string.IsNullOrEmpty(layoutName))
                {
                    Debug.LogWarningFormat("GraphResource: Can't parse layout data string: '{0}'!", layoutDataString);
                    continue;
                }

                // A repeated name, compared without case, replaces the earlier entry.
                dictionary[layoutName] = new ObleNia.Scene.SceneData.LayoutData
                {
                    width = sizeWidth * invPPU,
                    height = sizeHeight * invPPU,
                    position = new Vector2(posX * invPPU, posY * invPPU)
                };
            }
            return dictionary;
        }
    }
}
