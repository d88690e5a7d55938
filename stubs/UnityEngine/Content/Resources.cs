// Stand-in for the Unity engine: Resources and TextAsset. Resources.Load reads the shipped files in
// the folder that EngineHost.Configure names (resourcesPath): Load<T>("a/b") takes the file
// "a/b" itself if it exists, else the first file named "a/b.<extension>" (names compared in any
// case). What the file becomes
// depends on T (see Assets.Create): a TextAsset holds its bytes; a ScriptableObject subclass is
// created with CreateInstance and filled from the file's JSON by JsonUtility; textures and
// sprites are blank placeholders with the image's size; a GameObject (a prefab) is engine content
// and is not loaded. A path with no file gives null. Loaded assets are cached until unloaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public byte[] bytes
        {
            get { return m_Bytes; }
        }

        public string text
        {
            get
            {
                using (var reader = new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true))
                    return reader.ReadToEnd();
            }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public static class Resources
    {
        internal static string s_Root;
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            if (string.IsNullOrEmpty(s_Root) || path == null)
                return null;
            var file = FindFile(path);
            if (file == null)
                return null;
            var key = file + "|" + typeof(T).FullName;
            Object cached;
            if (s_Cache.TryGetValue(key, out cached) && cached)
                return (T)cached;
            var asset = Assets.Create(Path.GetFileNameWithoutExtension(file), () => File.ReadAllBytes(file), typeof(T)) as T;
            if (asset != null)
                s_Cache[key] = asset;
            return asset;
        }

        static string FindFile(string path)
        {
            var full = Path.Combine(s_Root, path.Replace('\\', '/'));
            if (File.Exists(full))
                return full;
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
                return null;
            var candidates = Directory.GetFiles(dir);
            Array.Sort(candidates, StringComparer.Ordinal);
            var fileName = Path.GetFileName(full);
            foreach (var candidate in candidates)
                if (string.Equals(Path.GetFileNameWithoutExtension(candidate), fileName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileName(candidate), fileName, StringComparison.OrdinalIgnoreCase))
                    return candidate;
            return null;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // This only forgets the cache entries that hold this asset. The object itself is not
            // destroyed and stays usable, whereas Unity frees the asset's loaded data.
            var stale = new List<string>();
            foreach (var pair in s_Cache)
                if (ReferenceEquals(pair.Value, assetToUnload))
                    stale.Add(pair.Key);
            foreach (var key in stale)
                s_Cache.Remove(key);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is freed here and the operation is done at once, whereas Unity unloads the
            // assets that nothing references any more.
            var operation = new AsyncOperation();
            operation.SetDone();
            return operation;
        }

        internal static void Reset()
        {
            s_Cache.Clear();
        }
    }

    // Turns a shipped file into the asset type asked for.
    internal static class Assets
    {
        static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg" };
        static readonly string[] s_AudioExtensions = { ".wav", ".ogg", ".mp3" };

        public static Object Create(string name, Func<byte[]> read, Type type)
        {
            if (type == typeof(Object))
                type = TypeForExtension(Path.GetExtension(name));
            Object asset;
            if (type == typeof(TextAsset))
                asset = new TextAsset(read());
            else if (type == typeof(Texture2D) || type == typeof(Texture))
                asset = LoadTexture(read());
            else if (type == typeof(Sprite))
            {
                var texture = LoadTexture(read());
                asset = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);
            }
            else if (type == typeof(AudioClip))
                asset = AudioClip.FromData(name, read());
            else if (type == typeof(Font))
                asset = Font.Create(name);
            else if (type == typeof(Material))
                asset = new Material(Shader.Find(name));
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                var instance = ScriptableObject.CreateInstance(type);
                var text = new TextAsset(read()).text;
                if (!string.IsNullOrWhiteSpace(text))
                    JsonUtility.FromJsonOverwrite(text, instance);
                asset = instance;
            }
            else if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type.IsAbstract
                     || type.GetConstructor(Type.EmptyTypes) == null)
            {
                Debug.LogWarningFormat("'{0}' is engine content ({1}) that this stand-in does not load.", name, type.Name);
                return null;
            }
            else
                asset = (Object)Activator.CreateInstance(type);
            asset.name = Path.GetFileNameWithoutExtension(name);
            return asset;
        }

        static Type TypeForExtension(string extension)
        {
            extension = extension.ToLowerInvariant();
            if (Array.IndexOf(s_ImageExtensions, extension) >= 0)
                return typeof(Texture2D);
            if (Array.IndexOf(s_AudioExtensions, extension) >= 0)
                return typeof(AudioClip);
            return typeof(TextAsset);
        }

        static Texture2D LoadTexture(byte[] data)
        {
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            texture.LoadImage(data, false);
            return texture;
        }
    }
}
