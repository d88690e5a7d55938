/*
 * Finds sprite-atlas entries inside zip packs, reads each atlas's sprite list and texture bytes
 * into a TextureAtlasData, then turns that data into textures and per-atlas materials.
 * GetZipPackAtlas or GetZipPackAtlases produce ZipPackedAtlas descriptors. GetTextureData reads
 * the pack entries for one descriptor and creates no Unity objects. ApplyTextureData must run
 * after it, because it consumes the bytes that step filled in, builds the Texture2D objects and
 * clones the shared default materials. The lower helpers pick which zip packs to open from a key,
 * a locale and a graphics profile, and prefer a locale-specific pack when the locale differs from
 * AppGlobal.LangCodeInternal.
 */
using UnityEngine;
using Object = UnityEngine.Object;
using System;
using System.IO;
using System.Collections.Generic;
using CI.TaskParallel;
using Path = System.IO.Path;

namespace ObleNia.ResourceSystem
{
    public static class PackedResourceHelper
    {
        private static readonly string LogPrefix = "PackedResourceHelper: ";
		private static Material _spriteMaterial;
        public static Material SpriteMaterial
        {
            // Cached after the first load that returns a material; if Resources.Load returns null,
            // the getter tries again on every access because ?? sees null again.
            get { return _spriteMaterial ?? (_spriteMaterial = LoadMaterial("Sprites")); }
        }

		private static Material _uiMaterial;
        public static Material UiMaterial
        {
            // Uses the same lazy caching as SpriteMaterial, loaded from the "UI" resource.
            get { return _uiMaterial ?? (_uiMaterial = LoadMaterial("UI")); }
        }

        /// <summary>
        /// When the resource is missing this only logs a warning, and callers get the null
        /// unchanged.
        /// </summary>
        private static Material LoadMaterial(string materialName)
        {
            var material = Resources.Load<Material>(materialName);
            if (material == null)
            {
                Debug.LogWarningFormat(LogPrefix + "Something is wrong with '{0}' default material!", materialName);
            }
            return material;
        }

		public static ZipPackedAtlas GetZipPackAtlas(ZipPack zipPack, string entryName, string locale, GraphResourcesFormats format)
		{
			// A .sprites list takes priority over a .txt one: with both "hero.sprites" and
			// "hero.txt" present, the descriptor points at "hero.sprites". Returns null when
			// neither entry exists.
			var spriteListName = entryName + ".sprites";
			if (!zipPack.HasEntryName(spriteListName))
			{
				spriteListName = entryName + ".txt";
				if (!zipPack.HasEntryName(spriteListName))
				{
					return null;
				}
			}

			var atlas = new ZipPackedAtlas();
			atlas.zipPack = zipPack;
			atlas.spriteListName = spriteListName;
			atlas.atlasLocale = locale;
			atlas.atlasFormat = format;

			return atlas;
		}

        /// <summary>
        /// Equals 18, the length of the template name; entries at least this long are treated as
        /// localized sprite lists and are skipped when no locale is given.
        /// </summary>
        private static readonly int LocalizedSpriteListNameLength = "atlas_locale_0.xxx".Length;
        public static List<ZipPackedAtlas> GetZipPackAtlases(ZipPack zipPack, string locale, GraphResourcesFormats format)
        {
            // Created only when a match is found, so the method returns null rather than an empty
            // list when the pack holds no sprite lists.
            List<ZipPackedAtlas> atlases = null;
            foreach (var entryName in zipPack.EntriesNames)
            {
                if (!entryName.HasExtension(".txt") && !entryName.HasExtension(".sprites"))
                    continue;

                var spriteListName = entryName;
                var isLocalized = !string.IsNullOrEmpty(locale);
                // With no locale, "ui_0.txt" (8 chars) is kept while "atlas_locale_0.txt" (18
                // chars) is skipped; with a locale, every sprite list is kept.
                if (!isLocalized && (spriteListName.Length >= LocalizedSpriteListNameLength))
                    continue;

                // Descriptors built without a locale are tagged with the internal language code.
                var corLocale = isLocalized ? locale : AppGlobal.LangCodeInternal;

                if (atlases == null)
                {
                    atlases = new List<ZipPackedAtlas>();
                }
                atlases.Add(new ZipPackedAtlas { zipPack = zipPack, spriteListName = spriteListName, atlasLocale = corLocale, atlasFormat = format });
            }
            return atlases;
        }

