/*
 * Loads fonts as a .fontsettings asset from asset bundles plus a PNG atlas read from a zip pack,
 * links the two through a new material, and caches the result by key with per-recipient reference
 * counts. Both loaders first reuse a cached font by adding a reference, or delete it when a forced
 * reload is requested. The coroutine loader reads the atlas bytes inside a UnityTask and checks
 * the cache again afterwards. Unloading drops a reference and deletes the font's material, texture
 * and wrapper objects once the count reaches zero, or at once when forced.
 */
using System.Collections;
using System.Collections.Generic;
using CI.TaskParallel;
using ObleNia.ResourceSystem.Events;
using ObleNia.ResourceSystem.Internal;
using ObleNia.ResourceSystem.Internal.Font;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
	/// <summary>
	/// Font-ресурсы.
	/// </summary>
	public class FontResManager : ScriptableObject, IResManager<IFontResource>, IResManager<IResource>
	{
        #region Members

        #pragma warning disable 649
        /// <summary>
        /// Every lookup goes through HasKey on this dictionary, and entries are added or removed
        /// only by the load and unload methods.
        /// </summary>
        [SerializeField]
		protected SerializableFontResourcesDictionary fonts = new SerializableFontResourcesDictionary();

        private readonly IResourceManagerEvents _events = new ResourceManagerEvents();
		#pragma warning restore 649

        #endregion


        #region Interface region

        /// <inheritdoc/>
        public IFontResource GetResource(string key)
		{
			if (HasKey(key))
			{
				return fonts[key].Resource;
			}
			// A missing font is logged and yields null.
			Debug.LogErrorFormat("FontResManager: Font '{0}' isn't found!", key);
			return null;
        }
        IResource IResManager<IResource>.GetResource(string key)
        {
            return GetResource(key);
        }

        /// <inheritdoc/>
        public bool HasResource(string key, object recipient)
		{
			if (HasKey(key))
			{
				// A null recipient only asks whether the font is loaded at all.
				return recipient == null || fonts[key].Refs.HasReference(recipient);
			}

		    return false;
        }

        /// <inheritdoc/>
        public bool LoadResource(string key, object recipient, bool forceLoad = false, bool showLog = true)
		{
			if (HasKey(key))
			{
				var oldRes = fonts[key];
				if (forceLoad)
				{
					// With checkReference off, DeleteFontData always destroys the old font here,
					// even if other recipients still reference it; if the reload then fails, no
					// font is left under the key.
					if (DeleteFontData(oldRes, recipient, true, false))
					{
					    fonts.Remove(key);
                    }
				}
				else
				{
					// A cached hit only adds the recipient; no event fires on this path.
					oldRes.Refs.AddReference(recipient, key);
					return true;
				}
			}

			FontResourceInternal bundle = InternalLoadResource(key, showLog, recipient);
		    if (bundle == null)
		    {
		        return false;
		    }
            // Dictionary Add throws on an existing key; the block above has either returned or
            // removed that key.
            fonts.Add(key, bundle);
            Events.OnResourceLoaded.Invoke(bundle.Resource);
            return true;
        }

        /// <inheritdoc/>
        public IEnumerator LoadResourceAsync(string key, object recipient, bool forceLoad = false, bool showLog = true)
		{
			if (HasKey(key))
			{
				var oldRes = fonts[key];
				if (forceLoad)
				{
					if (DeleteFontData(oldRes, recipient, true, false))
					{
						fonts.Remove(key);
					}
				}
				else
				{
					oldRes.Refs.AddReference(recipient, key);
				    Events.OnLoadingProgress.Invoke(ResourceType.Font, key, 1);
                    Events.OnResourceLoaded.Invoke(oldRes.Resource);
                    yield break;
				}
			}

			float loadingAudioStartTime = Time.realtimeSinceStartup;
			string fontRootPath = ResPathsProvider.Instance.GetResourcePath(ResourceType.Font, key, false);
			if (fontRootPath == null)
			{
				if (showLog)
				{
					Debug.LogErrorFormat("FontResManager: Resource path for font: '{0}' isn't found!", key);
				}
			    yield break;
			}
            string fontPath = GetFontResourceFileName(key, fontRootPath);
			// The font asset loads in its own coroutine, and this loader waits on it.
			var loadFontTask = CoroutineStarter.StartCoroutine<Font>(AssetBundlesManager.Instance.LoadAsync<Font>(fontPath));
		    yield return loadFontTask.Coroutine;
			Font font = loadFontTask.ReturnVal;
			if (font == null)
			{
				if (showLog)
				{
					Debug.LogErrorFormat("FontResManager: Can't load font by path: '{0}'!", fontPath);
				}
                yield break;
			}
		    // Half progress marks the font asset as loaded; the texture steps follow.
		    Events.OnLoadingProgress.Invoke(ResourceType.Font, key, 0.5f);
		    string fontZipName;
		    string fontZipNameTmp;
		    // Derives the zip pack name for this font's PNG textures from the active graphics
		    // profile; the second output is not used here.
		    PackedResourceHelper.GetPackedGraphResourcesNames(key, null, AppGlobal.GraphResProfile, GraphResourcesFormats.png, out fontZipName, out fontZipNameTmp);
            if (string.IsNullOrEmpty(fontZipName))
            {
                Debug.LogErrorFormat("FontResManager: Can't load font textures for font: '{0}'!", key);
                yield break;
            }
			// The pack is opened with this manager as its owner and is released right after the
			// atlas read, whether or not the read succeeded.
			var graphZipPack = ZipPacksManager.TryToLoadZipPack(fontRootPath, fontZipName, this);
			if (graphZipPack == null || !graphZipPack.Init())
			{
				yield break;
            }
			// Only the byte read from the pack runs inside the task; texture and material creation
			// stay in the coroutine after the wait.
			var getFontTextureTask = new UnityTask<byte[]>(() =>
		    {
		        return graphZipPack.TryGetEntryData(key + ".png");
            });
            getFontTextureTask.Start();
			// WaitWhile checks once per frame until the task leaves Running; any state other than
			// Finished counts as a failure below.
			yield return new WaitWhile(() => getFontTextureTask.State == UnityTaskState.Running);
			ZipPacksManager.TryToUnLoadZipPack(fontZipName, this);
		    if (getFontTextureTask.State != UnityTaskState.Finished)
		    {
                Debug.LogErrorFormat("FontResManager: Something is wrong while reading font texture from pack: '{0}'!", fontZipName);
                yield break;
            }
            if (getFontTextureTask.Result == null)
            {
                Debug.LogErrorFormat("FontResManager: Font texture data is NULL: '{0}'!", fontZipName);
                yield break;
            }
            // Another load of the same key may have finished while this one was yielding; reuse
            // it and only add a reference.
            if (HasKey(key))
            {
                fonts[key].Refs.AddReference(recipient, key);
                Events.OnLoadingProgress.Invoke(ResourceType.Font, key, 1);
                Events.OnResourceLoaded.Invoke(fonts[key].Resource);
                yield break;
            }

            // Texture decoding comes after the cache check, so a duplicate load builds no texture.
            Texture2D texture = TextureLoader.LoadTexture(getFontTextureTask.Result, GraphResourcesFormats.png);
			if (texture == null)
			{
			    yield break;
			}
			// For example, pack "ui" and key "main" give the name "ui:main.png".
			texture.name = fontZipName + ':' + key + ".png";
            // Each font gets its own copy of the sprite material carrying its atlas;
            // DeleteFontData later destroys both through font.material.
            var material = new Material(PackedResourceHelper.SpriteMaterial);
            material.mainTexture = texture;
            material.hideFlags = HideFlags.DontSave;
            font.material = material;

		    var res = CreateInstance<FontResourceInternal>();
			res.Init(key, font, recipient, true, loadingAudioStartTime);
			fonts.Add(key, res);
		    Events.OnLoadingProgress.Invoke(res.Resource.Type, res.Resource.Key, 1);
            Events.OnResourceLoaded.Invoke(res.Resource);
		}

		/// <inheritdoc/>
		public bool UnLoadResource(string key, object recipient, bool force = false, bool showLog = true)
		{
			if (HasKey(key))
			{
				FontResourceInternal fontResource = fonts[key];
                // A recipient without a reference makes this return false and leaves the font
                // untouched, even with force set.
                if (!fontResource.Refs.RemoveReference(recipient, key))
				{
					return false;
                }
				// Returns true only when the font is deleted; dropping a reference while others
				// remain returns false.
				if (force || fontResource.Refs.Count == 0)
				{
					if (!DeleteFontData(fontResource, recipient, force, false))
					{
						return false;
					}
					fonts.Remove(key);
					return true;
				}
			}			
			return false;
        }
        
		/// <inheritdoc/>
		public bool UnLoadAllResources(object recipient, bool force = false, bool showLog = true)
		{
			if (fonts.Count == 0)
			{
				return false;
            }
            // Keys are gathered first and removed after the loop, because removing from the
            // dictionary during foreach would throw.
            var keys = new List<string>(fonts.Count);
			foreach (var font in fonts)
			{
				// The reference check is always on, so without force only fonts this recipient
				// references are deleted.
				if (DeleteFontData(font.Value, recipient, force, true))
				{
					keys.Add(font.Key);
				}
			}
			foreach (var key in keys)
			{
				fonts.Remove(key);
            }

			if (showLog)
			{
				Debug.Log("FontResManager: All resources are unloaded.");
            }
			// True when at least one font was deleted.
			return keys.Count > 0;
        }

		/// <inheritdoc/>
		public ICollection<string> GetKeys()
		{
			// Every font key known to the path provider, loaded or not.
			ICollection<string> result = ResPathsProvider.Instance.GetResourcesKeys(ResourceType.Font);
			return result;
        }

		/// <inheritdoc/>
		public ICollection<string> GetLoadedKeys()
		{
			return fonts.Keys;
        }

        /// <inheritdoc/>
        public IResourceManagerEvents Events
        {
            get { return _events; }
        }

        #endregion


        #region Other region

        /// <summary>
        /// Returns false only when checkReference is set, force isn't, and the recipient holds no
        /// reference. Otherwise it destroys whatever parts exist, logs a missing font, material or
        /// texture without stopping, and returns true; the caller removes the cache entry.
        /// </summary>
        private bool DeleteFontData(FontResourceInternal fontResource, object recipient, bool force, bool checkReference)
		{
			if (checkReference && !force && !fontResource.Refs.HasReference(recipient))
			{
				return false;
            }
			if (fontResource.Resource.Font == null)
			{
				Debug.LogErrorFormat("Font '{0}' is null.", fontResource.Resource.Key);
			}
			Material mat = fontResource.Resource.Font != null ? fontResource.Resource.Font.material : null;
			if (mat == null || mat.mainTexture == null)
			{
				Debug.LogErrorFormat("Texture or material for font '{0}' is NULL!", fontResource.Resource.Key);
            }
			if (mat != null)
			{
				ResourceHelper.Destroy(mat.mainTexture);
				ResourceHelper.Destroy(mat);
            }
			DestroyFontScriptResources(fontResource);

			return true;
		}

		/// <summary>
		/// Destroys the public resource, its RefCounter and the internal wrapper, the three objects
		/// held for a loaded font.
		/// </summary>
		private void DestroyFontScriptResources(FontResourceInternal fontResource)
		{
			ResourceHelper.Destroy(fontResource.Resource);
			ResourceHelper.Destroy(fontResource.Refs);
			ResourceHelper.Destroy(fontResource);
        }

		/// <summary>
		/// Follows the same steps as the coroutine loader but returns the new resource without
		/// caching it; LoadResource adds it and fires the event. Any failure returns null.
		/// </summary>
		private FontResourceInternal InternalLoadResource(string key, bool showLog, object recipient)
		{
		    var loadingAudioStartTime = Time.realtimeSinceStartup;
		    var fontRootPath = ResPathsProvider.Instance.GetResourcePath(ResourceType.Font, key, true);
			if (fontRootPath == null)
			{
				if (showLog)
				{
                    Debug.LogErrorFormat("FontResManager: Resource path for font: '{0}' isn't found!", key);
                }
				return null;
            }

            string fontPath = GetFontResourceFileName(key, fontRootPath);
            Font font = AssetBundlesManager.Instance.Load<Font>(fontPath);
			if (font == null)
			{
				if (showLog)
				{
					Debug.LogErrorFormat("FontResManager: Can't load font by path: '{0}'!", fontPath);
				}
				return null;
			}
		    string fontZipName;
		    string fontZipNameTmp;
		    PackedResourceHelper.GetPackedGraphResourcesNames(
		        key, null, AppGlobal.GraphResProfile, GraphResourcesFormats.png,
		        out fontZipName, out fontZipNameTmp);
		    if (string.IsNullOrEmpty(fontZipName))
		    {
                Debug.LogErrorFormat("FontResManager: Can't load font textures for font: '{0}'!", key);
                return null;
            }
            var graphZipPack = ZipPacksManager.TryToLoadZipPack(fontRootPath, fontZipName, this);
			if (graphZipPack == null || !graphZipPack.Init())
			{
				return null;
            }
		    var data = graphZipPack.TryGetEntryData(key + ".png");
            // The pack is released before the data is checked, so it is freed on the failure path
            // too.
            ZipPacksManager.TryToUnLoadZipPack(fontZipName, this);
		    if (data == null)
		    {
                Debug.LogErrorFormat("FontResManager: Font texture data is NULL: '{0}'!", fontZipName);
                return null;
            }

            var texture = TextureLoader.LoadTexture(data, GraphResourcesFormats.png);
			if (texture == null)
			{
				if (showLog)
				{
                    Debug.LogErrorFormat("FontResManager: Can't load texture by path: '{0}'!", graphZipPack);
                }
				return null;
            }
		    texture.name = fontZipName + ':' + key + ".png";
		    var material = new Material(PackedResourceHelper.SpriteMaterial);
		    material.mainTexture = texture;
		    material.hideFlags = HideFlags.DontSave;
		    font.material = material;

            var res = CreateInstance<FontResourceInternal>();
			res.Init(key, font, recipient, false, loadingAudioStartTime);
			return res;
		}

		private bool HasKey(string key)
		{
			return fonts.ContainsKey(key);
        }

        private string GetFontResourceFileName(string key, string fontRootPath)
        {
            GraphProfile prof = AppGlobal.GraphResProfile;
            // For example, root "fonts/", key "main" and a 1024x768 profile give
            // "fonts/main_1024x768_png.fontsettings".
            string fontPath = string.Format("{0}{1}_{2}x{3}_png.fontsettings", fontRootPath, key, prof.Resolution.x, prof.Resolution.y);
            return fontPath;
        }

        private void OnDestroy()
        {
            // A forced unload skips the reference check in DeleteFontData, so every cached font is
            // deleted when Unity destroys this asset.
            UnLoadAllResources(null, true);
        }

        #endregion
    }
}
