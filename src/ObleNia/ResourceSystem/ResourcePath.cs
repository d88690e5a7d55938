/*
 * A value type that names a directory as an array of component hashes, together with the cache
 * that maps those hashes back to names. Equality and hashing compare the caches with Equals and
 * the hash arrays element by element. Two paths built separately from the same string in one cache
 * are therefore equal. Queries test hash membership or prefixes, and rebuild directory text
 * through the cache.
 */
namespace ObleNia.ResourceSystem
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;

    public struct ResourcePath : IEquatable<ResourcePath>
    {
        private readonly ResourcePathCache _cache;

        private readonly int[] _pathHashes;

        public ResourcePath(int[] hashes, ResourcePathCache cache)
        {
            _pathHashes = hashes;
            _cache = cache;
        }

        public ResourcePath(string path, ResourcePathCache cache)
        {
            _cache = cache;
            // Building from a string registers each unseen component in the cache as a side
            // effect.
            _pathHashes = _cache.AddPathToCache(path);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            return obj is ResourcePath && Equals((ResourcePath)obj);
        }

        public bool Equals(ResourcePath other)
        {
            var cacheEquals = Equals(_cache, other._cache);
            if (!cacheEquals)
            {
                return false;
            }

            // Two null arrays, as in default values, compare equal as long as the caches also
            // match.
            if (_pathHashes == null && other._pathHashes == null)
            {
                return true;
            }

            if (_pathHashes == null || other._pathHashes == null
                || _pathHashes.Length != other._pathHashes.Length)
            {
                return false;
            }

            for (int i = 0, len = _pathHashes.Length; i < len; i++)
            {
                if (_pathHashes[i] != other._pathHashes[i])
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The array is hashed by its contents, so two equal paths that hold separate arrays
                // hash the same, as Equals requires when ResourcePath is used as a dictionary key.
                var hash = (_cache == null ? 0 : _cache.GetHashCode()) * 397;
                if (_pathHashes != null)
                {
                    for (int i = 0, len = _pathHashes.Length; i < len; i++)
                    {
                        hash = (hash * 397) ^ _pathHashes[i];
                    }
                }

                return hash;
            }
        }

        public static bool operator ==(ResourcePath left, ResourcePath right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ResourcePath left, ResourcePath right)
        {
            return !left.Equals(right);
        }

        public string Directory
        {
            // The text is rebuilt with a trailing slash; for example the hashes for "Assets/UI"
            // give "Assets/UI/".
            get { return _cache.GetDirectoryFromCache(_pathHashes); }
        }

        public int[] Hashes
        {
            get { return _pathHashes; }
        }

        public int GetHashIndex(int hash)
        {
            return Array.IndexOf(_pathHashes, hash);
        }

        /// <summary>
        /// Returns the first of the given hashes that appears anywhere in this path, in the order
        /// the query yields them, or null if none does.
        /// </summary>
        public int? FindHashesInPath(IEnumerable<int> hashes)
        {
            foreach (var hash in hashes)
            {
                if (GetHashIndex(hash) != -1)
                {
                    return hash;
                }
            }

            return null;
        }

        public string CropDirectoryByHash(int hash, bool includeHashComponent = true)
        {
            // Clamping to 0 treats a missing hash like a hash at the first component, so both
            // cases return null. For "A/B/C", cropping at B gives "A/B/" with the component and
            // "A/" without it.
            var index = Mathf.Max(GetHashIndex(hash), 0);
            if (index > 0)
            {
                if (includeHashComponent)
                {
                    index++;
                }

                return _cache.GetDirectoryFromCache(_pathHashes, index);
            }

            return null;
        }

        public bool StartsWith(int[] hashes)
        {
            // A prefix longer than the path can never match, and an empty prefix always matches.
            if (_pathHashes.Length < hashes.Length)
            {
                return false;
            }

            for (int i = 0, l = hashes.Length; i < l; i++)
            {
                if (_pathHashes[i] != hashes[i])
                {
                    return false;
                }
            }

            return true;
        }

        public string LastComponent
        {
            // An empty array yields an empty string instead of indexing before the start.
            get { return _pathHashes.Length > 0 ? _cache.GetNameByHash(_pathHashes[_pathHashes.Length - 1]) : string.Empty; }
        }

        public bool Contains(int hash)
        {
            return Array.IndexOf(_pathHashes, hash) != -1;
        }

        public bool Contains(int? hash)
        {
            // A null hash is never contained.
            return hash.HasValue && Contains(hash.Value);
        }
    }
}