        public static TextureAtlasData GetTextureData(ZipPackedAtlas zipPackedAtlas)
        {
            if (zipPackedAtlas == null)
            {
                Debug.LogErrorFormat(LogPrefix + "zipPackedAtlas is null!");
                return null;
            }
            var spriteListName = zipPackedAtlas.spriteListName;
            var zipPack = zipPackedAtlas.zipPack;
            var locale = zipPackedAtlas.atlasLocale;
            var format = zipPackedAtlas.atlasFormat;

            // Texture entry names are derived from the sprite list name: "atlas_0.sprites" with
            // png gives "atlas_0.png", and with etc it gives "atlas_0.etc" plus
            // "atlas_0_alpha.etc". GetFileNameWithoutExtension also drops any folder part of the
            // entry name.
            var atlasName = Path.GetFileNameWithoutExtension(spriteListName);
            var textName = atlasName + '.' + format;

            var rawText = zipPack.TryGetEntryStrings(spriteListName);
            if (rawText == null)
            {
                Debug.LogErrorFormat(LogPrefix + "Can't read sprite data: '{0}'!", zipPack.Path + '/' + spriteListName);
                return null;
            }

            UnmanagedMemHolder textureMembPtr = null;
            byte[] textureBytes = null;
            // PNG data is read into a managed array; other formats go into an unmanaged holder,
            // which ApplyTextureData frees after loading.
            if (format == GraphResourcesFormats.png)
            {
                textureBytes = zipPack.TryGetEntryData(textName);
            }
            else
            {
                textureMembPtr = zipPack.TryGetEntryDataPtr(textName);
            }

            // A missing texture fails the whole atlas, while a missing alpha entry below only
            // leaves the alpha texture out.
            if (textureBytes == null && textureMembPtr == null)
            {
                var corruptedPath = zipPack.Path + '/' + textName;
                Debug.LogErrorFormat(LogPrefix + "Can't read texture data: '{0}'!", corruptedPath);
                return null;
            }

            var alphaName = atlasName + "_alpha." + format;
            UnmanagedMemHolder alphaMembPtr = null;
            // Only etc and pvr look for a separate alpha texture.
            if (format == GraphResourcesFormats.etc || format == GraphResourcesFormats.pvr)
            {
                alphaMembPtr = zipPack.TryGetEntryDataPtr(alphaName);
            }

            // Keys are prefixed with the pack name, so atlases with the same name in different
            // packs get distinct texture names.
            var textureKey = zipPack.Name + ':' + textName;
            var alphaTextureKey = alphaMembPtr == null ? null : zipPack.Name + ':' + alphaName;

            var atlasData = new TextureAtlasData();
            atlasData.textureName = textureKey;
            atlasData.textureBytes = textureBytes;
            atlasData.textureBytesHolder = textureMembPtr;
            atlasData.alphaTextureName = alphaTextureKey;
            atlasData.alphaTextureBytesHolder = alphaMembPtr;
            atlasData.spritesRawData = rawText;
            atlasData.langCode = locale;
            atlasData.textureFormat = format;

            return atlasData;
        }

        /// <summary>
        /// Returns false only for null input; a texture that fails to load still yields true, with
        /// a null texture and materials that carry no alpha map.
        /// </summary>
        public static bool ApplyTextureData(TextureAtlasData atlasData)
        {
            if (atlasData == null)
            {
                return false;
            }

            Texture2D texture = null;
            if (atlasData.textureBytes != null)
            {
                texture = TextureLoader.LoadTexture(atlasData.textureBytes, atlasData.textureFormat);
                // The raw bytes are dropped once loaded, so the atlas data no longer holds them;
                // the holder branch frees its unmanaged memory the same way.
                atlasData.textureBytes = null;
            }
            else if (atlasData.textureBytesHolder != null)
            {
                texture = TextureLoader.LoadTexture(atlasData.textureBytesHolder, atlasData.textureFormat);
                atlasData.textureBytesHolder.Free();
            }
            if (texture != null)
            {
                texture.name = atlasData.textureName;
            }

            Texture2D alphaTexture = null;
            if (atlasData.alphaTextureBytesHolder != null)
            {
                alphaTexture = TextureLoader.LoadTexture(atlasData.alphaTextureBytesHolder, atlasData.textureFormat);
                atlasData.alphaTextureBytesHolder.Free();
            }
            if (alphaTexture != null)
            {
                alphaTexture.name = atlasData.alphaTextureName;
            }

            atlasData.texture = texture;
            atlasData.alphaTexture = alphaTexture;

            // Each atlas gets its own copies of the default materials, so setting the alpha
            // keyword and texture leaves the shared ones untouched. DontSave keeps the copies out
            // of saved scenes, and they are not destroyed on scene load.
            var materialSprite = new Material(SpriteMaterial) { hideFlags = HideFlags.DontSave };
            var materialUI = new Material(UiMaterial) { hideFlags = HideFlags.DontSave };

            // Instancing is switched on for the sprite material only.
            materialSprite.enableInstancing = true;
            if (alphaTexture != null)
            {
                materialSprite.EnableKeyword("SEPARATE_ALPHA_ENABLED");
                materialSprite.SetTexture("_AlphaTex", alphaTexture);
                materialUI.EnableKeyword("SEPARATE_ALPHA_ENABLED");
                materialUI.SetTexture("_AlphaTex", alphaTexture);
            }
            atlasData.materialSprite = materialSprite;
            atlasData.materialUI = materialUI;

            return true;
        }

