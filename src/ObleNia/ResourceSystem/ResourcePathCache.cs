/*
 * Interns the path components of asset directories. Each distinct folder name, compared without
 * regard to case, gets one integer hash that is stored in both directions, and each hash keeps a
 * list of the directory paths that contain it. BuildDirectoryCache fills this from asset file
 * paths and skips language assets. The Find methods then turn names or path strings into hashes
 * and hashes back into paths, either logging misses or returning null or empty results.
 */
namespace ObleNia.ResourceSystem
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    using UnityEngine;

    public class ResourcePathCache
    {
        private static readonly string LanguagePathPrefix = "Assets/Languages/";

        private readonly Dictionary<int, string> _hashDictionary = new Dictionary<int, string>(4096);

        private readonly Dictionary<string, int> _namesDictionary = new Dictionary<string, int>(4096, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// AddPathToCache gives every new hash a list here, and BuildDirectoryCache relies on that
        /// when it indexes this map without checking.
        /// </summary>
        private readonly Dictionary<int, List<ResourcePath>> _hashPaths = new Dictionary<int, List<ResourcePath>>(4096);

        public ResourcePathCache BuildDirectoryCache(HashSet<string> paths)
        {
            var processedDirectories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var path in paths)
            {
                if (path.StartsWith(LanguagePathPrefix, StringComparison.OrdinalIgnoreCase))
                    continue;
                
                // The directory is everything before the last slash, so "Assets/UI/icon.png" gives
                // "Assets/UI". The path must contain a slash, since LastIndexOf returns -1
                // otherwise and Substring then throws.
                var directoryPath = path.Substring(0, path.LastIndexOf('/'));

                // Each directory is cached once, however many files share it.
                if (processedDirectories.Contains(directoryPath))
                    continue;

                processedDirectories.Add(directoryPath);

                var cachedPath = new ResourcePath(directoryPath, this);

                for (int i = 0, len = cachedPath.Hashes.Length; i < len; i++)
                {
                    // Registers the path under each of its components, so a lookup by any folder
                    // name finds every directory that passes through it.
                    _hashPaths[cachedPath.Hashes[i]].Add(cachedPath);
                }
            }

            return this;
        }

        public int[] AddPathToCache(string path)
        {
            // Empty segments are dropped, so "A//B/" and "A/B" yield the same two hashes.
            var components = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var pathHashes = new int[components.Length];
            for (int i = 0, l = components.Length; i < l; i++)
            {
                var component = components[i];
                int hash;
                if (!_namesDictionary.TryGetValue(component, out hash))
                {
                    // The hash is the case-insensitive string hash, so names that differ only in
                    // case share one entry.
                    hash = StringComparer.OrdinalIgnoreCase.GetHashCode(component);

                    _namesDictionary.Add(component, hash);
                    _hashDictionary.Add(hash, component);
                    _hashPaths.Add(hash, new List<ResourcePath>());
                }

                pathHashes[i] = hash;
            }

            return pathHashes;
        }

        public string GetDirectoryFromCache(int[] hashes, int count = -1)
        {
            // A count of -1 means the whole array; for example, a count of 2 on "A/B/C" gives
            // "A/B/". Unknown hashes are logged and skipped.
            int length = count != -1 ? count : hashes.Length;
            var path = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                string name;
                if (_hashDictionary.TryGetValue(hashes[i], out name))
                {
                    path.Append(name);
                    path.Append('/');
                }
                else
                {
                    Debug.LogErrorFormat("ResourcePathCache: Can't get name by hash {0}", hashes[i]);
                }

            }

            return path.ToString();
        }

        public string GetNameByHash(int hash)
        {
            string name;
            if (!_hashDictionary.TryGetValue(hash, out name))
            {
                Debug.LogErrorFormat("ResourcePathCache: Can't get name by hash {0}", hash);
            }

            // On a miss, the error is logged and null is returned.
            return name;
        }

        public IEnumerable<int> FindNameHashesStartsWith(string query)
        {
            // This scans every known name, so the cost grows with the size of the cache; matching
            // is by prefix and ignores case.
            foreach (var key in _namesDictionary.Keys)
            {
                if (key.StartsWith(query, StringComparison.OrdinalIgnoreCase))
                {
                    var keyHash = _namesDictionary[key];
                    yield return keyHash;
                }
            }
        }

        public int[] FindHashes(string path)
        {
            var components = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var pathHashes = new int[components.Length];
            for (int i = 0, l = components.Length; i < l; i++)
            {
                var com = components[i];
                // Unknown components are logged and become 0 in the result, which keeps the array
                // the same length as the path.
                var com1 = FindHash(com);
                pathHashes[i] = com1;
            }

            return pathHashes;
        }

        public int[] FindHashesEx(string path)
        {
            var components = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var pathHashes = new int[components.Length];
            for (int i = 0, l = components.Length; i < l; i++)
            {
                var encodeResult = FindHashEx(components[i]);
                // Unlike FindHashes, any unknown component makes the whole result an empty array,
                // and nothing is logged.
                if (!encodeResult.HasValue)
                    return new int[]{};
                
                pathHashes[i] = encodeResult.Value;
            }

            return pathHashes;
        }

        public int FindHash(string name)
        {
            int hash;
            if (!_namesDictionary.TryGetValue(name, out hash))
            {
                Debug.LogErrorFormat("ResourcePathCache: Can't get hash by name {0}", name);
            }

            return hash;
        }

        public int? FindHashEx(string name)
        {
            int hash;
            if (!_namesDictionary.TryGetValue(name, out hash))
            {
                return null;
            }

            return hash;
        }

        public IEnumerable<ResourcePath> FindPathsByComponentHash(int hash)
        {
            List<ResourcePath> resourcePaths;
            // A hash that was never seen yields an empty sequence instead of an error.
            if (_hashPaths.TryGetValue(hash, out resourcePaths))
            {
                foreach (var resourcePath in resourcePaths)
                {
                    yield return resourcePath;
                }
            }
        }
    }
}
