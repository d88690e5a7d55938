// Stand-in for the Unity engine: asset bundles.
//
// Format: a bundle is a .zip file whose entries are asset paths, e.g.
// "assets/gamedata/gui/_locale/_common.txt" (folders need no entries of their own).
//   - GetAllAssetNames lists the entries, lower-cased, that are not scenes.
//   - Entries ending in ".unity" are scenes: a bundle with any is a streamed-scene bundle, and
//     GetAllScenePaths lists them. Their content is not read (scenes are engine content).
//   - LoadAsset(name) finds an entry by its path (any case) or by its file name without
//     extension, and makes the asset type asked for from its bytes as Resources does (TextAsset,
//     ScriptableObject from JSON, blank Texture2D/Sprite/AudioClip/Font/Material placeholders);
//     LoadAsset(name) with no type picks by extension (images, audio, else TextAsset).
//   - The manifest bundle holds an entry named "AssetBundleManifest": a JSON object mapping each
//     bundle name to the names of the bundles it depends on directly, e.g.
//     {"gui": [], "scenes/case1": ["gui"]}. LoadAsset("AssetBundleManifest") gives the
//     AssetBundleManifest: GetAllAssetBundles lists the keys, GetAllDependencies(name) the
//     direct dependencies and theirs.
// A file that is missing or is not a zip fails to load (null, with an error logged), as does a
// bundle that is already loaded from the same file and not unloaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Json;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        internal static readonly Dictionary<string, AssetBundle> s_Loaded = new Dictionary<string, AssetBundle>();
        const string ManifestEntry = "AssetBundleManifest";

        string m_Path;
        string[] m_Entries;
        readonly List<Object> m_LoadedAssets = new List<Object>();

        AssetBundle()
        {
        }

        public static AssetBundle LoadFromFile(string path)
        {
            var full = path == null ? null : Path.GetFullPath(path);
            if (full == null || !File.Exists(full))
            {
                Debug.LogErrorFormat("Unable to open archive file: {0}", path);
                return null;
            }
            if (s_Loaded.ContainsKey(full))
            {
                Debug.LogErrorFormat("The AssetBundle '{0}' can't be loaded because another AssetBundle with the same files is already loaded.", path);
                return null;
            }
            string[] entries;
            try
            {
                using (var zip = ZipFile.OpenRead(full))
                {
                    var names = new List<string>();
                    foreach (var entry in zip.Entries)
                        if (!entry.FullName.EndsWith("/"))
                            names.Add(entry.FullName);
                    entries = names.ToArray();
                }
            }
            catch (InvalidDataException)
            {
                Debug.LogErrorFormat("Unable to read header from archive file: {0}", path);
                return null;
            }
            var bundle = new AssetBundle { m_Path = full, m_Entries = entries, name = Path.GetFileName(full) };
            s_Loaded[full] = bundle;
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest(LoadFromFile(path));
            request.SetDone();
            return request;
        }

        public bool isStreamedSceneAssetBundle
        {
            get { return GetAllScenePaths().Length > 0; }
        }

        public string[] GetAllAssetNames()
        {
            return Array.ConvertAll(Array.FindAll(m_Entries, e => !IsScene(e)), e => e.ToLowerInvariant());
        }

        public string[] GetAllScenePaths()
        {
            return Array.FindAll(m_Entries, IsScene);
        }

        static bool IsScene(string entry)
        {
            return entry.EndsWith(".unity", StringComparison.OrdinalIgnoreCase);
        }

        public Object LoadAsset(string name)
        {
            return LoadAsset(name, typeof(Object));
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return LoadAsset(name, typeof(T)) as T;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            var request = new AssetBundleRequest(LoadAsset<T>(name));
            request.SetDone();
            return request;
        }

        Object LoadAsset(string name, Type type)
        {
            if (m_Destroyed)
                return null;
            var entry = FindEntry(name);
            if (entry == null)
                return null;
            Func<byte[]> read = () =>
            {
                using (var zip = ZipFile.OpenRead(m_Path))
                using (var stream = zip.GetEntry(entry).Open())
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            };
            Object asset;
            if (entry == ManifestEntry && (type == typeof(Object) || type == typeof(AssetBundleManifest)))
                asset = AssetBundleManifest.Parse(new TextAsset(read()).text);
            else
                asset = Assets.Create(Path.GetFileName(entry), read, type);
            if (asset != null)
                m_LoadedAssets.Add(asset);
            return asset;
        }

        string FindEntry(string name)
        {
            foreach (var entry in m_Entries)
                if (string.Equals(entry, name, StringComparison.OrdinalIgnoreCase))
                    return entry;
            foreach (var entry in m_Entries)
                if (string.Equals(Path.GetFileNameWithoutExtension(entry), name, StringComparison.OrdinalIgnoreCase))
                    return entry;
            return null;
        }

        // Releases the bundle; with unloadAllLoadedObjects the assets loaded from it are destroyed too.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (var asset in m_LoadedAssets)
                    DestroyImmediate(asset);
            m_LoadedAssets.Clear();
            s_Loaded.Remove(m_Path);
            DestroyImmediate(this);
        }
    }

    public sealed class AssetBundleManifest : Object
    {
        Dictionary<string, string[]> m_Dependencies;

        AssetBundleManifest()
        {
        }

        internal static AssetBundleManifest Parse(string json)
        {
            var map = JsonSerializer.Deserialize<Dictionary<string, string[]>>(json) ?? new Dictionary<string, string[]>();
            return new AssetBundleManifest { m_Dependencies = map, name = "AssetBundleManifest" };
        }

        public string[] GetAllAssetBundles()
        {
            var names = new string[m_Dependencies.Count];
            m_Dependencies.Keys.CopyTo(names, 0);
            return names;
        }

        public string[] GetAllDependencies(string assetBundleName)
        {
            var result = new List<string>();
            var pending = new Queue<string>();
            pending.Enqueue(assetBundleName);
            while (pending.Count > 0)
            {
                string[] direct;
                if (!m_Dependencies.TryGetValue(pending.Dequeue(), out direct) || direct == null)
                    continue;
                foreach (var dependency in direct)
                {
                    if (dependency == assetBundleName || result.Contains(dependency))
                        continue;
                    result.Add(dependency);
                    pending.Enqueue(dependency);
                }
            }
            return result.ToArray();
        }
    }

    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        readonly AssetBundle m_Bundle;

        internal AssetBundleCreateRequest(AssetBundle bundle)
        {
            m_Bundle = bundle;
        }

        public AssetBundle assetBundle
        {
            get { return m_Bundle; }
        }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        readonly Object m_Asset;

        internal AssetBundleRequest(Object asset)
        {
            m_Asset = asset;
        }

        public Object asset
        {
            get { return m_Asset; }
        }
    }
}