        /// <summary>
        /// tasks must not be null; every non-null task is aborted and the list is emptied so it can
        /// be reused.
        /// </summary>
        public static void ClearZipLoadTasks(List<UnityTask<TextureAtlasData>> tasks)
        {
            if (tasks.Count == 0)
            {
                return;
            }
            foreach (var task in tasks)
            {
                if (task == null)
                    continue;
                task.Abort();
            }
            tasks.Clear();
        }

        #region helper methods

        /// <summary>
        /// Tries the locale pack first: key "ui" with locale "de" loads "ui.de" and falls back to
        /// "ui" when that returns null. With the internal language code, only "ui" is tried.
        /// </summary>
        public static ZipPack GetGraphResourceMainZipMack(string basePath, string key, string requiredLocale, Object refObj)
        {
            ZipPack zipPack;
            if (!string.Equals(requiredLocale, AppGlobal.LangCodeInternal))
            {
                var zipPackKey = key + '.' + requiredLocale;
                zipPack = ZipPacksManager.TryToLoadZipPack(basePath, zipPackKey, refObj);
                if (zipPack != null)
                    return zipPack;
            }
            zipPack = ZipPacksManager.TryToLoadZipPack(basePath, key, refObj);
            return zipPack;
        }

        public static GraphProfile GetPackedGraphResourcesNames(string key, string requiredLocale, GraphProfile requiredProfile, GraphResourcesFormats forcedFormat, out string mainZipPackName, out string localeZipPackName)
        {
            mainZipPackName = null;
            localeZipPackName = null;
            var usedProfiles = GraphProfilesConsts.ProfilesList;
            // Walks the profile list from last to first and returns on the first profile whose
            // resolution and format match requiredProfile, so later entries win over earlier
            // duplicates; returns null when none match.
            for (var i = usedProfiles.Count - 1; i >= 0; i--)
            {
                var profile = usedProfiles[i];
                if (profile.Resolution != requiredProfile.Resolution || profile.Format != requiredProfile.Format)
                    continue;
                var probeProfile = usedProfiles[i];
                // forcedFormat overrides the profile's format unless it is none, and the returned
                // profile carries the format actually used in the pack names.
                var format = (forcedFormat == GraphResourcesFormats.none) ? probeProfile.Format : forcedFormat;
                mainZipPackName = GetZipPackName(key, null, probeProfile, format);
                // localeZipPackName stays null for the internal language code.
                if (requiredLocale != AppGlobal.LangCodeInternal)
                {
                    localeZipPackName = GetZipPackName(key, requiredLocale, probeProfile, format);
                }
                if (string.IsNullOrEmpty(mainZipPackName) && string.IsNullOrEmpty(localeZipPackName))
                    continue;
                return new GraphProfile(probeProfile.Name, probeProfile.Resolution, format, probeProfile.Ppu);
            }
            return null;
        }

        /// <summary>
        /// For key "ui", a 1024x768 profile and png, the name is "ui.images_1024x768_png"; with
        /// locale "de" it is "ui.images_1024x768_png.de". A null locale or the internal code drops
        /// the suffix.
        /// </summary>
        public static string GetZipPackName(string key, string probeLocale, GraphProfile probeProfile, GraphResourcesFormats usedFormat)
        {
            if (probeLocale == null || probeLocale == AppGlobal.LangCodeInternal)
            {
                return key + ".images_" + probeProfile.Resolution.x + 'x' + probeProfile.Resolution.y + '_' + usedFormat;
            }
            return key + ".images_" + probeProfile.Resolution.x + 'x' + probeProfile.Resolution.y + '_' + usedFormat + '.' + probeLocale;
        }

        #endregion
    }
}
