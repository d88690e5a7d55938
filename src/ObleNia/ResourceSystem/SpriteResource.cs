/*
 * Loads one sprite for a keyed resource out of zip-packed texture atlases, and releases it again.
 * Init supplies the key, base path and type. Load or LoadAsync then opens the group pack, reads an
 * optional format override and asks PackedResourceHelper for a graph profile and the main and
 * locale pack names. It collects a matching atlas from each pack, decodes the atlases through
 * UnityTask jobs and builds a LoadedSprite, and FinishLoad then marks the resource loaded. Unload
 * and OnDestroy share DestroyResources, which frees the sprite, materials, textures, pending tasks
 * and the zip packs opened under this object as owner.
 */
using System.Collections;
using System.Collections.Generic;
using CI.TaskParallel;
using ObleNia.ResourceSystem.Events;
using ObleNia.ResourceSystem.Internal;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
  public class SpriteResource : ScriptableObject, IGraphSpriteResource
  {
    /// <summary>
    /// This is the only field here without SerializeField, so Unity does not serialize it. Its
    /// GroupName names the group zip pack and is the key passed to PackedResourceHelper, and its
    /// ResourceName is the sprite key looked up in atlases.
    /// </summary>
    protected ICompositeKey compositeKey;
    [SerializeField]
    protected string basePath;
    [SerializeField]
    protected bool isLoaded;
    [SerializeField]
    protected bool isDestroyed;
    [SerializeField]
    protected bool asyncMode;
    [SerializeField]
    protected GraphProfile loadedProfile;
    [SerializeField]
    protected GraphProfile requiredProfile;
    [SerializeField]
    protected GraphResourcesFormats forcedFormat;
    [SerializeField]
    protected bool hasLocale;
    [SerializeField]
    protected string loadedLocale;
    [SerializeField]
    protected string requiredLocale;
    [SerializeField]
    protected List<Texture2D> loadedTextures;
    [SerializeField]
    protected ResourceType type;
    [SerializeField]
    protected LoadedSprite loadedSprite;
    [SerializeField]
    protected string mainTexturesZipPackName;
    [SerializeField]
    protected string localeTexturesZipPackName;

    /// <summary>
    /// Holds the background decode jobs of the current ProcessPackedResources or
    /// ProcessPackedResourcesAsync call, and each of those empties it when done. DestroyResources
    /// hands any leftovers, such as those of a coroutine stopped mid-load, to
    /// PackedResourceHelper.ClearZipLoadTasks.
    /// </summary>
    private readonly List<UnityTask<TextureAtlasData>> _zipLoadTasks = new List<UnityTask<TextureAtlasData>>();

    public SpriteResource()
    {
    }

    public void Init(string key, string resourceBasePath, ResourceType resType)
    {
      // Wraps a plain key in a CompositeKey so that both overloads share one setup path.
      Init((ICompositeKey) new CompositeKey(key), resourceBasePath, resType);
    }

    public void Init(ICompositeKey compKey, string resourceBasePath, ResourceType resType)
    {
      // The list is created only once, so a repeated Init keeps the existing list and its
      // contents.
      if (loadedTextures == null)
        loadedTextures = new List<Texture2D>();
      forcedFormat = GraphResourcesFormats.none;
      compositeKey = compKey;
      type = resType;
      basePath = resourceBasePath;
      // With DontSave, this runtime-created object is neither saved with a scene nor destroyed by
      // a scene load, so it has to be destroyed explicitly.
      hideFlags = HideFlags.DontSave;
    }

    public ResourceType Type
    {
      get
      {
        return type;
      }
    }

    public string FullKey
    {
      get
      {
        return compositeKey.FullKey;
      }
    }

    public string Key
    {
      get
      {
        return compositeKey.ResourceName;
      }
    }

    public bool Loaded
    {
      get
      {
        return isLoaded;
      }
    }

    public bool AsyncMode
    {
      get
      {
        return asyncMode;
      }
    }

    public GraphProfile LoadedProfile
    {
      get
      {
        return loadedProfile;
      }
    }

    public GraphProfile RequiredProfile
    {
      get
      {
        return requiredProfile;
      }
    }

    public string LoadedLocale
    {
      get
      {
        return loadedLocale;
      }
    }

    public string RequiredLocale
    {
      get
      {
        return requiredLocale;
      }
    }

    public float LoadStartTime { get; protected set; }

    public float LoadEndTime { get; protected set; }

    public LoadedSprite LoadedSprite
    {
      get
      {
        return loadedSprite;
      }
    }

    public void Load(string reqLangCode, GraphProfile reqProfile)
    {
      InternalLoad(reqLangCode, reqProfile);
    }

    public IEnumerator LoadAsync(string reqLangCode, GraphProfile reqProfile, IResourceManagerEvents events)
    {
      yield return InternalLoadAsync(reqLangCode, reqProfile, events);
    }

    /// <summary>
    /// isDestroyed stays true after this until Load runs again, so a later DestroyResources call
    /// does nothing before then.
    /// </summary>
    public void Unload()
    {
      DestroyResources();
      isLoaded = false;
    }

    private void DestroyResources()
    {
      // Guards against a second release. Unload followed by OnDestroy would otherwise destroy the
      // same objects and unload the packs twice.
      if (isDestroyed)
        return;
      PackedResourceHelper.ClearZipLoadTasks(_zipLoadTasks);
      // The sprite, its two materials and the LoadedSprite wrapper are separate Unity objects, so
      // each one is destroyed on its own.
      if (loadedSprite != null)
      {
        ResourceHelper.Destroy(loadedSprite.sprite);
        ResourceHelper.Destroy(loadedSprite.spriteMaterial);
        ResourceHelper.Destroy(loadedSprite.uiMaterial);
        ResourceHelper.Destroy(loadedSprite);
      }
      loadedSprite = null;
      foreach (var loadedTexture in loadedTextures)
        ResourceHelper.Destroy(loadedTexture);
      // compositeKey is not serialized and is set only by Init, so it may be null here. The group
      // pack was opened with this object as owner, like the two texture packs below.
      if (compositeKey != null)
        ZipPacksManager.TryToUnLoadZipPack(compositeKey.GroupName, this);
      ZipPacksManager.TryToUnLoadZipPack(mainTexturesZipPackName, this);
      ZipPacksManager.TryToUnLoadZipPack(localeTexturesZipPackName, this);
      loadedTextures.Clear();
      isDestroyed = true;
    }

    private void InternalLoad(string reqLangCode, GraphProfile reqProfile)
    {
      // Clearing the profile and locale first means a failed lookup leaves no value behind from an
      // earlier load.
      loadedProfile = null;
      loadedLocale = null;
      asyncMode = false;
      // Clearing isDestroyed re-arms DestroyResources for the objects this load creates.
      isDestroyed = false;
      LoadStartTime = Time.realtimeSinceStartup;
      requiredProfile = reqProfile;
      requiredLocale = reqLangCode;

      // The group pack is opened here only to read format.txt. A null result leaves forcedFormat
      // as it was.
      var mainZipPack = ZipPacksManager.TryToLoadZipPack(basePath, compositeKey.GroupName, this);
      if (mainZipPack != null)
      {
        var str = mainZipPack.TryGetEntryString("format.txt");
        // The entry text is parsed case-insensitively. Text that names no GraphResourcesFormats
        // member makes Enum.Parse throw, and the load stops there.
        if (!string.IsNullOrEmpty(str))
          forcedFormat = (GraphResourcesFormats) System.Enum.Parse(typeof (GraphResourcesFormats), str, true);
      }

      // Picks the profile to load and, through out parameters, the main and locale texture pack
      // names. A null profile means no fitting profile was found, so the load logs an error,
      // builds nothing and never sets isLoaded.
      loadedProfile = PackedResourceHelper.GetPackedGraphResourcesNames(compositeKey.GroupName, requiredLocale,
        requiredProfile, forcedFormat, out mainTexturesZipPackName, out localeTexturesZipPackName);
      if (loadedProfile == null)
      {
        Debug.LogErrorFormat("SpriteResource: Can't determine appropriate graph profile for resource '{0}'", (object) compositeKey);
      }
      else
      {
        // loadedLocale was reset to null above, so the Equals test is false and flag is true
        // exactly when there is no locale pack name. The main pack is then searched for the
        // internal-language atlas, and otherwise for one with a null locale.
        var flag = AppGlobal.LangCodeInternal.Equals(loadedLocale) || string.IsNullOrEmpty(localeTexturesZipPackName);
        var mainTexturesPack = !string.IsNullOrEmpty(mainTexturesZipPackName) ? ZipPacksManager.TryToLoadZipPack(basePath, mainTexturesZipPackName, this) : null;
        var zipPackedAtlases = new List<ZipPackedAtlas>();
        if (mainTexturesPack != null)
        {
          var zipPackAtlas = PackedResourceHelper.GetZipPackAtlas(mainTexturesPack, Key, flag ? AppGlobal.LangCodeInternal : null, loadedProfile.Format);
          if (zipPackAtlas != null)
          {
            // A main atlas counts as the internal language until a locale atlas found below
            // overrides it.
            loadedLocale = AppGlobal.LangCodeInternal;
            zipPackedAtlases.Add(zipPackAtlas);
          }
        }
        // The locale pack is looked up with the required locale.
        var localeTexturesPack = !flag || !string.IsNullOrEmpty(localeTexturesZipPackName) ? ZipPacksManager.TryToLoadZipPack(basePath, localeTexturesZipPackName, this) : null;
        // Because flag equals an empty locale pack name here, the condition above reduces to a
        // non-empty locale pack name. A locale atlas overrides the main one, since it sets
        // loadedLocale to requiredLocale and is processed last.
        if (localeTexturesPack != null)
        {
          var zipPackAtlas = PackedResourceHelper.GetZipPackAtlas(localeTexturesPack, Key, requiredLocale, loadedProfile.Format);
          if (zipPackAtlas != null)
          {
            hasLocale = true;
            loadedLocale = requiredLocale;
            zipPackedAtlases.Add(zipPackAtlas);
          }
        }

        // Atlases go in main-then-locale order, and each sprite created replaces loadedSprite.
        // When both exist, the locale version is the one that remains.
        ProcessPackedResources(zipPackedAtlases);

        FinishLoad();
      }
    }

    /// <summary>
    /// Runs the same steps as InternalLoad, but sets asyncMode, decodes atlases across frames and
    /// reports progress through events. It ends by reporting 1 even when FinishLoad found nothing,
    /// but not when no profile was found.
    /// </summary>
    private IEnumerator InternalLoadAsync(string reqLangCode, GraphProfile reqProfile, IResourceManagerEvents events)
    {
      loadedProfile = null;
      loadedLocale = null;
      asyncMode = true;
      isDestroyed = false;
      LoadStartTime = Time.realtimeSinceStartup;
      requiredProfile = reqProfile;
      requiredLocale = reqLangCode;

      var mainZipPack = ZipPacksManager.TryToLoadZipPack(basePath, compositeKey.GroupName, this);
      if (mainZipPack != null)
      {
        var str = mainZipPack.TryGetEntryString("format.txt");
        if (!string.IsNullOrEmpty(str))
          forcedFormat = (GraphResourcesFormats) System.Enum.Parse(typeof (GraphResourcesFormats), str, true);
      }

      loadedProfile = PackedResourceHelper.GetPackedGraphResourcesNames(compositeKey.GroupName, requiredLocale, requiredProfile, forcedFormat,
        out mainTexturesZipPackName, out localeTexturesZipPackName);
      if (loadedProfile == null)
      {
        Debug.LogErrorFormat("SpriteResource: Can't determine appropriate graph profile for resource '{0}'", (object) compositeKey);
      }
      else
      {
        // With loadedLocale still null, this is true only when there is no locale pack name,
        // exactly as in InternalLoad.
        var useInternalLocaleResources = AppGlobal.LangCodeInternal.Equals(loadedLocale) || string.IsNullOrEmpty(localeTexturesZipPackName);
        var mainTexturesPack = !string.IsNullOrEmpty(mainTexturesZipPackName) ? ZipPacksManager.TryToLoadZipPack(basePath, mainTexturesZipPackName, this) : null;
        var zipPackedAtlases = new List<ZipPackedAtlas>();
        if (mainTexturesPack != null)
        {
          var zipPackAtlas = PackedResourceHelper.GetZipPackAtlas(mainTexturesPack, Key, useInternalLocaleResources ? AppGlobal.LangCodeInternal : null, loadedProfile.Format);
          if (zipPackAtlas != null)
          {
            loadedLocale = AppGlobal.LangCodeInternal;
            zipPackedAtlases.Add(zipPackAtlas);
          }
        }
        var localeTexturesPack = !useInternalLocaleResources || !string.IsNullOrEmpty(localeTexturesZipPackName) ? ZipPacksManager.TryToLoadZipPack(basePath, localeTexturesZipPackName, this) : null;
        if (localeTexturesPack != null)
        {
          var zipPackAtlas = PackedResourceHelper.GetZipPackAtlas(localeTexturesPack, Key, requiredLocale, loadedProfile.Format);
          if (zipPackAtlas != null)
          {
            hasLocale = true;
            loadedLocale = requiredLocale;
            zipPackedAtlases.Add(zipPackAtlas);
          }
        }

        // FinishLoad runs only after the coroutine has handled every atlas.
        yield return ProcessPackedResourcesAsync(zipPackedAtlases, events);

        FinishLoad();

        events.OnLoadingProgress.Invoke(Type, Key, 1f);
      }
    }

    /// <summary>
    /// Decodes the atlases in a two-stage pipeline. Iteration i starts task i, applies the finished
    /// result of task i-1 on this thread, then blocks until task i ends, and the extra iteration
    /// handles the last result. With two atlases: i=0 starts t0 and waits; i=1 starts t1, applies
    /// t0 and waits; i=2 applies t1.
    /// </summary>
    private void ProcessPackedResources(IList<ZipPackedAtlas> zipPackedAtlases)
    {
      for (var i = 0; i < zipPackedAtlases.Count; ++i)
      {
        var curZipPackAtlas = zipPackedAtlases[i];
        // curZipPackAtlas is declared inside the loop, so each lambda captures its own atlas and
        // not one shared variable.
        _zipLoadTasks.Add(new UnityTask<TextureAtlasData>(() => PackedResourceHelper.GetTextureData(curZipPackAtlas)));
      }

      for (var i = 0; i < _zipLoadTasks.Count + 1; i++)
      {
        UnityTask<TextureAtlasData> backgroundTask = null;
        if (i < _zipLoadTasks.Count)
        {
          backgroundTask = _zipLoadTasks[i];

          backgroundTask.Start();
        }

        if (i > 0)
        {
          var task = _zipLoadTasks[i - 1];
          // A task that is not Finished is logged and its atlas is skipped, so the load can end
          // with fewer textures or with no sprite.
          if (task.State == UnityTaskState.Finished)
          {
            var result = task.Result;

            // Textures are recorded only when ApplyTextureData reports success. The optional alpha
            // texture is tracked alongside so that both are destroyed later.
            if (PackedResourceHelper.ApplyTextureData(result))
            {
              loadedTextures.Add(result.texture);
              if (result.alphaTexture != null)
                loadedTextures.Add(result.alphaTexture);
              CreateSpriteFromAtlasData(result);
            }
          }
          else
          {
            Debug.LogErrorFormat("Task state = {0}!", task.State);
          }
        }

        // Blocking here guarantees that the next iteration finds task i finished.
        if (backgroundTask != null)
          backgroundTask.Wait();
      }
      // Emptying the list leaves nothing from this load for the next load or for DestroyResources.
      _zipLoadTasks.Clear();
    }

    /// <summary>
    /// Coroutine form of the same pipeline: it yields frames instead of blocking. Progress advances
    /// by 1/(2 × count), once when a result is taken and once after it is applied. With two atlases
    /// each step is 0.25, reported as 0.25, 0.5, 0.75 and 1.
    /// </summary>
    private IEnumerator ProcessPackedResourcesAsync(IList<ZipPackedAtlas> zipPackedAtlases, IResourceManagerEvents events)
    {
      for (var i = 0; i < zipPackedAtlases.Count; ++i)
      {
        var curZipPackAtlas = zipPackedAtlases[i];
        _zipLoadTasks.Add(new UnityTask<TextureAtlasData>(() => PackedResourceHelper.GetTextureData(curZipPackAtlas)));
      }

      // With no atlases there is nothing to report, and the step would otherwise be computed from
      // a zero count, so the coroutine ends here.
      if (_zipLoadTasks.Count == 0)
        yield break;

      var progress = 0f;
      var progressStep = 1f / (_zipLoadTasks.Count * 2);

      for (var i = 0; i < _zipLoadTasks.Count + 1; i++)
      {
        UnityTask<TextureAtlasData> backgroundTask = null;
        if (i < _zipLoadTasks.Count)
        {
          backgroundTask = _zipLoadTasks[i];

          backgroundTask.Start();
        }

        if (i > 0)
        {
          var task = _zipLoadTasks[i - 1];
          if (task.State == UnityTaskState.Finished)
          {
            var result = task.Result;
            events.OnLoadingProgress.Invoke(Type, Key, progress += progressStep);

            if (PackedResourceHelper.ApplyTextureData(result))
            {
              loadedTextures.Add(result.texture);
              if (result.alphaTexture != null)
                loadedTextures.Add(result.alphaTexture);
              CreateSpriteFromAtlasData(result);
            }

            events.OnLoadingProgress.Invoke(Type, Key, progress += progressStep);
          }
          else
          {
            Debug.LogErrorFormat("Task state = {0}!", task.State);
          }

        }

        if (backgroundTask != null)
        {
          // WaitWhile re-checks the state each frame, so the main thread keeps running while the
          // task decodes. A task that has already stopped still costs one frame through yield
          // return null.
          if (backgroundTask.State == UnityTaskState.Running)
            yield return new WaitWhile(() => backgroundTask.State == UnityTaskState.Running);
          else
            yield return null;
        }
      }
      _zipLoadTasks.Clear();
    }

    /// <summary>
    /// Every entry parsed from the atlas's raw sprite data overwrites loadedSprite. Only the last
    /// entry's LoadedSprite is kept, and a failing last entry leaves it null.
    /// </summary>
    private void CreateSpriteFromAtlasData(TextureAtlasData atlasData)
    {
      var dataFromStrings = ResourceHelper.GetSpriteDataFromStrings(atlasData.textureName, atlasData.spritesRawData, null);
      foreach (var spriteData in dataFromStrings)
        loadedSprite = CreateLoadedSprite(atlasData.texture, spriteData, atlasData.materialSprite, atlasData.materialUI, atlasData.langCode, FullKey);
    }

    /// <summary>
    /// Builds a Sprite and a LoadedSprite wrapper from one atlas entry. Returns null when the entry
    /// lies outside the texture or Sprite.Create fails.
    /// </summary>
    public LoadedSprite CreateLoadedSprite(Texture2D atlasTexture, SpriteData spriteData, Material spriteMaterial, Material uiMaterial, string languageName, string groupName)
    {
      // Atlas entries measure Y from the top, while Unity rects start at the bottom left, so the
      // row is flipped. In a 1024-high texture, an entry at Y=100 with height 50 gets y = 1024 -
      // 50 - 100 = 874.
      var num = atlasTexture.height - spriteData.Height - spriteData.Y;
      // A negative y means the entry runs past the bottom edge. Only the flipped y and X are
      // checked against the texture, not the right or top edge.
      if (num < 0 || num >= atlasTexture.height || spriteData.X >= atlasTexture.width)
      {
        Debug.LogErrorFormat("SpriteResource: Wrong sprite data for sprite '{0}' in atlas texture '{1}'!\nx={2}, y={3}, width={4}, height={5}, texture width={6}, texture height={7}", spriteData.Name, atlasTexture.name, spriteData.X, num, spriteData.Width, spriteData.Height, atlasTexture.width, atlasTexture.height);
        return null;
      }

      // Rotated entries get pivot (1,0), the bottom-right corner, instead of the bottom-left.
      // Their bounds then reach left of the origin, which the min.x check below reports.
      var sprite = CreateSprite(spriteData.Name, atlasTexture, new Rect(spriteData.X, num, spriteData.Width, spriteData.Height), spriteData.Rotated ? new Vector2(1f, 0.0f) : Utils.vector2Zero, spriteData.Borders);
      if (sprite == null)
      {
        Debug.LogErrorFormat("SpriteResource: Can't create sprite '{0}'!", spriteData.Name);
        return null;
      }
      var bounds = sprite.bounds;
      var min = bounds.min;
      if ((double) min.x < 0.0)
        Debug.LogWarningFormat("SpriteResource: Rotated sprite detected! You should update resources. Name: {0} Group: {1} Language: {2}", sprite.name, groupName, languageName);
      // The wrapper records the profile, language and group, so callers can see what was actually
      // loaded.
      var instance = ScriptableObject.CreateInstance<LoadedSprite>();
      instance.language = languageName;
      instance.groupName = groupName;
      instance.profile = loadedProfile;
      instance.sprite = sprite;
      instance.spriteMaterial = spriteMaterial;
      instance.uiMaterial = uiMaterial;
      instance.hideFlags = HideFlags.DontSave;
      instance.type = type;
      return instance;
    }

    private Sprite CreateSprite(string spriteName, Texture2D texture, Rect rect, Vector2 pivot, Vector4 border)
    {
      // The loaded profile's Ppu sets pixels per unit. Zero extrusion and a FullRect mesh keep the
      // quad to the exact rect, and the border feeds nine-slice scaling.
      var sprite = Sprite.Create(texture, rect, pivot, loadedProfile.Ppu, 0U, SpriteMeshType.FullRect, border);
      if (sprite == null)
      {
        Debug.LogErrorFormat("SpriteResource: Can't create sprite '{0}'!", spriteName);
        return null;
      }
      sprite.name = spriteName;
      sprite.hideFlags = HideFlags.DontSave;
      return sprite;
    }

    /// <summary>
    /// When no sprite was built, isLoaded stays false and LoadEndTime unchanged. Otherwise the
    /// mismatch warnings are diagnostic only, and the resource still counts as loaded.
    /// </summary>
    private void FinishLoad()
    {
      if (loadedSprite == null)
      {
        Debug.LogErrorFormat("SpriteResource: Nothing was loaded for resource '{0}'. Please update resources!", FullKey);
        return;
      }
      // A locale mismatch is reported only when a locale atlas was found.
      if (!string.IsNullOrEmpty(loadedLocale) && hasLocale && loadedLocale != requiredLocale)
        Debug.LogWarningFormat("SpriteResource: '{0}' profile with '{1}' locale was loaded instead of '{2}' locale for resource '{3}'!", loadedProfile.Name, loadedLocale, requiredLocale, FullKey);
      if (loadedProfile != null && loadedProfile.Name != requiredProfile.Name)
        Debug.LogWarningFormat("SpriteResource: '{0}' profile was loaded instead of '{1}' profile for resource '{2}'!", loadedProfile.Name, requiredProfile.Name, FullKey);
      LoadEndTime = Time.realtimeSinceStartup;
      isLoaded = true;
    }

    /// <summary>
    /// Unity calls this when the object is destroyed. The isDestroyed guard makes it do nothing
    /// after Unload.
    /// </summary>
    private void OnDestroy()
    {
      DestroyResources();
    }

    /// <summary>
    /// Wraps an already created Sprite. It skips the atlas checks and always tags the result as
    /// ResourceType.Sprite, not the resource's own type.
    /// </summary>
    protected LoadedSprite CreateLoadedSprite(Sprite sprite, Material spriteMaterial, Material uiMaterial, string languageName, string groupName)
    {
      var instance = ScriptableObject.CreateInstance<LoadedSprite>();
      instance.language = languageName;
      instance.profile = loadedProfile;
      instance.sprite = sprite;
      instance.spriteMaterial = spriteMaterial;
      instance.uiMaterial = uiMaterial;
      instance.hideFlags = HideFlags.DontSave;
      instance.type = ResourceType.Sprite;
      instance.groupName = groupName;
      return instance;
    }
  }
}
