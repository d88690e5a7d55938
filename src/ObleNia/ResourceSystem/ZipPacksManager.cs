/*
 * Keeps a static, case-insensitive cache of opened ZipPacks, each paired with a RefCounter of the
 * objects using it. A load returns the cached pack and adds a reference, or opens it afresh. A
 * fresh pack is found by its md5-stamped name, either inside the APK pack set up by InitAndroidApk
 * or as a file in the persistent data folder. Only packs that pass Init are cached. An unload
 * drops one reference and removes the pack from the cache when none remain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    public static class ZipPacksManager
    {
        static readonly Dictionary<string, Tuple<RefCounter, ZipPack>> CachedZipPacks = new Dictionary<string, Tuple<RefCounter, ZipPack>>(System.StringComparer.OrdinalIgnoreCase);

        public static readonly string ZipPackFolderName = "ZipPacks";
        static readonly int AssetsGamedataLength = "Assets/GameData".Length;
        public static readonly string ZipPacksStreamingAssetsPath = AssetBundlesManager.AssetBundlesStreamingAssetsPath;
        public static readonly string ZipPacksPersistentDataPath = Utils.PathCombine(Application.persistentDataPath, ZipPackFolderName);
        public static ZipPack ApkZipPack { get; private set; }
        /// <summary>
        /// Opens the application data path itself as a zip, which lets later loads read packs
        /// stored inside it. Packs inside it cannot load until this succeeds.
        /// </summary>
        public static bool InitAndroidApk()
        {
            ApkZipPack = new ZipPack(Application.dataPath);
            if (!ApkZipPack.Init())
                return false;
            Debug.LogFormat("APK was opened at path: '{0}'", Application.dataPath);
            return true;
        }

        public static string GetActualResourcePathName(string resourceName)
        {
            // Files that are not internal get null. Internal ones get their path under the
            // streaming assets folder.
            if (!AssetBundlesManager.IsInternalFile(resourceName))
            {
                return null;
            }
            return Utils.PathCombine(ZipPacksStreamingAssetsPath, resourceName);
        }

        public static ZipPack TryToLoadZipPack(string basePath, string zipPackName, object refObject)
        {
            ZipPack zipPack = null;
            Tuple<RefCounter, ZipPack> cachedPack;
            CachedZipPacks.TryGetValue(zipPackName, out cachedPack);
            // A cached pack is returned at once with one more reference, so the file is not
            // reopened.
            if (cachedPack != null)
            {
                zipPack = cachedPack.Item2;
                if (zipPack != null)
                {
                    cachedPack.Item1.AddReference(refObject);
                    return zipPack;
                }
            }

            // Files-info is queried by the lowercased name. Its md5 goes into the real file name,
            // so "Level1" with md5 "abc" becomes "Level1_abc.zip".
            var zipPackFileName = zipPackName.ToLower() + ".zip";
            var fileInfo = AssetBundlesManager.ResourceFilesInfo.GetFileInfo(zipPackFileName);
            if (fileInfo == null)
            {
                return null;
            }
            var md5 = fileInfo.md5;

            var fileName = $"{zipPackName}_{md5}.zip";
            if (AssetBundlesManager.IsInternalFile(fileName))
            {
                if (ApkZipPack != null)
                {
                    // In-APK packs are read from "assets/Packs/" under the lowercased name, with
                    // no md5, and held in memory. The "APK:" prefix only labels them.
                    var fullFilePath = $"assets/Packs/{zipPackFileName}";
                    Debug.LogFormat("Zip path inside APK: '{0}'", fullFilePath);
                    var zipMemHolder = ApkZipPack.TryGetEntryDataPtr(fullFilePath);
                    if (zipMemHolder != null)
                    {
                        var zipPackPath = "APK:" + zipPackFileName;
                        zipPack = new ZipPack(zipPackPath, zipMemHolder);
                    }
                }
            }
            else
            {
                // For a local-storage pack a ZipPack is opened from the file path when the file
                // exists.
                var pathToExternalZip = Utils.PathCombine(ZipPacksPersistentDataPath, fileName);
                if (File.Exists(pathToExternalZip))
                {
                    Debug.LogFormat("External zip path: '{0}'", pathToExternalZip);
                    zipPack = new ZipPack(pathToExternalZip);
                }
                else
                {
                    Debug.LogFormat("Can't find zip at path: '{0}'", pathToExternalZip);
                }
            }

            if (zipPack == null)
            {
                return null;
            }

            if (zipPack.Init())
            {
                // The new counter starts with this caller's reference. A pack whose Init fails is
                // never cached, and the caller gets null.
                cachedPack = new Tuple<RefCounter, ZipPack>(ScriptableObject.CreateInstance<RefCounter>(), zipPack);
                cachedPack.Item1.AddReference(refObject);
                CachedZipPacks[zipPackName] = cachedPack;
            }
            else
            {
                zipPack = null;
            }

            return zipPack;
        }

        public static bool TryToUnLoadZipPack(string zipPackName, object refObject)
        {
            // Returns false for an empty name or an uncached pack, and true once the reference is
            // dropped or the pack is removed.
            if (string.IsNullOrEmpty(zipPackName))
            {
                return false;
            }

            Tuple<RefCounter, ZipPack> cachedPack;
            CachedZipPacks.TryGetValue(zipPackName, out cachedPack);
            if (cachedPack == null)
            {
                return false;
            }

            var refCounter = cachedPack.Item1;
            refCounter.RemoveReference(refObject);
            // While other references remain, only this one is dropped.
            if (refCounter.Count > 0)
            {
                return true;
            }

            var zipPack = cachedPack.Item2;
            if (zipPack == null)
            {
                Debug.LogErrorFormat("Can't unload ZipPack with name '{0}'. ZipPack is not loaded!", zipPackName);
                return false;
            }

            // The last reference is gone: the pack leaves the cache, and its finalizer frees the
            // memory it holds.
            CachedZipPacks.Remove(zipPackName);
            return true;
        }
    }
}
